namespace EasyVirtualDisplayController.Models;

/// <summary>
/// Identifies a GPU adapter with its ID and name.
/// </summary>
public class GpuInfo
{
    /// <summary>
    /// Adapter ID.
    /// </summary>
    public string Id { get; set; } = string.Empty;

    /// <summary>
    /// Adapter name.
    /// </summary>
    public string Name { get; set; } = string.Empty;

    /// <summary>
    /// Whether this GPU is currently selected.
    /// </summary>
    public bool IsSelected { get; set; }
}
