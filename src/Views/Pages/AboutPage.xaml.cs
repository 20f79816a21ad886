/*
 * Shows the about view model; the page is its own data context, so bindings go through ViewModel.
 */
using System.Windows.Controls;
using EasyVirtualDisplayController.ViewModels;

namespace EasyVirtualDisplayController.Views.Pages;

public partial class AboutPage : Page
{
    public AboutViewModel ViewModel { get; }

    public AboutPage(AboutViewModel viewModel)
    {
        ViewModel = viewModel;
        DataContext = this;
        InitializeComponent();
    }
}
