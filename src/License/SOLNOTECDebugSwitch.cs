/*
 * Keeps a single debug on/off flag for a driver and tells listeners when it changes. Debugging is
 * on while any of four sources says so: the atStart argument, the optional alsoOn callback, a
 * debug file flag named after the assembly, or a shared SOLNOTEC debug flag. Callbacks must be
 * assigned before Start, because Start wires the file flags and only sets up polling of alsoOn
 * when that callback is already set. Each change is printed to the console and passed to
 * onChanged, and turning on also starts the logger.
 */
using System;
using System.Reflection;
using Crestron.SimplSharp;
using SOLNOTEC.Support;

namespace SOLNOTEC.License;

public class SOLNOTECDebugSwitch : IDisposable
{
    public Action<bool> onChanged;

    public Action<string, Exception> onException;

    public Action<string> onConsole;

    public Func<bool> alsoOn;

    private bool on;

    private readonly Assembly assembly;

    private readonly string module;

    private readonly bool atStart;

    private SOLNOTECFileFlag assemblyFlag;

    private SOLNOTECFileFlag commonFlag;

    private SOLNOTECPolling polling;

    /// <summary>
    /// Holds the last value returned by alsoOn. recompute runs only when a poll sees this value
    /// change.
    /// </summary>
    private bool alsoOnState;

    private bool disposed;

    private SOLNOTECLogger logger = new SOLNOTECLogger();

    private string version = "";

    private object sync = new object();

    public SOLNOTECLogger Logger => logger;

    public bool isOn => on;

    public string driverVersion => version;

    public SOLNOTECDebugSwitch(Assembly assembly, string module, bool atStart)
    {
        this.assembly = assembly;
        this.module = module;
        this.atStart = atStart;
        // Starting on means the logger starts here, before Start. Because recompute ORs atStart
        // into the result, the switch can then never turn off.
        on = atStart;
        if (on)
        {
            startLogger();
        }
    }

    public void Dispose()
    {
        onConsole?.Invoke("debugSwitch: disposing.");
        disposed = true;
        polling?.Dispose();
        assemblyFlag?.Dispose();
        commonFlag?.Dispose();
        Logger?.Stop();
    }

    public void Start()
    {
        string name = assembly.GetName().Name;
        version = SOLNOTECLicenseFiles.driverVersion(assembly);
        onConsole?.Invoke("debugSwitch: starting for assembly " + name);
        if (atStart)
        {
            CrestronConsole.PrintLine(module + ": " + driverVersion + " is debugging.");
        }
        assemblyFlag = new SOLNOTECFileFlag("debug", name);
        commonFlag = new SOLNOTECFileFlag("debug", "SOLNOTEC");
        SOLNOTECFileFlag[] flags = { assemblyFlag, commonFlag };
        for (int i = 0; i < flags.Length; i++)
        {
            flags[i].onException = fileFlagException;
            flags[i].onChanged = fileFlagChanged;
            flags[i].Start();
        }
        if (alsoOn != null)
        {
            polling = new SOLNOTECPolling
            {
                lowPriority = false,
                onException = pollingException,
                onTimedout = poll
            };
            polling.Start(30);
            // Polls once right away, so an alsoOn that is already true takes effect without
            // waiting for the first timer run.
            poll();
        }
    }

    private void poll()
    {
        if (disposed)
        {
            return;
        }
        bool flag = false;
        try
        {
            // A callback that throws is reported and treated as false, which can switch debugging
            // off.
            flag = alsoOn?.Invoke() ?? false;
        }
        catch (Exception ex)
        {
            onException?.Invoke("debugSwitch: alsoOn exception.", ex);
        }
        if (flag != alsoOnState)
        {
            alsoOnState = flag;
            recompute();
        }
    }

    public void Log(string message)
    {
        Logger.Log(message);
    }

    private void recompute()
    {
        onConsole?.Invoke("debugSwitch: recomputing state.");
        if (disposed)
        {
            return;
        }
        bool flag;
        lock (sync)
        {
            flag = atStart || alsoOnState || (assemblyFlag?.isSet ?? false) || (commonFlag?.isSet ?? false);
            // Nothing is printed or raised when the combined state has not changed.
            if (flag == on)
            {
                return;
            }
            CrestronConsole.PrintLine(module + ": " + driverVersion + " " + (flag ? "is now debugging." : "is no longer debugging."));
            on = flag;
            if (flag)
            {
                startLogger();
            }
        }
        // onChanged is raised with the new state after the lock is released.
        onChanged?.Invoke(flag);
    }

    private void startLogger()
    {
        Logger.Start();
        // A display handler already set on the logger is kept. Only an unset one is pointed at
        // this switch's console output.
        if (Logger.displayMessage == null)
        {
            Logger.displayMessage = displayMessage;
        }
    }

    private void fileFlagException(string message, Exception e)
    {
        onException?.Invoke(message, e);
    }

    private void fileFlagChanged(bool state)
    {
        recompute();
    }

    private void pollingException(string message, Exception e)
    {
        onException?.Invoke(message, e);
    }

    private void displayMessage(string message)
    {
        CrestronConsole.PrintLine(module + ": " + message);
    }
}
