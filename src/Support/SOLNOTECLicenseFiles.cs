/*
 * The driver's version, as its assembly states it.
 */
using System;
using System.Reflection;

namespace SOLNOTEC.Support;

public static class SOLNOTECLicenseFiles
{
    public static string driverVersion(Assembly assembly)
    {
        return assembly.GetName().Version?.ToString() ?? string.Empty;
    }
}
