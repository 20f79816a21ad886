/*
 * Backs the monitor configuration screen by editing a list of resolution entries and copying that
 * list into the settings object before saving. Applying first tries a reload through the pipe
 * service. If the ping fails, it restarts the device and then sets the first listed resolution on
 * each virtual monitor. StatusMessage reports every stage, and IsApplying stays true for the whole
 * apply run.
 */
using System.Collections.Generic;
using System.Linq;
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using EasyVirtualDisplayController.Helpers;
using EasyVirtualDisplayController.Models;
using EasyVirtualDisplayController.Services.Interfaces;

namespace EasyVirtualDisplayController.ViewModels;

public partial class MonitorConfigViewModel : ObservableObject
{
    private readonly ISettingsService _settingsService;
    private readonly IPipeService _pipeService;
    private readonly IDriverService _driverService;
    private readonly IMonitorService _monitorService;

    [ObservableProperty]
    private ObservableCollection<ResolutionEntry> _resolutions = new();

    [ObservableProperty]
    private string _statusMessage = "";

    [ObservableProperty]
    private bool _isApplying;

    /// <summary>
    /// AddPresetResolution matches a preset by its exact label and adds its width and height.
    /// </summary>
    public IReadOnlyList<(string Label, int Width, int Height)> PresetResolutions { get; } = new List<(string, int, int)>
    {
        ("720p", 1280, 720),
        ("1080p", 1920, 1080),
        ("1440p", 2560, 1440),
        ("4K", 3840, 2160),
        ("5K", 5120, 2880),
        ("8K", 7680, 4320),
        ("Ultrawide 1080p", 2560, 1080),
        ("Ultrawide 1440p", 3440, 1440),
        ("Super Ultrawide", 5120, 1440),
    };

    public MonitorConfigViewModel(
        ISettingsService settingsService,
        IPipeService pipeService,
        IDriverService driverService,
        IMonitorService monitorService)
    {
        _settingsService = settingsService;
        _pipeService = pipeService;
        _driverService = driverService;
        _monitorService = monitorService;
    }

    [RelayCommand]
    private void AddResolution()
    {
        Resolutions.Add(new ResolutionEntry());
    }

    [RelayCommand]
    private void RemoveResolution(ResolutionEntry entry)
    {
        Resolutions.Remove(entry);
    }

    [RelayCommand]
    private void AddPresetResolution(string preset)
    {
        // An unknown label gives the default tuple with Width 0, which the check below treats as
        // no match. For example, "4K" gives 3840x2160 and is skipped if an entry already has that
        // size.
        var match = PresetResolutions.FirstOrDefault(p => p.Label == preset);
        if (match.Width > 0 && !Resolutions.Any(r => r.Width == match.Width && r.Height == match.Height))
        {
            var existingRefreshRates = _settingsService.CurrentSettings.GlobalRefreshRates;
            Resolutions.Add(new ResolutionEntry
            {
                Width = match.Width,
                Height = match.Height,
                RefreshRates = new List<int>(existingRefreshRates),
            });
        }
    }

    [RelayCommand]
    private async Task SaveSettingsAsync()
    {
        var settings = _settingsService.CurrentSettings;
        // The settings get a new collection that holds the same entry objects, so entries added to
        // Resolutions afterwards are not in the settings until the next save.
        settings.Resolutions = new ObservableCollection<ResolutionEntry>(Resolutions);
        await Task.Run(() => _settingsService.Save(settings));
        StatusMessage = Loc.Get("Config_SettingsSaved");
    }

    [RelayCommand]
    private async Task SaveAndApplyAsync()
    {
        IsApplying = true;
        StatusMessage = Loc.Get("Config_SavingSettings");
        try
        {
            var settings = _settingsService.CurrentSettings;
            settings.Resolutions = new ObservableCollection<ResolutionEntry>(Resolutions);
            await Task.Run(() => _settingsService.Save(settings));

            var resCount = Resolutions.Count;
            var rrCount = settings.GlobalRefreshRates.Count;
            StatusMessage = $"Saved: {resCount} resolution(s), {rrCount} refresh rate(s). Applying...";

            // If the driver answers the ping, a reload over the pipe is enough, and no device
            // restart or resolution change is done.
            var pipeAlive = await _pipeService.PingAsync();
            if (pipeAlive)
            {
                await _pipeService.ReloadDriverAsync();
                StatusMessage = $"Settings applied via pipe. ({resCount} res, {rrCount} rates)";
                return;
            }

            StatusMessage = Loc.Get("Settings_PipeUnavailable");
            // When the pipe is unavailable, the device is restarted instead. If the restart fails,
            // the returned error text goes into the status and the method stops.
            var (restarted, error) = await _driverService.RestartDeviceAsync();
            if (!restarted)
            {
                StatusMessage = Loc.Get("Status_DeviceRestartFailed", error);
                return;
            }
            else
            {
                StatusMessage = $"Device restarted. Applying Windows resolution...";
            }

            await Task.Delay(1500);
            await ApplyWindowsResolutionAsync(resCount, rrCount);
        }
        catch (Exception ex)
        {
            // An exception from saving, the pipe, the restart or the resolution change becomes the
            // status text. The finally block clears IsApplying on every path, including the early
            // returns.
            StatusMessage = Loc.Get("Status_Error", ex.Message);
        }
        finally
        {
            IsApplying = false;
        }
    }

    [RelayCommand]
    private async Task LoadSettingsAsync()
    {
        // After loading, Resolutions is replaced with a new collection instead of being cleared,
        // so the generated setter raises the property change for bindings.
        await Task.Run(() => _settingsService.Load());
        var settings = _settingsService.CurrentSettings;
        Resolutions = new ObservableCollection<ResolutionEntry>(settings.Resolutions);
        StatusMessage = Loc.Get("Config_SettingsLoaded");
    }

    private async Task ApplyWindowsResolutionAsync(int resCount, int rrCount)
    {
        // Only the first entry is applied, together with the first global refresh rate, which is 0
        // when that list is empty.
        var targetRes = Resolutions.FirstOrDefault();
        if (targetRes == null || targetRes.Width <= 0 || targetRes.Height <= 0)
        {
            StatusMessage = $"Applied. ({resCount} res, {rrCount} rates) No resolution to set.";
            return;
        }

        var settings = _settingsService.CurrentSettings;
        var targetRefreshRate = settings.GlobalRefreshRates.FirstOrDefault();

        var monitors = (await Task.Run(() => _monitorService.GetMonitors()))
            .Where(m => m.IsVirtual).ToList();

        if (monitors.Count == 0)
        {
            StatusMessage = $"Applied. ({resCount} res, {rrCount} rates) No virtual display found for resolution change.";
            return;
        }

        // This counts the monitors whose ChangeResolution returned true. The status reports
        // success if at least one of them did.
        var changed = 0;
        foreach (var m in monitors)
        {
            if (_monitorService.ChangeResolution(m.GdiDeviceName, targetRes.Width, targetRes.Height, targetRefreshRate))
                changed++;
        }

        StatusMessage = changed > 0
            ? $"Applied: {targetRes.Width}x{targetRes.Height} to {changed} virtual display(s). ({resCount} res, {rrCount} rates)"
            : $"Applied settings but resolution change failed. ({resCount} res, {rrCount} rates)";
    }

    /// <summary>
    /// Fills Resolutions from the saved settings by running the same load that the command uses.
    /// </summary>
    public async Task InitializeAsync()
    {
        await LoadSettingsAsync();
    }
}
