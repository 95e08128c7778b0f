using System.Diagnostics;
using Microsoft.Web.WebView2.Core;
using Microsoft.Web.WebView2.WinForms;

namespace Garririo.Windows;

/// <summary>Keeps the chat panel at the right edge of the work area, its tab, and the tray menu.</summary>
internal sealed class DesktopContext : ApplicationContext
{
    private readonly OriginPolicy policy;
    private readonly Action<string> openExternal;
    private readonly Rectangle work;
    private readonly float scale;
    private readonly System.Windows.Forms.Timer timer = new() { Interval = 15 };
    private readonly RegisteredWaitHandle wait;
    private readonly UpdateChecker updates;
    private readonly NotifyIcon tray;
    internal readonly Form panel = Borderless();
    internal readonly Form tab = Borderless();
    internal readonly Button tabButton = new() { Dock = DockStyle.Fill, Text = "G" };
    internal readonly WebView2 web = new() { Dock = DockStyle.Fill };
    private double progress, target;

    public DesktopContext(OriginPolicy policy, EventWaitHandle show, bool collapsed, Rectangle? workArea, bool checkUpdates, Action<string>? openExternal)
    {
        // A missing runtime throws here, into the startup error dialog.
        CoreWebView2Environment.GetAvailableBrowserVersionString();
        this.policy = policy;
        // Mono's shell execute cannot open an address, so there xdg-open is asked directly.
        this.openExternal = openExternal ?? (url => Process.Start(Environment.OSVersion.Platform == PlatformID.Win32NT
            ? new ProcessStartInfo(url) { UseShellExecute = true } : new ProcessStartInfo("xdg-open", $"\"{url}\"")));
        work = workArea ?? Screen.PrimaryScreen.WorkingArea;
        // Graphics.DpiX serves on both .NET Framework and Mono, which lacks Control.DeviceDpi.
        using (var graphics = panel.CreateGraphics()) scale = graphics.DpiX / 96;

        web.NavigationStarting += (_, e) => e.Cancel = !Stays(e.Uri);
        // No popup window: a new window on the origin opens in the panel, any other leaves it.
        web.CoreWebView2InitializationCompleted += (_, _) => web.CoreWebView2!.NewWindowRequested += (_, e) =>
        {
            e.Handled = true;
            if (Stays(e.Uri)) web.CoreWebView2.Navigate(e.Uri);
        };
        web.Source = policy.Start;
        panel.Controls.Add(web);
        tabButton.Click += (_, _) => Slide(target == 0);
        tab.Controls.Add(tabButton);

        updates = new UpdateChecker(policy);
        // Losing focus collapses the panel, but not to an update dialog or to the tab, whose click
        // decides itself.
        panel.Deactivate += (_, _) => { if (!updates.DialogOpen && !tab.Bounds.Contains(Cursor.Position)) Slide(false); };
        if (checkUpdates) tab.Shown += (_, _) => _ = updates.Check(false);
        var startup = new ToolStripMenuItem("Start with Windows") { Checked = StartupPreference.Enabled, CheckOnClick = true };
        startup.CheckedChanged += (_, _) => StartupPreference.Enabled = startup.Checked;
        var menu = new ContextMenuStrip();
        menu.Items.AddRange([
            startup,
            new ToolStripMenuItem("Check for updates", null, (_, _) => _ = updates.Check(true)),
            new ToolStripMenuItem("Exit Garririo", null, (_, _) => ExitThread())]);
        tray = new NotifyIcon { Icon = SystemIcons.Application, Text = "Garririo", ContextMenuStrip = menu, Visible = true };

        timer.Tick += (_, _) =>
        {
            progress = target > progress ? Math.Min(target, progress + 0.25) : Math.Max(target, progress - 0.25);
            Place();
            if (progress == target) timer.Stop();
        };
        // A later launch sets the show event from another process.
        wait = ThreadPool.RegisterWaitForSingleObject(show, (_, _) => panel.BeginInvoke(() => Slide(true)), null, -1, false);
        Place();
        tab.Show();
        Slide(!collapsed);
    }

    private static Form Borderless() => new()
    {
        FormBorderStyle = FormBorderStyle.None, TopMost = true, ShowInTaskbar = false, StartPosition = FormStartPosition.Manual,
    };

    /// <summary>True when the address belongs in the panel; any other is handed outside when its scheme allows.</summary>
    private bool Stays(string uri)
    {
        if (policy.Trusted(uri)) return true;
        if (OriginPolicy.External(uri)) openExternal(uri);
        return false;
    }

    private void Slide(bool expand)
    {
        target = expand ? 1 : 0;
        if (expand)
        {
            panel.Show();
            panel.Activate();
        }
        timer.Start();
    }

    private void Place()
    {
        var bounds = PanelGeometry.Panel(work, scale, progress);
        panel.Bounds = bounds;
        if (progress == 0) panel.Hide();
        tab.Bounds = PanelGeometry.Tab(work, scale, bounds.Left);
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing)
        {
            wait.Unregister(null);
            timer.Dispose();
            tray.Dispose();
            updates.Dispose();
            panel.Dispose();
            tab.Dispose();
        }
        base.Dispose(disposing);
    }
}
