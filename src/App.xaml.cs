/*
 * Builds one static dependency-injection container, with services as singletons and view models
 * and pages as transient, then on startup loads settings, applies the saved language, wires the
 * tray icon and shows the main window. Closing the window only hides it, so the app stays alive in
 * the tray. The tray's show request restores the window, or creates one if none is current. The
 * exit request disposes the tray, detaches the hide handler and shuts down. Both tray handlers run
 * their work on the UI thread through Dispatcher.Invoke.
 */
using System.ComponentModel;
using System.Windows;
using Microsoft.Extensions.DependencyInjection;
using EasyVirtualDisplayController.Services;
using EasyVirtualDisplayController.Services.Interfaces;
using EasyVirtualDisplayController.ViewModels;
using EasyVirtualDisplayController.Views;
using EasyVirtualDisplayController.Views.Pages;

namespace EasyVirtualDisplayController;

public partial class App : Application
{
    private static readonly IServiceProvider _serviceProvider;
    private ISystemTrayService? _trayService;

    /// <summary>
    /// A static constructor runs once, before App is first used, so the container is ready before
    /// OnStartup or GetService touches it.
    /// </summary>
    static App()
    {
        var services = new ServiceCollection();
        ConfigureServices(services);
        _serviceProvider = services.BuildServiceProvider();
    }

    private static void ConfigureServices(IServiceCollection services)
    {
        // Services
        services.AddSingleton<IAppSettingsService, AppSettingsService>();
        services.AddSingleton<ILocalizationService, LocalizationService>();
        services.AddSingleton<ISettingsService, SettingsService>();
        services.AddSingleton<IPipeService, PipeService>();
        services.AddSingleton<IDriverService, DriverService>();
        services.AddSingleton<IGpuService, GpuService>();
        services.AddSingleton<IElevationService, ElevationService>();
        services.AddSingleton<NavigationService>();
        // Forwarding the interface to the concrete registration makes both types resolve to the
        // same single NavigationService instance rather than two.
        services.AddSingleton<INavigationService>(sp => sp.GetRequiredService<NavigationService>());
        // Registers GitHubService as a typed HttpClient consumer, so each resolution receives an
        // HttpClient supplied by the client factory.
        services.AddHttpClient<IGitHubService, GitHubService>();
        services.AddSingleton<IMonitorService, MonitorService>();
        services.AddSingleton<ISystemTrayService, SystemTrayService>();

        // ViewModels
        services.AddTransient<MainWindowViewModel>();
        services.AddTransient<DashboardViewModel>();
        services.AddTransient<InstallViewModel>();
        services.AddTransient<MonitorConfigViewModel>();
        services.AddTransient<DisplaySettingsViewModel>();
        services.AddTransient<DisplayPreviewViewModel>();
        services.AddTransient<AboutViewModel>();

        // Views
        services.AddTransient<MainWindow>();
        services.AddTransient<DashboardPage>();
        services.AddTransient<InstallPage>();
        services.AddTransient<MonitorConfigPage>();
        services.AddTransient<DisplaySettingsPage>();
        services.AddTransient<DisplayPreviewPage>();
        services.AddTransient<AboutPage>();
    }

    protected override void OnStartup(StartupEventArgs e)
    {
        base.OnStartup(e);

        // Load app settings
        var appSettings = _serviceProvider.GetRequiredService<IAppSettingsService>();
        // Must run before SetLanguage below, which reads the loaded SelectedLanguage.
        appSettings.Load();

        // Apply language setting
        var localization = _serviceProvider.GetRequiredService<ILocalizationService>();
        localization.SetLanguage(appSettings.Current.SelectedLanguage);

        // Initialize system tray
        _trayService = _serviceProvider.GetRequiredService<ISystemTrayService>();
        // Handlers are attached before Initialize so the tray has listeners as soon as it is set
        // up.
        _trayService.ShowMainWindowRequested += OnShowMainWindowRequested;
        _trayService.ExitRequested += OnExitRequested;
        _trayService.Initialize();

        // Show main window (hide on close instead of closing)
        var mainWindow = _serviceProvider.GetRequiredService<MainWindow>();
        mainWindow.Closing += OnMainWindowClosing;
        mainWindow.Show();
    }

    private void OnMainWindowClosing(object? sender, CancelEventArgs e)
    {
        // Cancelling keeps the window object alive for later reuse by the tray's show request.
        e.Cancel = true;
        if (sender is Window window)
            window.Hide();
    }

    private void OnShowMainWindowRequested(object? sender, EventArgs e)
    {
        Dispatcher.Invoke(() =>
        {
            var window = MainWindow;
            // If no main window is current, a new one is resolved and given the same hide-on-close
            // handler so it behaves like the first.
            if (window == null)
            {
                window = _serviceProvider.GetRequiredService<MainWindow>();
                MainWindow = window;
                window.Closing += OnMainWindowClosing;
            }
            window.Show();
            // Show alone would leave a minimized window minimized, so the state is reset before
            // activating.
            window.WindowState = WindowState.Normal;
            window.Activate();
        });
    }

    private void OnExitRequested(object? sender, EventArgs e)
    {
        Dispatcher.Invoke(() =>
        {
            _trayService?.Dispose();
            // Removes the hide handler so closing the window during Shutdown is not cancelled and
            // turned into a hide.
            if (MainWindow != null)
                MainWindow.Closing -= OnMainWindowClosing;
            Shutdown();
        });
    }

    /// <summary>
    /// Throws if T is not registered, because GetRequiredService is used.
    /// </summary>
    public static T GetService<T>() where T : class
        => _serviceProvider.GetRequiredService<T>();
}
