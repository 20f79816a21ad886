using System.Collections.ObjectModel;

namespace EasyVirtualDisplayController.Models;

/// <summary>
/// The parts of the driver's settings file (vdd_settings.xml) that the app edits.
/// </summary>
public class VddSettings
{
    public ObservableCollection<ResolutionEntry> Resolutions { get; set; } = new();
    public List<int> GlobalRefreshRates { get; set; } = new();
    public ColourSettings ColourSettings { get; set; } = new();
    public CursorSettings CursorSettings { get; set; } = new();
    public EdidSettings EdidSettings { get; set; } = new();

    /// <summary>
    /// Friendly name of the GPU the driver renders on; empty for the driver's default.
    /// </summary>
    public string SelectedGpu { get; set; } = string.Empty;
}
