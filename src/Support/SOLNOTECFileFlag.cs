/*
 * A flag that is set while its file, name.kind, exists in the flag folder that the SOLNOTEC_FLAGS
 * environment variable names (the current folder when it is unset). Once started, the file is
 * looked for at once and then every second, and onChanged is raised with the new state whenever
 * it differs from the last.
 */
using System;
using System.IO;

namespace SOLNOTEC.Support;

public class SOLNOTECFileFlag : IDisposable
{
    public Action<string, Exception> onException;

    public Action<bool> onChanged;

    private readonly string path;

    private readonly SOLNOTECPolling polling = new SOLNOTECPolling();

    private volatile bool set;

    public bool isSet => set;

    public SOLNOTECFileFlag(string kind, string name)
    {
        string folder = Environment.GetEnvironmentVariable("SOLNOTEC_FLAGS");
        path = Path.Combine(string.IsNullOrEmpty(folder) ? Environment.CurrentDirectory : folder, name + "." + kind);
    }

    public void Start()
    {
        polling.onException = (message, ex) => onException?.Invoke(message, ex);
        polling.onTimedout = check;
        check();
        polling.Start(1);
    }

    public void Dispose()
    {
        polling.Dispose();
    }

    private void check()
    {
        bool exists = File.Exists(path);
        if (exists != set)
        {
            set = exists;
            onChanged?.Invoke(exists);
        }
    }
}
