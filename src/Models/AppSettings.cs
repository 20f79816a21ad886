using System.Text.Json;

namespace EasyVirtualDisplayController.Models;

/// <summary>
/// Application-level settings (license, frame rate, language).
/// </summary>
public class AppSettings
{
    /// <summary>
    /// User-entered license key.
    /// </summary>
    public string? LicenseKey { get; set; }

    /// <summary>
    /// Target frames per second. Default 60.
    /// </summary>
    public int TargetFps { get; set; } = 60;

    /// <summary>
    /// Selected UI language code. Default "en".
    /// </summary>
    public string SelectedLanguage { get; set; } = "en";
}
