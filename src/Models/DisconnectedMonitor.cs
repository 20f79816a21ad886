namespace EasyVirtualDisplayController.Models;

/// <summary>
/// A virtual display driver target that is available but not active.
/// </summary>
public class DisconnectedMonitor
{
    public string DisplayLabel { get; set; } = string.Empty;
    public uint AdapterIdLow { get; set; }
    public uint TargetId { get; set; }
}
