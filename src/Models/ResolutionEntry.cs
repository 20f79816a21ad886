using CommunityToolkit.Mvvm.ComponentModel;

namespace EasyVirtualDisplayController.Models;

/// <summary>
/// One resolution of the driver's settings file with its refresh rates.
/// </summary>
public partial class ResolutionEntry : ObservableObject
{
    [ObservableProperty]
    private int _width;

    [ObservableProperty]
    private int _height;

    [ObservableProperty]
    private List<int> _refreshRates = new();
}
