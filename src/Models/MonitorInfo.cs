namespace EasyVirtualDisplayController.Models;

/// <summary>
/// A monitor that is currently part of the desktop.
/// </summary>
public class MonitorInfo
{
    public string Name { get; set; } = string.Empty;

    /// <summary>
    /// GDI device name, e.g. \\.\DISPLAY3.
    /// </summary>
    public string GdiDeviceName { get; set; } = string.Empty;

    public int Left { get; set; }
    public int Top { get; set; }
    public int Width { get; set; }
    public int Height { get; set; }

    /// <summary>
    /// Whether the monitor belongs to the virtual display driver.
    /// </summary>
    public bool IsVirtual { get; set; }
}
