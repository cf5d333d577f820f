/*
 * Treats an installer as null when it is a null reference or its ToString gives "null" in any
 * letter case.
 */
using System;

public static class InstallerExtensions
{
    public static bool IsNULL(this IInstaller installer)
    {
        return installer == null || installer.ToString().Equals("null", StringComparison.OrdinalIgnoreCase);
    }
}
