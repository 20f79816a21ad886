/*
 * Edits the driver's colour, cursor and EDID options and the GPU choice, and saves them.
 * InitializeAsync must run first: it loads the stored settings off the UI thread, takes their
 * three option objects as its own, and picks the GPU flagged IsSelected. SaveAsync copies these
 * back into the service's current settings, saves, and asks the driver to reload only when the
 * pipe answers a ping.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using EasyVirtualDisplayController.Helpers;
using EasyVirtualDisplayController.Models;
using EasyVirtualDisplayController.Services.Interfaces;

namespace EasyVirtualDisplayController.ViewModels;

public partial class DisplaySettingsViewModel : ObservableObject
{
    private readonly ISettingsService _settingsService;
    private readonly IPipeService _pipeService;
    private readonly IGpuService _gpuService;

    [ObservableProperty] private ColourSettings _colourSettings = new();
    [ObservableProperty] private CursorSettings _cursorSettings = new();
    [ObservableProperty] private EdidSettings _edidSettings = new();
    [ObservableProperty] private IReadOnlyList<GpuInfo> _gpus = [];
    [ObservableProperty] private GpuInfo? _selectedGpu;
    [ObservableProperty] private string _statusMessage = "";

    public IReadOnlyList<string> ColourFormats { get; } = ["RGB", "YCbCr444", "YCbCr422", "YCbCr420"];
    public IReadOnlyList<int> BitsPerChannelOptions { get; } = [8, 10, 12];

    public DisplaySettingsViewModel(ISettingsService settingsService, IPipeService pipeService, IGpuService gpuService)
    {
        _settingsService = settingsService;
        _pipeService = pipeService;
        _gpuService = gpuService;
    }

    public async Task InitializeAsync()
    {
        var settings = await Task.Run(() => _settingsService.Load());
        ColourSettings = settings.ColourSettings;
        CursorSettings = settings.CursorSettings;
        EdidSettings = settings.EdidSettings;
        Gpus = _gpuService.GetGpus();
        // Null when no GPU is flagged, as with an empty list.
        SelectedGpu = Gpus.FirstOrDefault(g => g.IsSelected);
    }

    /// <summary>
    /// Saves the options and, when the driver's pipe answers, has the driver reload them.
    /// </summary>
    [RelayCommand]
    private async Task SaveAsync()
    {
        try
        {
            var settings = _settingsService.CurrentSettings;
            settings.ColourSettings = ColourSettings;
            settings.CursorSettings = CursorSettings;
            settings.EdidSettings = EdidSettings;
            // With nothing selected the stored GPU name is kept rather than cleared; for example,
            // an empty Gpus list leaves the saved choice as it was.
            settings.SelectedGpu = SelectedGpu?.Name ?? settings.SelectedGpu;
            await Task.Run(() => _settingsService.Save(settings));

            // If the ping fails, this plain "saved" status stands, so a driver that isn't running
            // counts as a successful save.
            StatusMessage = Loc.Get("Config_SettingsSaved");
            if (await _pipeService.PingAsync())
            {
                await _pipeService.ReloadDriverAsync();
                StatusMessage = Loc.Get("Settings_SavedAndReloaded");
            }
        }
        catch (Exception ex)
        {
            // Any failure in saving, pinging or reloading ends here as a status line, such as
            // "Error: boom" in English, instead of escaping the command.
            StatusMessage = Loc.Get("Status_Error", ex.Message);
        }
    }
}
