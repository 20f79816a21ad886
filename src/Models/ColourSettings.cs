/*
 * Holds colour options as observable fields, and the toolkit generates a notifying public property
 * for each; defaults are 8 bits per channel and RGB.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace EasyVirtualDisplayController.Models;

/// <summary>
/// Colour-related settings.
/// </summary>
public partial class ColourSettings : ObservableObject
{
    [ObservableProperty]
    private bool _sdr10Bit;

    [ObservableProperty]
    private int _bitsPerChannel = 8;

    [ObservableProperty]
    private string _colourFormat = "RGB";

    [ObservableProperty]
    private bool _hdrPlus;
}
