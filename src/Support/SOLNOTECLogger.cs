/*
 * Hands each logged message to displayMessage while the logger is started.
 */
using System;

namespace SOLNOTEC.Support;

public class SOLNOTECLogger
{
    public Action<string> displayMessage;

    private volatile bool started;

    public void Start()
    {
        started = true;
    }

    public void Stop()
    {
        started = false;
    }

    public void Log(string message)
    {
        if (started)
        {
            displayMessage?.Invoke(message);
        }
    }
}
