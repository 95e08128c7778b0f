/*
 * Keeps a per-user Run entry whose presence as a string means launch at sign-in; the entry starts
 * the executable with --collapsed, the flag Main checks.
 */
using Microsoft.Win32;

namespace Garririo.Windows;

internal static class StartupPreference
{
    private const string Key = @"Software\Microsoft\Windows\CurrentVersion\Run";

    public static bool Enabled
    {
        get
        {
            using var run = Registry.CurrentUser.OpenSubKey(Key);
            return run?.GetValue("GarririoDesktop") is string;
        }
        set
        {
            // Passing false to DeleteValue makes removing an absent value a no-op instead of an
            // error.
            using var run = Registry.CurrentUser.CreateSubKey(Key)!;
            if (value)
                run.SetValue("GarririoDesktop", $"\"{Application.ExecutablePath}\" --collapsed");
            else
                run.DeleteValue("GarririoDesktop", false);
        }
    }
}
