/*
 * Holds three observable EDID switches, each with a generated notifying property; only the CEA
 * override starts enabled.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace EasyVirtualDisplayController.Models;

/// <summary>
/// EDID-related settings.
/// </summary>
public partial class EdidSettings : ObservableObject
{
    [ObservableProperty]
    private bool _customEdid;

    [ObservableProperty]
    private bool _preventSpoofing;

    [ObservableProperty]
    private bool _ceaOverride = true;
}
