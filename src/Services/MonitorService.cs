/*
 * Reads and changes which monitors the desktop shows. Topology goes through QueryDisplayConfig and
 * SetDisplayConfig, and resolution goes through ChangeDisplaySettingsEx. Each public method starts
 * from a fresh query of paths (links from a source to a target) and modes, so no state is kept
 * between calls. Listing uses only active paths. Disconnect and connect query all paths, build a
 * new set of active paths, and pass it with the unchanged mode array to SetDisplayConfig, which
 * applies and saves it. DisplayConfigGetDeviceInfo supplies the names: a target's friendly name
 * decides whether a monitor is virtual, and a source's GDI name links a path to
 * ChangeDisplaySettingsEx.
 */
using System.Runtime.InteropServices;
using EasyVirtualDisplayController.Models;
using EasyVirtualDisplayController.Services.Interfaces;

namespace EasyVirtualDisplayController.Services;

/// <summary>
/// Lists and changes the desktop's monitors through the Win32 display configuration API. A monitor
/// of the virtual display driver has "VDD" in its friendly name.
/// </summary>
public class MonitorService : IMonitorService
{
    public IReadOnlyList<MonitorInfo> GetMonitors()
    {
        var (paths, modes) = QueryPaths(QdcOnlyActivePaths);
        return paths.Select(p =>
        {
            // In an active path, the source's mode index points into the modes array at its source
            // mode, which supplies size and desktop position.
            var source = modes[p.Source.ModeInfoIdx];
            var name = GetTargetName(p.Target.AdapterId, p.Target.Id);
            return new MonitorInfo
            {
                Name = name,
                GdiDeviceName = GetGdiDeviceName(p.Source.AdapterId, p.Source.Id),
                Left = source.PositionX,
                Top = source.PositionY,
                Width = (int)source.Width,
                Height = (int)source.Height,
                IsVirtual = IsVdd(name),
            };
        }).ToList();
    }

    public bool ChangeResolution(string gdiDeviceName, int width, int height, int refreshRate)
    {
        var devMode = new DevMode
        {
            Size = (ushort)Marshal.SizeOf<DevMode>(),
            Fields = DmPelsWidth | DmPelsHeight | (refreshRate > 0 ? DmDisplayFrequency : 0),
            PelsWidth = (uint)width,
            PelsHeight = (uint)height,
            DisplayFrequency = (uint)refreshRate,
        };
        // CdsUpdateRegistry applies the mode now and also stores it for the device. A return of 0
        // means DISP_CHANGE_SUCCESSFUL.
        return ChangeDisplaySettingsEx(gdiDeviceName, ref devMode, IntPtr.Zero, CdsUpdateRegistry, IntPtr.Zero) == 0;
    }

    /// <summary>
    /// Detaches the monitor by applying the active paths without it.
    /// </summary>
    public bool DisconnectMonitor(string gdiDeviceName)
    {
        var (paths, modes) = QueryPaths(QdcAllPaths);
        // Paths are filtered by the source's GDI name, so every active path from that source is
        // dropped, including a target cloned from it.
        var active = paths.Where(p => IsActive(p) && GetGdiDeviceName(p.Source.AdapterId, p.Source.Id) != gdiDeviceName);
        // The whole mode array is passed unchanged, so the remaining active paths keep their mode
        // indices into it.
        return Apply(active, modes);
    }

    public IReadOnlyList<DisconnectedMonitor> GetDisconnectedVddMonitors()
    {
        var (paths, _) = QueryPaths(QdcAllPaths);
        // DistinctBy keeps one path per target, because an all-paths query lists a target once for
        // each source that could drive it. The key uses only the adapter's LowPart and the target
        // Id.
        return Inactive(paths)
            .DistinctBy(p => (p.Target.AdapterId.LowPart, p.Target.Id))
            .Select(p => (Path: p, Name: GetTargetName(p.Target.AdapterId, p.Target.Id)))
            .Where(t => IsVdd(t.Name))
            .Select(t => new DisconnectedMonitor
            {
                DisplayLabel = $"{t.Name} (target {t.Path.Target.Id})",
                AdapterIdLow = t.Path.Target.AdapterId.LowPart,
                TargetId = t.Path.Target.Id,
            }).ToList();
    }

