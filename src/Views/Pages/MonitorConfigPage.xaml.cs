/*
 * Page bound to itself that exposes its view model and the preset labels, and runs async
 * initialization on load. It also turns mouse-wheel input into its own vertical scrolling.
 */
using System.Windows;
using System.Windows.Controls;
using EasyVirtualDisplayController.ViewModels;

namespace EasyVirtualDisplayController.Views.Pages;

public partial class MonitorConfigPage : Page
{
    public MonitorConfigViewModel ViewModel { get; }

    /// <summary>
    /// Re-projected on every read, so labels follow the current contents of PresetResolutions.
    /// </summary>
    public IEnumerable<string> PresetLabels => ViewModel.PresetResolutions.Select(p => p.Label);

    public MonitorConfigPage(MonitorConfigViewModel viewModel)
    {
        ViewModel = viewModel;
        DataContext = this;
        InitializeComponent();
        Loaded += async (_, _) => await ViewModel.InitializeAsync();
    }

    private void OnPreviewMouseWheel(object sender, System.Windows.Input.MouseWheelEventArgs e)
    {
        if (sender is ScrollViewer scrollViewer)
        {
            // One standard wheel notch has a Delta of 120, which scrolls 40 units. Positive delta
            // (wheel up) lowers the offset, and marking the event handled stops default wheel
            // handling.
            scrollViewer.ScrollToVerticalOffset(scrollViewer.VerticalOffset - (e.Delta / 3.0));
            e.Handled = true;
        }
    }
}
