/*
 * Contract for checking, installing, removing and restarting the driver device. Each action
 * reports success together with the tool's text output.
 */
namespace EasyVirtualDisplayController.Services.Interfaces;

public interface IDriverService
{
    Task<bool> CheckInstalledAsync();
    Task<(bool Success, string Output)> InstallAsync(string driverDirectory);
    Task<(bool Success, string Output)> UninstallAsync();
    Task<(bool Success, string Error)> RestartDeviceAsync();
}
