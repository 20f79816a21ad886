/*
 * Contract for listing active monitors, changing a monitor's resolution, detaching it, and listing
 * or reattaching inactive targets of the virtual display driver.
 */
using EasyVirtualDisplayController.Models;

namespace EasyVirtualDisplayController.Services.Interfaces;

public interface IMonitorService
{
    IReadOnlyList<MonitorInfo> GetMonitors();
    bool ChangeResolution(string gdiDeviceName, int width, int height, int refreshRate);
    bool DisconnectMonitor(string gdiDeviceName);
    IReadOnlyList<DisconnectedMonitor> GetDisconnectedVddMonitors();
    bool ConnectMonitor(uint adapterIdLow, uint targetId);
}
