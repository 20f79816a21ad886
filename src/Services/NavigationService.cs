using System.Windows.Controls;
using EasyVirtualDisplayController.Services.Interfaces;
using Microsoft.Extensions.DependencyInjection;

namespace EasyVirtualDisplayController.Services;

/// <summary>
/// Shows pages, resolved from the container, in the main window's frame.
/// </summary>
public class NavigationService : INavigationService
{
    private readonly IServiceProvider _serviceProvider;
    private Frame? _frame;

    public NavigationService(IServiceProvider serviceProvider)
    {
        _serviceProvider = serviceProvider;
    }

    public void SetFrame(Frame frame) => _frame = frame;

    public void NavigateTo(Type pageType) => _frame?.Navigate(_serviceProvider.GetRequiredService(pageType));
}
