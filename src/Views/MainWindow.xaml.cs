/*
 * Main window holding the page list and the frame pages are shown in. The window is its own data
 * context. The navigation service gets the frame before the first selection is made, so that
 * selection already has a frame to navigate in.
 */
using System.Windows;
using System.Windows.Controls;
using EasyVirtualDisplayController.Services.Interfaces;
using EasyVirtualDisplayController.ViewModels;
using EasyVirtualDisplayController.Views.Pages;

namespace EasyVirtualDisplayController.Views;

public partial class MainWindow : Window
{
    private readonly INavigationService _navigationService;

    public MainWindowViewModel ViewModel { get; }

    /// <summary>
    /// Each entry pairs a label with the page type to open; OnPageSelected expects that Type as the
    /// list's selected value.
    /// </summary>
    public IReadOnlyList<KeyValuePair<string, Type>> Pages { get; } =
    [
        new("Dashboard", typeof(DashboardPage)),
        new("Install", typeof(InstallPage)),
        new("Monitor config", typeof(MonitorConfigPage)),
        new("Display settings", typeof(DisplaySettingsPage)),
        new("Display preview", typeof(DisplayPreviewPage)),
        new("About", typeof(AboutPage)),
    ];

    public MainWindow(MainWindowViewModel viewModel, INavigationService navigationService)
    {
        ViewModel = viewModel;
        _navigationService = navigationService;
        DataContext = this;
        InitializeComponent();
        _navigationService.SetFrame(PageFrame);
        PageList.SelectedIndex = 0;
        Loaded += async (_, _) => await ViewModel.InitializeAsync();
    }

    private void OnPageSelected(object sender, SelectionChangedEventArgs e)
    {
        // A selected value that isn't a Type, such as null when nothing is selected, is ignored.
        if (PageList.SelectedValue is Type pageType)
            _navigationService.NavigateTo(pageType);
    }
}
