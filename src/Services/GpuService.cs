/*
 * Builds the list of display adapters the driver can render on. It calls user32's
 * EnumDisplayDevices with no device name, one index at a time, until the call returns false.
 * Entries with the same DeviceString are collapsed into one. The entry whose name equals the GPU
 * in the settings service's current settings is marked, so the mark is only as up to date as the
 * settings last loaded or saved there.
 */
using System.Runtime.InteropServices;
using EasyVirtualDisplayController.Models;
using EasyVirtualDisplayController.Services.Interfaces;

namespace EasyVirtualDisplayController.Services;

/// <summary>
/// Lists the machine's display adapters (EnumDisplayDevices); the one named in the driver's settings
/// file is selected.
/// </summary>
public class GpuService : IGpuService
{
    private readonly ISettingsService _settingsService;

    public GpuService(ISettingsService settingsService)
    {
        _settingsService = settingsService;
    }

    public IReadOnlyList<GpuInfo> GetGpus()
    {
        var gpus = new List<GpuInfo>();
        // Size must be set before the call. The API reads it to know the structure's layout, and
        // the same struct is refilled on each pass.
        var device = new DisplayDevice { Size = Marshal.SizeOf<DisplayDevice>() };
        // One entry per adapter output, so an adapter with several outputs is listed once.
        for (uint i = 0; EnumDisplayDevices(null, i, ref device, 0); i++)
        {
            // Duplicates are detected by friendly name, so two adapters of the same model show as
            // one entry with the first one's Id.
            if (gpus.Any(g => g.Name == device.DeviceString))
                continue;
            gpus.Add(new GpuInfo
            {
                Id = device.DeviceId,
                Name = device.DeviceString,
                IsSelected = device.DeviceString == _settingsService.CurrentSettings.SelectedGpu,
            });
        }
        return gpus;
    }

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    private struct DisplayDevice
    {
        public int Size;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)] public string DeviceName;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)] public string DeviceString;
        public int StateFlags;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)] public string DeviceId;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)] public string DeviceKey;
    }

    [DllImport("user32.dll", CharSet = CharSet.Unicode)]
    private static extern bool EnumDisplayDevices(string? device, uint deviceIndex, ref DisplayDevice displayDevice, uint flags);
}
