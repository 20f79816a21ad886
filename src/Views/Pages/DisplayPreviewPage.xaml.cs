/*
 * Preview page and its own data context; every Loaded event reruns InitializeAsync, so the monitor
 * list is fetched again.
 */
using System.Windows;
using System.Windows.Controls;
using EasyVirtualDisplayController.ViewModels;

namespace EasyVirtualDisplayController.Views.Pages;

public partial class DisplayPreviewPage : Page
{
    public DisplayPreviewViewModel ViewModel { get; }

    public DisplayPreviewPage(DisplayPreviewViewModel viewModel)
    {
        ViewModel = viewModel;
        DataContext = this;
        InitializeComponent();
        Loaded += async (_, _) => await ViewModel.InitializeAsync();
    }
}
