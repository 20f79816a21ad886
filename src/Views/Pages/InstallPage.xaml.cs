/*
 * Page bound to itself that exposes its view model and runs the model's async initialization
 * whenever the page is loaded.
 */
using System.Windows;
using System.Windows.Controls;
using EasyVirtualDisplayController.ViewModels;

namespace EasyVirtualDisplayController.Views.Pages;

public partial class InstallPage : Page
{
    public InstallViewModel ViewModel { get; }

    public InstallPage(InstallViewModel viewModel)
    {
        ViewModel = viewModel;
        DataContext = this;
        InitializeComponent();
        // Loaded can fire again when the page is reloaded, so initialization may run more than
        // once.
        Loaded += async (_, _) => await ViewModel.InitializeAsync();
    }
}
