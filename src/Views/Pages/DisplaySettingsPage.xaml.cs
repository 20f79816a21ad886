/*
 * Settings page and its own data context; every Loaded event reruns InitializeAsync, which
 * replaces the option objects with ones from Load.
 */
using System.Windows;
using System.Windows.Controls;
using EasyVirtualDisplayController.ViewModels;

namespace EasyVirtualDisplayController.Views.Pages;

public partial class DisplaySettingsPage : Page
{
    public DisplaySettingsViewModel ViewModel { get; }

    public DisplaySettingsPage(DisplaySettingsViewModel viewModel)
    {
        ViewModel = viewModel;
        DataContext = this;
        InitializeComponent();
        Loaded += async (_, _) => await ViewModel.InitializeAsync();
    }
}
