/*
 * Checks that the display-settings page saves edited options into an existing vdd_settings.xml,
 * using the real settings and pipe services and a one-GPU list. The test loads the file, edits
 * through the view model, runs the save command, then reads the result both through
 * SettingsService and as raw XML.
 */
using System.Xml.Linq;
using EasyVirtualDisplayController.Models;
using EasyVirtualDisplayController.Services;
using EasyVirtualDisplayController.Services.Interfaces;
using EasyVirtualDisplayController.ViewModels;
using Xunit;

namespace EasyVirtualDisplayController.Tests;

public class DisplaySettingsTests : TestEnvironment
{
    /// <summary>
    /// The machine's GPUs need Win32; this lists one.
    /// </summary>
    private sealed class OneGpu : IGpuService
    {
        public IReadOnlyList<GpuInfo> GetGpus() => [new() { Id = "PCI\\VEN_10DE", Name = "Test GPU" }];
    }

    [Fact]
    public async Task ChangedOptionsAreSavedWhereTheyStand_KeepingUnknownElements()
    {
        var path = Path.Combine(TempDir, "vdd_settings.xml");
        File.WriteAllText(path, """
            <vdd_settings>
              <colour><SDR10bit>false</SDR10bit><HDRPlus>false</HDRPlus><ColourFormat>RGB</ColourFormat></colour>
              <options><CustomEdid>false</CustomEdid><HardwareCursor>true</HardwareCursor><unknown>kept</unknown></options>
            </vdd_settings>
            """);
        // No DriverPipeStandIn is started, so the ping is expected to fail and the status to stay
        // at the plain saved message.
        var vm = new DisplaySettingsViewModel(new SettingsService(path), new PipeService(), new OneGpu());
        await vm.InitializeAsync();

        vm.ColourSettings.Sdr10Bit = true;
        vm.ColourSettings.ColourFormat = "YCbCr444";
        vm.ColourSettings.BitsPerChannel = 10;
        vm.CursorSettings.HardwareCursor = false;
        vm.EdidSettings.CustomEdid = true;
        vm.EdidSettings.PreventSpoofing = true;
        vm.SelectedGpu = vm.Gpus[0];
        await vm.SaveCommand.ExecuteAsync(null);

        var saved = new SettingsService(path).Load();
        // HdrPlus was false in the file and isn't touched, so it must come through the save
        // unchanged.
        Assert.Equal((true, false, "YCbCr444", 10), (saved.ColourSettings.Sdr10Bit, saved.ColourSettings.HdrPlus,
            saved.ColourSettings.ColourFormat, saved.ColourSettings.BitsPerChannel));
        Assert.False(saved.CursorSettings.HardwareCursor);
        // CeaOverride is neither in the file nor set by the test, yet is expected to be true after
        // the save.
        Assert.Equal((true, true, true), (saved.EdidSettings.CustomEdid, saved.EdidSettings.PreventSpoofing, saved.EdidSettings.CeaOverride));
        Assert.Equal("Test GPU", saved.SelectedGpu);
        var root = XDocument.Load(path).Root!;
        // The raw XML shows the element names written, SDR10bit rather than the property's
        // spelling, and that an element the model doesn't know stays in place.
        Assert.Equal("true", root.Element("colour")!.Element("SDR10bit")!.Value);
        Assert.Equal("kept", root.Element("options")!.Element("unknown")!.Value);
        Assert.Equal("Settings saved.", vm.StatusMessage);
    }
}
