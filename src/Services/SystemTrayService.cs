/*
 * Shows a Windows Forms tray icon whose context menu lets the user pick a default monitor, open
 * previews, and connect or disconnect virtual monitors through the monitor service. Nothing
 * appears until Initialize runs, and Dispose hides and releases the icon. The monitor submenus are
 * rebuilt from the service each time the menu opens, so they follow the current monitor list. A
 * double-click previews the default monitor, which is the one picked in the menu or, until one is
 * picked, the first monitor whose name contains "VDD". Show-window and exit clicks are only raised
 * as events for other code to handle.
 */
using System.Drawing;
using EasyVirtualDisplayController.Helpers;
using EasyVirtualDisplayController.Models;
using EasyVirtualDisplayController.Services.Interfaces;
using EasyVirtualDisplayController.Views;
using Application = System.Windows.Application;
using ContextMenuStrip = System.Windows.Forms.ContextMenuStrip;
using NotifyIcon = System.Windows.Forms.NotifyIcon;
using ToolStripItemCollection = System.Windows.Forms.ToolStripItemCollection;
using ToolStripMenuItem = System.Windows.Forms.ToolStripMenuItem;
using ToolStripSeparator = System.Windows.Forms.ToolStripSeparator;

namespace EasyVirtualDisplayController.Services;

/// <summary>
/// System tray icon service using Windows Forms NotifyIcon.
/// Provides tray icon with context menu for monitor management.
/// </summary>
public class SystemTrayService : ISystemTrayService, IDisposable
{
    private readonly IMonitorService _monitorService;
    private NotifyIcon? _notifyIcon;
    /// <summary>
    /// Position in the list from GetMonitors rather than a lasting identity, so if that list
    /// reorders or shrinks it can name another monitor or fall out of range.
    /// </summary>
    private int _defaultMonitorIndex;
    /// <summary>
    /// Stays false until a Default Monitor item is clicked; while false the "VDD" name match
    /// decides the default and the index is ignored.
    /// </summary>
    private bool _defaultMonitorExplicitlySet;

    /// <summary>
    /// Both events are raised from menu clicks; with no subscribers those clicks do nothing.
    /// </summary>
    public event EventHandler? ShowMainWindowRequested;
    public event EventHandler? ExitRequested;

    public SystemTrayService(IMonitorService monitorService)
    {
        _monitorService = monitorService;
    }

    /// <summary>
    /// Initialize the system tray icon and context menu.
    /// </summary>
    public void Initialize()
    {
        _notifyIcon = new NotifyIcon
        {
            Icon = TrayIconGenerator.CreateMonitorIcon(),
            Text = "Easy Virtual Display Controller",
            Visible = true
        };

        _notifyIcon.DoubleClick += OnTrayDoubleClick;
        // The menu is built once; only the submenu contents are refreshed, on each opening.
        _notifyIcon.ContextMenuStrip = BuildContextMenu();
    }

    private void OnTrayDoubleClick(object? sender, EventArgs e)
    {
        var monitors = _monitorService.GetMonitors();
        if (monitors.Count == 0)
            return;

        MonitorInfo? target;

        // Range check is needed because the index was stored against an earlier monitor list.
        if (_defaultMonitorIndex >= 0 && _defaultMonitorIndex < monitors.Count)
            target = monitors[_defaultMonitorIndex];
        else
            target = null;

        // If no explicit default was set, auto-detect VDD as default
        if (!_defaultMonitorExplicitlySet)
        {
            // Replaces any index-based choice, so the initial index 0 never applies. Example:
            // monitors "Generic" and "VDD Display" give the second one.
            target = monitors.FirstOrDefault(m =>
                m.Name.Contains("VDD", StringComparison.OrdinalIgnoreCase));
        }

        // Falls back to the first monitor when no name matched or the index was out of range; the
        // earlier count check keeps monitors[0] valid.
        target ??= monitors[0];
        OpenPreviewWindow(target);
    }

    private ContextMenuStrip BuildContextMenu()
    {
        var menu = new ContextMenuStrip();

        // Show Main Window
        var showItem = new ToolStripMenuItem(Loc.Get("Tray_ShowMainWindow"));
        showItem.Font = new Font(showItem.Font, FontStyle.Bold);
        showItem.Click += (_, _) => ShowMainWindowRequested?.Invoke(this, EventArgs.Empty);
        menu.Items.Add(showItem);

        menu.Items.Add(new ToolStripSeparator());

        // Default Monitor submenu
        var defaultMonitorMenu = new ToolStripMenuItem(Loc.Get("Tray_DefaultMonitor"));
        menu.Items.Add(defaultMonitorMenu);

        // Preview Monitor submenu
        var previewMonitorMenu = new ToolStripMenuItem(Loc.Get("Tray_PreviewMonitor"));
        menu.Items.Add(previewMonitorMenu);

        // Disconnect Monitor submenu
        var disconnectMenu = new ToolStripMenuItem(Loc.Get("Tray_DisconnectVdd"));
        menu.Items.Add(disconnectMenu);

        // Connect Monitor submenu
        var connectMenu = new ToolStripMenuItem(Loc.Get("Tray_ConnectVdd"));
        menu.Items.Add(connectMenu);

        menu.Items.Add(new ToolStripSeparator());

        // Exit
        var exitItem = new ToolStripMenuItem(Loc.Get("Tray_Exit"));
        exitItem.Click += (_, _) => ExitRequested?.Invoke(this, EventArgs.Empty);
        menu.Items.Add(exitItem);

        // Populate submenus on opening
        menu.Opening += (_, _) =>
        {
            PopulateMonitorMenus(defaultMonitorMenu, previewMonitorMenu, disconnectMenu, connectMenu);
        };

        return menu;
    }

