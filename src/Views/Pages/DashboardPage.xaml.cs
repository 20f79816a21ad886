/*
 * Dashboard page and its own data context; every Loaded event reruns InitializeAsync, refreshing
 * driver state and monitors.
 */
using System.Windows;
using System.Windows.Controls;
using EasyVirtualDisplayController.ViewModels;

namespace EasyVirtualDisplayController.Views.Pages;

public partial class DashboardPage : Page
{
    public DashboardViewModel ViewModel { get; }

    public DashboardPage(DashboardViewModel viewModel)
    {
        ViewModel = viewModel;
        DataContext = this;
        InitializeComponent();
        Loaded += async (_, _) => await ViewModel.InitializeAsync();
    }
}
