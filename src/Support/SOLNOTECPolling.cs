/*
 * A repeating timer on a thread of its own, so ticks never overlap: the next wait starts only
 * when a tick has returned. An exception from a tick goes to onException. Failed doubles the wait
 * before the next tick, up to eight times the started interval, and Succeeded returns to it.
 */
using System;
using System.Threading;

namespace SOLNOTEC.Support;

public class SOLNOTECPolling : IDisposable
{
    public Action<string> onConsole;

    public Action<string, Exception> onException;

    public Action onTimedout;

    public bool lowPriority = true;

    private readonly ManualResetEvent stopped = new ManualResetEvent(false);

    private int started;

    private volatile int interval;

    public void Start(int seconds)
    {
        onConsole?.Invoke($"polling: starting every {seconds} s.");
        started = interval = Math.Max(1, seconds) * 1000;
        new Thread(run)
        {
            IsBackground = true,
            Priority = lowPriority ? ThreadPriority.BelowNormal : ThreadPriority.Normal
        }.Start();
    }

    public void Succeeded()
    {
        interval = started;
    }

    public void Failed()
    {
        interval = Math.Min(interval * 2, started * 8);
        onConsole?.Invoke($"polling: failed, next in {interval / 1000} s.");
    }

    public void Dispose()
    {
        stopped.Set();
    }

    private void run()
    {
        while (!stopped.WaitOne(interval))
        {
            try
            {
                onTimedout?.Invoke();
            }
            catch (Exception ex)
            {
                onException?.Invoke("polling: tick exception.", ex);
            }
        }
    }
}
