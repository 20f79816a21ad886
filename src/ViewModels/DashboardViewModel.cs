/*
 * Holds the dashboard's driver-installed flag and monitor list, both filled by InitializeAsync
 * from the injected services. The ObservableProperty fields generate change-notifying properties,
 * so bound views update when InitializeAsync sets them.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using EasyVirtualDisplayController.Models;
using EasyVirtualDisplayController.Services.Interfaces;

namespace EasyVirtualDisplayController.ViewModels;

public partial class DashboardViewModel : ObservableObject
{
    private readonly IDriverService _driverService;
    private readonly IMonitorService _monitorService;

    [ObservableProperty] private bool _isDriverInstalled;
    [ObservableProperty] private IReadOnlyList<MonitorInfo> _monitors = [];

    public DashboardViewModel(IDriverService driverService, IMonitorService monitorService)
    {
        _driverService = driverService;
        _monitorService = monitorService;
    }

    public async Task InitializeAsync()
    {
        IsDriverInstalled = await _driverService.CheckInstalledAsync();
        // GetMonitors is synchronous, so it runs on the thread pool; the await resumes in the
        // caller's context before Monitors is set.
        Monitors = await Task.Run(() => _monitorService.GetMonitors());
    }
}
