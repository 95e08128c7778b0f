/*
 * Runs one instance per user: a later launch signals the running one through a named event and
 * exits, while the first reads its origin from appsettings.json and runs the message loop around a
 * DesktopContext.
 */
using System.IO;
using System.Text.Json;
using System.Threading;
using System.Security.Principal;

namespace Garririo.Windows;

internal static class Program
{
    [STAThread]
    private static void Main(string[] args)
    {
        ApplicationConfiguration.Initialize();
        // The user's SID, or the user name where none is available, keys both named objects so
        // each user gets a separate instance.
        var userSid = (Environment.OSVersion.Platform == PlatformID.Win32NT ? WindowsIdentity.GetCurrent().User?.Value : null) ?? Environment.UserName;
        using var show = new EventWaitHandle(false, EventResetMode.AutoReset, $@"Local\Garririo.Show.{userSid}");
        using var single = new Mutex(true, $@"Local\Garririo.Desktop.{userSid}", out var owns);
        // Only the mutex owner reaches the try block, so the ReleaseMutex in finally runs only for
        // the owner.
        if (!owns) { show.Set(); return; }
        try
        {
            using var settings = JsonDocument.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "appsettings.json")));
            using var context = new DesktopContext(
                new OriginPolicy(settings.RootElement.GetProperty("Origin").GetString() ?? ""),
                show,
                args.Contains("--collapsed"),
                null,
                true,
                null);
            Application.Run(context);
        }
        catch (Exception)
        {
            MessageBox.Show(
                "Garririo could not start. Reinstall the desktop app or check that Microsoft Edge WebView2 Runtime is installed.",
                "Garririo", MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
        finally { single.ReleaseMutex(); }
    }
}