    private void PopulateMonitorMenus(
        ToolStripMenuItem defaultMenu, ToolStripMenuItem previewMenu,
        ToolStripMenuItem disconnectMenu, ToolStripMenuItem connectMenu)
    {
        // Clearing first stops items piling up across repeated openings.
        defaultMenu.DropDownItems.Clear();
        previewMenu.DropDownItems.Clear();
        disconnectMenu.DropDownItems.Clear();
        connectMenu.DropDownItems.Clear();

        var monitors = _monitorService.GetMonitors();

        for (int i = 0; i < monitors.Count; i++)
        {
            var m = monitors[i];
            // Example: an unnamed third monitor at 1920x1080 gets "Monitor 3 (1920x1080)"; a named
            // one shows its name instead.
            string label = $"Monitor {i + 1} ({m.Width}x{m.Height})";
            if (!string.IsNullOrWhiteSpace(m.Name))
                label = $"{m.Name} ({m.Width}x{m.Height})";

            // Default Monitor selection
            var defaultItem = new ToolStripMenuItem(label);
            // A for-loop variable is shared by all iterations, so each click handler needs its own
            // copy to store the right index.
            int capturedIndex = i;
            // Without an explicit choice every VDD-named monitor is checked, though a double-click
            // uses only the first of them.
            bool isDefault = _defaultMonitorExplicitlySet
                ? i == _defaultMonitorIndex
                : m.Name.Contains("VDD", StringComparison.OrdinalIgnoreCase);
            defaultItem.Checked = isDefault;
            defaultItem.Click += (_, _) =>
            {
                // Takes effect at the next double-click and the next menu opening.
                _defaultMonitorIndex = capturedIndex;
                _defaultMonitorExplicitlySet = true;
            };
            defaultMenu.DropDownItems.Add(defaultItem);

            // Preview Monitor
            var previewItem = new ToolStripMenuItem(label);
            var capturedMonitor = m;
            previewItem.Click += (_, _) => OpenPreviewWindow(capturedMonitor);
            previewMenu.DropDownItems.Add(previewItem);

            // Disconnect Monitor (VDD only)
            if (m.IsVirtual)
            {
                var disconnectItem = new ToolStripMenuItem(label);
                // The GDI device name is copied so the handler disconnects this monitor even after
                // the loop moves on.
                string capturedGdiName = m.GdiDeviceName;
                disconnectItem.Click += (_, _) => _monitorService.DisconnectMonitor(capturedGdiName);
                disconnectMenu.DropDownItems.Add(disconnectItem);
            }
        }

        if (monitors.Count == 0)
        {
            defaultMenu.DropDownItems.Add(new ToolStripMenuItem("(No monitors detected)") { Enabled = false });
            previewMenu.DropDownItems.Add(new ToolStripMenuItem("(No monitors detected)") { Enabled = false });
        }

        // Checked after the loop, so the placeholder appears only when no virtual monitor was
        // added.
        if (disconnectMenu.DropDownItems.Count == 0)
        {
            disconnectMenu.DropDownItems.Add(new ToolStripMenuItem(Loc.Get("Tray_NoVddMonitors")) { Enabled = false });
        }

        // Connect Monitor (disconnected VDD)
        var disconnected = _monitorService.GetDisconnectedVddMonitors();
        foreach (var disc in disconnected)
        {
            var connectItem = new ToolStripMenuItem(disc.DisplayLabel);
            // A disconnected monitor is reconnected by its adapter low ID and target ID, since it
            // has no GDI device name to use.
            uint capturedAdapter = disc.AdapterIdLow;
            uint capturedTarget = disc.TargetId;
            connectItem.Click += (_, _) => _monitorService.ConnectMonitor(capturedAdapter, capturedTarget);
            connectMenu.DropDownItems.Add(connectItem);
        }

        if (connectMenu.DropDownItems.Count == 0)
        {
            // Placeholder keeps the submenu from opening empty when the service reports no
            // disconnected monitors.
            connectMenu.DropDownItems.Add(new ToolStripMenuItem(Loc.Get("Tray_NoDisconnectedVdd")) { Enabled = false });
        }
    }

    private void OpenPreviewWindow(MonitorInfo monitor)
    {
        // Dispatcher.Invoke runs the window creation on the WPF UI thread and waits for it, since
        // tray handlers come from Windows Forms events.
        Application.Current.Dispatcher.Invoke(() =>
        {
            // Each call opens a new window, so repeated clicks give several previews.
            var preview = new MonitorPreviewWindow(_monitorService, monitor);
            preview.Show();
        });
    }

    /// <summary>
    /// Hiding before disposing removes the tray icon at once; nulling the field makes a second call
    /// do nothing.
    /// </summary>
    public void Dispose()
    {
        if (_notifyIcon is not null)
        {
            _notifyIcon.Visible = false;
            _notifyIcon.Dispose();
            _notifyIcon = null;
        }
    }
}
