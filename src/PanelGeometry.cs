/*
 * Sizes the sliding panel and its pull tab within a work area scaled by a display factor; Tab is
 * placed against the panel's current left edge.
 */
using System.Drawing;

namespace Garririo.Windows;

internal static class PanelGeometry
{
    /// <summary>Returns the desktop-visible panel rectangle for the current animation progress.</summary>
    public static Rectangle Panel(Rectangle work, float scale, double progress)
    {
        var width = (int)Math.Round(420 * scale);
        // For example, scale 1.5 gives 630, but a 600-wide area caps it at 600 - 54 = 546, and the
        // 160 floor wins on very narrow areas.
        width = Math.Min(width, Math.Max(160, work.Width - (int)(36 * scale)));
        // Progress is clamped to 0..1 and only that share shows; the rest of the full-width
        // rectangle lies past the work area's right edge.
        var visible = (int)Math.Round(width * Math.Min(Math.Max(progress, 0), 1));
        return new Rectangle(work.Right - visible, work.Top, width, work.Height);
    }

    public static Rectangle Tab(Rectangle work, float scale, int panelLeft)
    {
        var tabWidth = (int)Math.Round(34 * scale);
        var tabHeight = Math.Min((int)Math.Round(100 * scale), work.Height);
        return new Rectangle(panelLeft - tabWidth, work.Top + (work.Height - tabHeight) / 2, tabWidth, tabHeight);
    }
}
