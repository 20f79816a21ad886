/*
 * Holds one observable cursor option, hardware cursor, which starts enabled and notifies on
 * change.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace EasyVirtualDisplayController.Models;

/// <summary>
/// Cursor-related settings.
/// </summary>
public partial class CursorSettings : ObservableObject
{
    [ObservableProperty]
    private bool _hardwareCursor = true;
}
