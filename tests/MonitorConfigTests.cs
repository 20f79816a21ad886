/*
 * Tests the monitor configuration page against a small vdd_settings.xml written fresh for each
 * test: editing and saving the resolution list, and applying settings either over the driver pipe
 * or, with no pipe, through a device restart that fails. Each view model gets real services, and
 * LoadedViewModelAsync writes the XML and runs InitializeAsync.
 */
using System.Xml.Linq;
using EasyVirtualDisplayController.Services;
using EasyVirtualDisplayController.Stubs;
using EasyVirtualDisplayController.ViewModels;
using Xunit;

namespace EasyVirtualDisplayController.Tests;

public class MonitorConfigTests : TestEnvironment
{
    private const string SettingsXml = """
        <vdd_settings>
          <monitors><count>1</count></monitors>
          <gpu><friendlyname>default</friendlyname></gpu>
          <global><g_refresh_rate>60</g_refresh_rate><g_refresh_rate>120</g_refresh_rate></global>
          <resolutions>
            <resolution><width>1920</width><height>1080</height><refresh_rate>60</refresh_rate></resolution>
            <resolution><width>800</width><height>600</height><refresh_rate>60</refresh_rate></resolution>
          </resolutions>
          <logging><logging>false</logging></logging>
        </vdd_settings>
        """;

    private string SettingsPath => Path.Combine(TempDir, "vdd_settings.xml");

    private MonitorConfigViewModel NewViewModel()
        => new(new SettingsService(SettingsPath), new PipeService(), new DriverService(), new MonitorService());

    private async Task<MonitorConfigViewModel> LoadedViewModelAsync()
    {
        File.WriteAllText(SettingsPath, SettingsXml);
        var vm = NewViewModel();
        await vm.InitializeAsync();
        return vm;
    }

    [Fact]
    public async Task EditedListIsSavedAndLoadedAgain_KeepingUnknownElements()
    {
        var vm = await LoadedViewModelAsync();
        // Removes 800x600. The asserts expect 4K to be added, the 1080p preset not to duplicate
        // 1920x1080, and an unknown preset name to add nothing.
        vm.RemoveResolutionCommand.Execute(vm.Resolutions[1]);
        vm.AddPresetResolutionCommand.Execute("4K");
        vm.AddPresetResolutionCommand.Execute("1080p");
        vm.AddPresetResolutionCommand.Execute("no such preset");
        await vm.SaveSettingsCommand.ExecuteAsync(null);

        var reloaded = NewViewModel();
        await reloaded.InitializeAsync();
        Assert.Equal(["1920x1080@60", "3840x2160@60,120"],
            reloaded.Resolutions.Select(r => $"{r.Width}x{r.Height}@{string.Join(",", r.RefreshRates)}"));
        Assert.Equal("false", XDocument.Load(SettingsPath).Root!.Element("logging")!.Value);
    }

    [Fact]
    public async Task SaveAndApply_ReloadsTheDriverOverThePipe()
    {
        var vm = await LoadedViewModelAsync();
        // Started before the apply so the command finds the pipe; Received shows which command
        // reached it.
        using var pipe = new DriverPipeStandIn();

        await vm.SaveAndApplyCommand.ExecuteAsync(null);

        Assert.StartsWith("Settings applied via pipe.", vm.StatusMessage);
        Assert.Contains("RELOAD_DRIVER", pipe.Received);
    }

    [Fact]
    public async Task SaveAndApply_WithNoPipeAndNoDevice_ReportsTheFailedRestart()
    {
        var vm = await LoadedViewModelAsync();

        await vm.SaveAndApplyCommand.ExecuteAsync(null);

        Assert.Equal("Device restart failed: Virtual Display Driver device not found.", vm.StatusMessage);
        // IsApplying must be cleared even when the apply fails.
        Assert.False(vm.IsApplying);
    }
}
