/*
 * Drives a real DesktopContext on the test thread and pumps its WinForms queue by hand, since no
 * Application.Run loop is running. It checks the slide animation, where the tab sits, the show
 * event, how navigation is routed, and the update dialog. Expected bounds use scale 1, so they
 * match only when the panel's DpiX is 96.
 */
using Xunit;

// The tests share one WinForms thread state, so they run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Garririo.Windows.Tests;

public sealed class DesktopTests
{
    private static readonly Rectangle Work = new(0, 0, 1280, 800);
    private static readonly OriginPolicy Policy = new("https://localhost");

    // Runs the WinForms queue until the condition holds, as Application.Run would.
    private static void Until(Func<bool> done)
    {
        // Gives up after 300 rounds of about 10 ms each, roughly three seconds. The final assert
        // then reports a failure instead of hanging.
        for (var i = 0; i < 300 && !done(); i++) { Application.DoEvents(); Thread.Sleep(10); }
        Assert.True(done());
    }

    [Fact]
    public void StartSlidesThePanelInTheTabCollapsesItAndTheShowEventBringsItBack()
    {
        using var show = new EventWaitHandle(false, EventResetMode.AutoReset);
        // Update checks are off, so the test makes no network call.
        using var context = new DesktopContext(Policy, show, false, Work, false, null);
        var expanded = PanelGeometry.Panel(Work, 1, 1);
        Until(() => context.panel.Visible && context.panel.Bounds == expanded);
        Assert.Equal(PanelGeometry.Tab(Work, 1, expanded.Left), context.tab.Bounds);
        // The target is 1 here, so the click collapses the panel. The timer moves progress down by
        // 0.25 per tick, reaching 0 after four ticks. At 0 the panel hides and the panel's left
        // edge equals Work.Right, so the tab's right edge does too.
        context.tabButton.PerformClick();
        Until(() => !context.panel.Visible && context.tab.Right == Work.Right);
        // The thread-pool wait only queues Slide(true) with BeginInvoke. It runs when Until pumps
        // the queue.
        show.Set();
        Until(() => context.panel.Visible && context.panel.Bounds == expanded);
    }

    [Fact]
    public void CollapsedStartShowsOnlyTheTabAndNavigationLeavesOnlyForAllowedSchemes()
    {
        using var show = new EventWaitHandle(false, EventResetMode.AutoReset);
        var opened = new List<string>();
        using var context = new DesktopContext(Policy, show, true, Work, false, opened.Add);
        // The panel never shows in a collapsed start: progress is already 0, so Place hides it and
        // Slide(false) does not show it.
        Application.DoEvents();
        Assert.False(context.panel.Visible);
        Assert.Equal(Work.Right, context.tab.Right);
        // The constructor's first Source assignment has already created CoreWebView2.
        var web = context.web.CoreWebView2!;
        web.Navigate("https://example.com/x");
        web.Navigate("javascript:alert(1)");
        // The https address is handed out and cancelled. The javascript one is neither trusted nor
        // external, so it is dropped.
        Assert.Equal(["https://example.com/x"], opened);
        Assert.Equal(Policy.Start, context.web.Source);
        web.Navigate("https://localhost/other");
        Assert.Equal(new Uri("https://localhost/other"), context.web.Source);
    }

    [Fact]
    public void ManualCheckAgainstTheServiceOffersTheNewerVersionWhileTheDialogCountsAsOpen()
    {
        // With this context, the awaits inside Check resume on this thread, where Until's DoEvents
        // runs them.
        SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());
        using var updates = new UpdateChecker(Policy);
        string? caption = null;
        var open = false;
        using var timer = new System.Windows.Forms.Timer { Interval = 50 };
        timer.Tick += (_, _) =>
        {
            // Takes the most recently opened form as the dialog. It records the caption and
            // DialogOpen while the form is up, then answers No to close it.
            if (Application.OpenForms.Cast<Form>().LastOrDefault() is not { } box) return;
            (caption, open) = (box.Text, updates.DialogOpen);
            box.DialogResult = DialogResult.No;
        };
        timer.Start();
        var check = updates.Check(true);
        Until(() => check.IsCompleted);
        Assert.Equal("Garririo update", caption);
        Assert.True(open);
        Assert.False(updates.DialogOpen);
    }
}
