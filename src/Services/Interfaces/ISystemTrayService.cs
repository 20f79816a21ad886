/*
 * Contract for a disposable tray icon that raises show-window and exit requests.
 */
namespace EasyVirtualDisplayController.Services.Interfaces;

public interface ISystemTrayService : IDisposable
{
    event EventHandler? ShowMainWindowRequested;
    event EventHandler? ExitRequested;
    void Initialize();
}