    /// <summary>
    /// Activates the target through a source of its adapter that no active path uses, and lets
    /// Windows choose its mode.
    /// </summary>
    public bool ConnectMonitor(uint adapterIdLow, uint targetId)
    {
        var (paths, modes) = QueryPaths(QdcAllPaths);
        var active = paths.Where(IsActive).ToList();
        // Picks an inactive path to the target whose source on the same adapter drives no active
        // path. For example, if source 0 already drives a monitor, the pairing with source 1 is
        // chosen. Adapters are matched on LowPart only.
        var candidate = Inactive(paths).FirstOrDefault(p => p.Target.AdapterId.LowPart == adapterIdLow && p.Target.Id == targetId
            && !active.Any(a => a.Source.AdapterId.LowPart == adapterIdLow && a.Source.Id == p.Source.Id));
        // The default path (no candidate) has no available target.
        if (candidate.Target.TargetAvailable == 0)
            return false;

        // candidate is a struct copy, so these edits touch only the path sent to Apply, not the
        // queried array.
        candidate.Flags |= PathActive;
        candidate.Source.ModeInfoIdx = ModeIdxInvalid;
        candidate.Target.ModeInfoIdx = ModeIdxInvalid;
        return Apply(active.Append(candidate), modes);
    }

    /// <summary>
    /// Case-insensitive substring test, so "Vdd Monitor" counts, and an empty name from a failed
    /// lookup does not.
    /// </summary>
    private static bool IsVdd(string name) => name.Contains("VDD", StringComparison.OrdinalIgnoreCase);

    private static bool IsActive(PathInfo path) => (path.Flags & PathActive) != 0;

    /// <summary>
    /// Paths to available targets that no active path shows.
    /// </summary>
    private static IEnumerable<PathInfo> Inactive(PathInfo[] paths)
        => paths.Where(p => p.Target.TargetAvailable != 0 && !paths.Any(a => IsActive(a)
            && a.Target.AdapterId.LowPart == p.Target.AdapterId.LowPart && a.Target.Id == p.Target.Id));

    private static bool Apply(IEnumerable<PathInfo> paths, ModeInfo[] modes)
    {
        // Materialised once so the count passed to SetDisplayConfig matches the array.
        var pathArray = paths.ToArray();
        // Flags: apply now, use exactly these paths and modes, save the result to the display
        // database, and let Windows adjust modes where needed. A return of 0 is success.
        return SetDisplayConfig((uint)pathArray.Length, pathArray, (uint)modes.Length, modes,
            SdcApply | SdcUseSuppliedDisplayConfig | SdcSaveToDatabase | SdcAllowChanges) == 0;
    }

    private static (PathInfo[] Paths, ModeInfo[] Modes) QueryPaths(uint flags)
    {
        // Gets the array sizes for these flags first. QueryDisplayConfig then fills the arrays and
        // writes back how many entries it used.
        GetDisplayConfigBufferSizes(flags, out var pathCount, out var modeCount);
        var paths = new PathInfo[pathCount];
        var modes = new ModeInfo[modeCount];
        // A failed query yields two empty arrays, so listings come back empty.
        if (QueryDisplayConfig(flags, ref pathCount, paths, ref modeCount, modes, IntPtr.Zero) != 0)
            return ([], []);
        // Trimmed to the counts written back, which can be lower than the sizes allocated.
        return (paths[..(int)pathCount], modes[..(int)modeCount]);
    }

    private static string GetTargetName(Luid adapterId, uint targetId)
    {
        var request = new TargetDeviceName { Header = Header(GetTargetNameType, Marshal.SizeOf<TargetDeviceName>(), adapterId, targetId) };
        // An empty string on failure, which IsVdd treats as not virtual.
        return DisplayConfigGetDeviceInfo(ref request) == 0 ? request.FriendlyName : string.Empty;
    }

    private static string GetGdiDeviceName(Luid adapterId, uint sourceId)
    {
        var request = new SourceDeviceName { Header = Header(GetSourceNameType, Marshal.SizeOf<SourceDeviceName>(), adapterId, sourceId) };
        return DisplayConfigGetDeviceInfo(ref request) == 0 ? request.GdiDeviceName : string.Empty;
    }

    /// <summary>
    /// Size must cover the whole request struct, not only the header, so each caller passes its own
    /// struct's size.
    /// </summary>
    private static DeviceInfoHeader Header(int type, int size, Luid adapterId, uint id)
        => new() { Type = type, Size = (uint)size, AdapterId = adapterId, Id = id };

    /// <summary>
    /// Win32 values for the QDC_, path-active, SDC_, device-info request type, DM_ and CDS_
    /// constants used above.
    /// </summary>
    private const uint QdcAllPaths = 0x1;
    private const uint QdcOnlyActivePaths = 0x2;
    private const uint PathActive = 0x1;
    /// <summary>
    /// Marks a path's mode index as unset.
    /// </summary>
    private const uint ModeIdxInvalid = 0xffffffff;
    private const uint SdcUseSuppliedDisplayConfig = 0x20;
    private const uint SdcApply = 0x80;
    private const uint SdcSaveToDatabase = 0x200;
    private const uint SdcAllowChanges = 0x400;
    private const int GetSourceNameType = 1;
    private const int GetTargetNameType = 2;
    private const uint DmPelsWidth = 0x80000;
    private const uint DmPelsHeight = 0x100000;
    private const uint DmDisplayFrequency = 0x400000;
    private const uint CdsUpdateRegistry = 0x1;

