/*
 * Lists monitors for the preview page and opens a live preview window for any of them.
 * InitializeAsync fills Monitors off the UI thread.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using EasyVirtualDisplayController.Models;
using EasyVirtualDisplayController.Services.Interfaces;
using EasyVirtualDisplayController.Views;

namespace EasyVirtualDisplayController.ViewModels;

public partial class DisplayPreviewViewModel : ObservableObject
{
    private readonly IMonitorService _monitorService;

    [ObservableProperty] private IReadOnlyList<MonitorInfo> _monitors = [];

    public DisplayPreviewViewModel(IMonitorService monitorService)
    {
        _monitorService = monitorService;
    }

    /// <summary>
    /// The generated OpenPreviewCommand makes a new window on every call, so the same monitor can
    /// be previewed in several windows at once.
    /// </summary>
    [RelayCommand]
    private void OpenPreview(MonitorInfo monitor) => new MonitorPreviewWindow(_monitorService, monitor).Show();

    public async Task InitializeAsync()
    {
        Monitors = await Task.Run(() => _monitorService.GetMonitors());
    }
}
