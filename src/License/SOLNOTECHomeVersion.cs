/*
 * Finds and caches the controller's OS version by sending the ver console command and matching the
 * reply. Until a version is found, the first three lookups each try immediately, and after that a
 * retry happens at most once every 60000 ms of tick count. Once a version is found it is never
 * requested again. All access goes through one lock, so callers running at the same time share a
 * single lookup.
 */
using System;
using System.Text.RegularExpressions;
using Crestron.SimplSharp;

namespace SOLNOTEC.License;

public static class SOLNOTECHomeVersion
{
    public static Action<string> onConsole;

    public static Action<string, Exception> onException;

    private static int major;

    private static int minor;

    private static int attempts;

    private static int lastAttempt;

    private static readonly object sync = new object();

    private static string current = string.Empty;

    public static string version()
    {
        onConsole?.Invoke("homeVersion: version.");
        lock (sync)
        {
            resolve();
            return current;
        }
    }

    /// <summary>
    /// Compares the major number first, then the minor. With 3.12 resolved, atLeast(3, 10) and
    /// atLeast(2, 20) are true and atLeast(4, 0) is false. unknown is returned while no version has
    /// been found.
    /// </summary>
    public static bool atLeast(int major, int minor, bool unknown = false)
    {
        onConsole?.Invoke($"homeVersion: atLeast {major}.{minor}.");
        lock (sync)
        {
            resolve();
            if (current == string.Empty)
            {
                return unknown;
            }
            if (SOLNOTECHomeVersion.major <= major)
            {
                if (SOLNOTECHomeVersion.major == major)
                {
                    return SOLNOTECHomeVersion.minor >= minor;
                }
                return false;
            }
            return true;
        }
    }

    private static void resolve()
    {
        if (current != string.Empty)
        {
            return;
        }
        if (attempts >= 3 && Environment.TickCount - lastAttempt < 60000)
        {
            return;
        }
        attempts++;
        lastAttempt = Environment.TickCount;
        onConsole?.Invoke($"homeVersion: resolving #{attempts}.");
        try
        {
            string response = string.Empty;
            bool status = CrestronConsole.SendControlSystemCommand("ver", ref response);
            Match match = matchVersion(response);
            onConsole?.Invoke($"homeVersion: status={status} found={match.Success}.");
            if (match.Success)
            {
                // A number too large for int throws here and is reported below. current then stays
                // empty, so the next attempt tries again.
                major = int.Parse(match.Groups[2].Value);
                minor = int.Parse(match.Groups[3].Value);
                current = match.Groups[1].Value;
            }
        }
        catch (Exception ex)
        {
            onException?.Invoke("homeVersion: resolve exception.", ex);
        }
    }

    private static Match matchVersion(string response)
    {
        onConsole?.Invoke("homeVersion: matchVersion.");
        string[] prefixes = { "Crestron Home OS", "Release Installer" };
        Match result = Match.Empty;
        foreach (string pattern in prefixes)
        {
            // The first pattern that matches wins, e.g. "Crestron Home OS v3.12.5" gives group 1
            // "3.12.5", group 2 "3" and group 3 "12".
            result = Regex.Match(response ?? string.Empty, Regex.Escape(pattern) + " v(([0-9]+)\\.([0-9]+)(?:\\.\\d+)*)");
            if (result.Success)
            {
                break;
            }
        }
        return result;
    }
}