    /// <summary>
    /// Adapter locally unique ID. Adapters are compared on LowPart only in this class.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    private struct Luid { public uint LowPart; public int HighPart; }

    [StructLayout(LayoutKind.Sequential)]
    private struct PathSourceInfo { public Luid AdapterId; public uint Id; public uint ModeInfoIdx; public uint StatusFlags; }

    [StructLayout(LayoutKind.Sequential)]
    private struct PathTargetInfo
    {
        public Luid AdapterId;
        public uint Id;
        public uint ModeInfoIdx;
        public int OutputTechnology, Rotation, Scaling;
        public uint RefreshRateNumerator, RefreshRateDenominator;
        /// <summary>
        /// TargetAvailable is a Win32 BOOL read as int. Nonzero means the target can show a monitor
        /// now.
        /// </summary>
        public int ScanLineOrdering, TargetAvailable;
        public uint StatusFlags;
    }

    [StructLayout(LayoutKind.Sequential)]
    private struct PathInfo { public PathSourceInfo Source; public PathTargetInfo Target; public uint Flags; }

    /// <summary>
    /// DISPLAYCONFIG_MODE_INFO read as a source mode (size and desktop position); 64 bytes with the union.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Size = 64)]
    private struct ModeInfo
    {
        /// <summary>
        /// Fields after AdapterId overlay the source-mode branch of the union. They are read only
        /// through a path's source mode index.
        /// </summary>
        public int InfoType;
        public uint Id;
        public Luid AdapterId;
        public uint Width, Height;
        public int PixelFormat, PositionX, PositionY;
    }

    [StructLayout(LayoutKind.Sequential)]
    private struct DeviceInfoHeader { public int Type; public uint Size; public Luid AdapterId; public uint Id; }

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    private struct TargetDeviceName
    {
        public DeviceInfoHeader Header;
        public uint Flags;
        public int OutputTechnology;
        public ushort EdidManufactureId, EdidProductCodeId;
        public uint ConnectorInstance;
        /// <summary>
        /// Fixed 64-character buffer holding the friendly name that IsVdd tests.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)] public string FriendlyName;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)] public string DevicePath;
    }

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    private struct SourceDeviceName
    {
        public DeviceInfoHeader Header;
        /// <summary>
        /// Fixed 32-character buffer holding a name such as \\.\DISPLAY1.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)] public string GdiDeviceName;
    }

    /// <summary>
    /// Display layout of DEVMODEW. Only Size, Fields, PelsWidth, PelsHeight and DisplayFrequency
    /// are set, and Fields tells the API which of them to read.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    private struct DevMode
    {
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)] public string DeviceName;
        public ushort SpecVersion, DriverVersion, Size, DriverExtra;
        public uint Fields;
        public int PositionX, PositionY;
        public uint DisplayOrientation, DisplayFixedOutput;
        public short Color, Duplex, YResolution, TTOption, Collate;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)] public string FormName;
        public ushort LogPixels;
        public uint BitsPerPel, PelsWidth, PelsHeight, DisplayFlags, DisplayFrequency;
        public uint IcmMethod, IcmIntent, MediaType, DitherType, Reserved1, Reserved2, PanningWidth, PanningHeight;
    }

    [DllImport("user32.dll")]
    private static extern int GetDisplayConfigBufferSizes(uint flags, out uint pathCount, out uint modeCount);

    /// <summary>
    /// The arrays are [Out] so the entries the API fills are copied back into the managed arrays.
    /// </summary>
    [DllImport("user32.dll")]
    private static extern int QueryDisplayConfig(uint flags, ref uint pathCount, [Out] PathInfo[] paths,
        ref uint modeCount, [Out] ModeInfo[] modes, IntPtr currentTopologyId);

    [DllImport("user32.dll")]
    private static extern int SetDisplayConfig(uint pathCount, PathInfo[] paths, uint modeCount, ModeInfo[] modes, uint flags);

    /// <summary>
    /// Two overloads of one export, one per request struct. Each is passed by reference so the
    /// answer is written into it.
    /// </summary>
    [DllImport("user32.dll")]
    private static extern int DisplayConfigGetDeviceInfo(ref TargetDeviceName request);

    [DllImport("user32.dll")]
    private static extern int DisplayConfigGetDeviceInfo(ref SourceDeviceName request);

    /// <summary>
    /// devMode is passed by reference, so the API receives a pointer to the marshaled structure.
    /// </summary>
    [DllImport("user32.dll", CharSet = CharSet.Unicode)]
    private static extern int ChangeDisplaySettingsEx(string deviceName, ref DevMode devMode, IntPtr hwnd, uint flags, IntPtr param);
}
