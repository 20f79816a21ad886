/*
 * Contract for attaching a frame and then showing pages in it by type.
 */
using System.Windows.Controls;

namespace EasyVirtualDisplayController.Services.Interfaces;

public interface INavigationService
{
    void SetFrame(Frame frame);
    void NavigateTo(Type pageType);
}
