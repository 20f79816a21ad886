using System.Drawing;
using System.Drawing.Imaging;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using EasyVirtualDisplayController.Models;
using EasyVirtualDisplayController.Services.Interfaces;

namespace EasyVirtualDisplayController.Views;

/// <summary>
/// Shows a monitor's live picture, copied from its screen area at the app's target frame rate.
/// </summary>
public partial class MonitorPreviewWindow : Window
{
    private readonly MonitorInfo _monitor;
    private readonly DispatcherTimer _timer;

    public MonitorPreviewWindow(IMonitorService monitorService, MonitorInfo monitor)
    {
        // The area is looked up again, so a preview opened from an older list shows the monitor's current one.
        _monitor = monitorService.GetMonitors().FirstOrDefault(m => m.GdiDeviceName == monitor.GdiDeviceName) ?? monitor;
        InitializeComponent();
        Title = $"{_monitor.Name} ({_monitor.Width}x{_monitor.Height})";

        var fps = Math.Max(1, App.GetService<IAppSettingsService>().Current.TargetFps);
        _timer = new DispatcherTimer(TimeSpan.FromSeconds(1.0 / fps), DispatcherPriority.Render, (_, _) => CaptureFrame(), Dispatcher);
        Closed += (_, _) => _timer.Stop();
    }

    private void CaptureFrame()
    {
        using var bitmap = new Bitmap(_monitor.Width, _monitor.Height, System.Drawing.Imaging.PixelFormat.Format32bppRgb);
        using (var graphics = Graphics.FromImage(bitmap))
            graphics.CopyFromScreen(_monitor.Left, _monitor.Top, 0, 0, bitmap.Size);

        var data = bitmap.LockBits(new Rectangle(0, 0, bitmap.Width, bitmap.Height), ImageLockMode.ReadOnly, bitmap.PixelFormat);
        PreviewImage.Source = BitmapSource.Create(bitmap.Width, bitmap.Height, 96, 96, PixelFormats.Bgr32, null,
            data.Scan0, data.Stride * data.Height, data.Stride);
        bitmap.UnlockBits(data);
    }
}
