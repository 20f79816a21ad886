/*
 * Builds the tray icon at run time by painting a small monitor onto a 32×32 bitmap and turning
 * that bitmap into an icon.
 */
using System.Drawing;

namespace EasyVirtualDisplayController.Helpers;

/// <summary>
/// Draws the tray icon, a small monitor, in code.
/// </summary>
public static class TrayIconGenerator
{
    public static Icon CreateMonitorIcon()
    {
        using var bitmap = new Bitmap(32, 32);
        using (var graphics = Graphics.FromImage(bitmap))
        {
            graphics.FillRectangle(Brushes.DimGray, 2, 4, 28, 19);
            // Inset 2 pixels inside the gray rectangle above, so a 2-pixel gray bezel surrounds
            // the blue screen.
            graphics.FillRectangle(Brushes.DeepSkyBlue, 4, 6, 24, 15);
            graphics.FillRectangle(Brushes.DimGray, 13, 23, 6, 4);
            graphics.FillRectangle(Brushes.DimGray, 8, 27, 16, 2);
        }
        return Icon.FromHandle(bitmap.GetHicon());
    }
}
