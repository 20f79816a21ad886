using System.IO.Compression;
using EasyVirtualDisplayController.Services;
using EasyVirtualDisplayController.Stubs;
using EasyVirtualDisplayController.ViewModels;
using Xunit;

namespace EasyVirtualDisplayController.Tests;

public class InstallTests : TestEnvironment
{
    private string ReleasesDir => Path.Combine(TempDir, "releases");

    private GitHubApiStandIn StartGitHub()
    {
        var gitHub = new GitHubApiStandIn(ReleasesDir);
        Environment.SetEnvironmentVariable("GITHUB_API_URL", gitHub.Url);
        return gitHub;
    }

    private static InstallViewModel NewViewModel()
        => new(new GitHubService(new HttpClient()), new DriverService(), new ElevationService());

    /// <summary>
    /// The driver's release (an .inf in a zip for each architecture) and nefcon's (the nefconw stand-in).
    /// </summary>
    private void ServeReleases()
    {
        var driverDir = Directory.CreateDirectory(Path.Combine(ReleasesDir, "VirtualDrivers/Virtual-Display-Driver/25.7.23")).FullName;
        foreach (var arch in new[] { "ARM64", "x64" })
        {
            using var zip = ZipFile.Open(Path.Combine(driverDir, $"VirtualDisplayDriver-{arch}.zip"), ZipArchiveMode.Create);
            using var inf = new StreamWriter(zip.CreateEntry("VirtualDisplayDriver/MttVDD.inf").Open());
            // A minimal driver package: the install test expects the device state file to name
            // this MttVDD.inf.
            inf.Write("[Strings]\r\nDeviceDesc = \"Virtual Display Driver\"\r\n");
        }

        var nefconDir = Directory.CreateDirectory(Path.Combine(ReleasesDir, "nefarius/nefcon/v1.17.40")).FullName;
        using var nefcon = ZipFile.Open(Path.Combine(nefconDir, "nefcon_v1.17.40.zip"), ZipArchiveMode.Create);
        foreach (var arch in new[] { "ARM64", "x64" })
            nefcon.CreateEntryFromFile(Path.Combine(StubsDir, "nefconw.exe"), $"{arch}/nefconw.exe").ExternalAttributes = 0b111_101_101 << 16;
    }

    [Fact]
    public async Task CheckDownloadInstallAndUninstall_FollowTheDevice()
    {
        ServeReleases();
        using var gitHub = StartGitHub();
        var vm = NewViewModel();
        var mainWindow = new MainWindowViewModel(new DriverService());

        await vm.InitializeAsync();
        Assert.False(vm.IsInstalled);
        Assert.Equal("Virtual-Display-Driver 25.7.23", vm.LatestReleaseName);
        Assert.True(vm.CanInstall);

        await vm.DownloadAndInstallCommand.ExecuteAsync(null);
        // The install log is passed as the failure message, so a failed install prints its log.
        Assert.True(vm.IsInstalled, vm.InstallLog);
        Assert.Equal(100, vm.DownloadProgress);
        // The second line of the device state file is expected to end with the installed .inf
        // path.
        Assert.EndsWith("MttVDD.inf", File.ReadAllLines(DeviceStatePath)[1]);
        // InitializeAsync is rerun after each change, since the status text is set only then.
        await mainWindow.InitializeAsync();
        Assert.Equal("Driver installed", mainWindow.StatusText);

        await vm.UninstallCommand.ExecuteAsync(null);
        Assert.False(vm.IsInstalled, vm.InstallLog);
        Assert.False(vm.CanUninstall);
        await mainWindow.InitializeAsync();
        Assert.Equal("Driver not installed", mainWindow.StatusText);
    }

    [Fact]
    public async Task NoReleaseServed_DisablesInstall()
    {
        using var gitHub = StartGitHub();
        var vm = NewViewModel();

        await vm.InitializeAsync();

        Assert.False(vm.CanInstall);
        // The 404 is expected to appear in the log as "No releases found." and to disable install.
        Assert.Contains("No releases found.", vm.InstallLog);
    }

    [Fact]
    public void SelectDriverAsset_PicksThisArchitecturesZip()
    {
        // The expected zip follows the process architecture: ARM64 on Arm64, x64 on anything else.
        var arch = System.Runtime.InteropServices.RuntimeInformation.ProcessArchitecture.ToString() == "Arm64" ? "ARM64" : "x64";
        GitHubAsset[] assets = [new() { Name = "notes.txt" }, new() { Name = "VDD-ARM64.zip" }, new() { Name = "VDD-x64.zip" }];

        Assert.Equal($"VDD-{arch}.zip", GitHubService.SelectDriverAsset(assets)!.Name);
        // With only the ARM64 zip offered it is picked on any architecture, and with no zip at all
        // the result is null.
        Assert.Equal("VDD-ARM64.zip", GitHubService.SelectDriverAsset([assets[0], assets[1]])!.Name);
        Assert.Null(GitHubService.SelectDriverAsset([assets[0]]));
    }
}
