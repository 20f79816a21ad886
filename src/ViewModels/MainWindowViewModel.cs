/*
 * Holds the main window's title, a driver-installed flag and a status line as observable
 * properties. InitializeAsync must be awaited after construction, because it asks the driver
 * service whether the driver is installed and then sets the flag and a matching localized status
 * from the answer.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using EasyVirtualDisplayController.Helpers;
using EasyVirtualDisplayController.Services.Interfaces;

namespace EasyVirtualDisplayController.ViewModels;

public partial class MainWindowViewModel : ObservableObject
{
    private readonly IDriverService _driverService;

    [ObservableProperty]
    private string _applicationTitle = "Easy Virtual Display Controller";

    [ObservableProperty]
    private bool _isDriverInstalled;

    [ObservableProperty]
    private string _statusText = "Ready";

    public MainWindowViewModel(IDriverService driverService)
    {
        _driverService = driverService;
    }

    public async Task InitializeAsync()
    {
        IsDriverInstalled = await _driverService.CheckInstalledAsync();
        StatusText = IsDriverInstalled ? Loc.Get("Status_DriverInstalledShort") : Loc.Get("Status_DriverNotInstalledShort");
    }
}
