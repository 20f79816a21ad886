/*
 * Drives installing and uninstalling a display driver taken from the latest GitHub release, with
 * every step reported through AppendLog into the timestamped InstallLog text. InitializeAsync
 * reads whether the driver is installed and then runs CheckForUpdatesAsync. That check stores the
 * release in _latestRelease, which DownloadAndInstallAsync needs before it can do anything. The
 * install flow downloads the driver ZIP into a temp folder, extracts it into an "extracted"
 * subfolder, puts nefconw.exe into that same folder, and then hands the folder to the driver
 * service. CanInstall, CanUninstall, IsLoading and IsDownloading are switched around each command
 * so the bound UI reflects what is running.
 */
using System.IO;
using System.IO.Compression;
using System.Net.Http;
using System.Text.Json;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using EasyVirtualDisplayController.Helpers;
using EasyVirtualDisplayController.Services;
using EasyVirtualDisplayController.Services.Interfaces;

namespace EasyVirtualDisplayController.ViewModels;

public partial class InstallViewModel : ObservableObject
{
    private readonly IGitHubService _gitHubService;
    private readonly IDriverService _driverService;
    private readonly IElevationService _elevationService;

    /// <summary>
    /// IsLoading covers the update check and uninstall, while IsDownloading covers only the install
    /// flow.
    /// </summary>
    [ObservableProperty] private bool _isLoading;
    [ObservableProperty] private bool _isDownloading;
    [ObservableProperty] private double _downloadProgress;
    [ObservableProperty] private string _latestReleaseName;
    [ObservableProperty] private string _latestReleaseNotes;
    [ObservableProperty] private bool _isInstalled;
    [ObservableProperty] private string _installLog = string.Empty;
    [ObservableProperty] private bool _canInstall;
    [ObservableProperty] private bool _canUninstall;

    /// <summary>
    /// Written only by CheckForUpdatesAsync; if the fetch throws, the assignment never happens and
    /// any earlier release is kept.
    /// </summary>
    private GitHubRelease _latestRelease;

    public InstallViewModel(
        IGitHubService gitHubService,
        IDriverService driverService,
        IElevationService elevationService)
    {
        _gitHubService = gitHubService;
        _driverService = driverService;
        _elevationService = elevationService;
    }

    [RelayCommand]
    private async Task CheckForUpdatesAsync()
    {
        IsLoading = true;
        AppendLog(Loc.Get("Install_CheckingUpdates"));

        try
        {
            _latestRelease = await _gitHubService.GetLatestReleaseAsync();

            if (_latestRelease != null)
            {
                LatestReleaseName = _latestRelease.Name;
                LatestReleaseNotes = _latestRelease.Body;
                // Install is offered whenever the release has any asset; whether a driver ZIP is
                // among them is decided later by SelectDriverAsset.
                CanInstall = _latestRelease.Assets.Count > 0;

                AppendLog(Loc.Get("Install_FoundRelease", _latestRelease.Name, _latestRelease.TagName));
            }
            else
            {
                AppendLog(Loc.Get("Install_NoReleases"));
                CanInstall = false;
            }
        }
        catch (Exception ex)
        {
            AppendLog(Loc.Get("Status_Error", ex.Message));
            CanInstall = false;
        }
        finally
        {
            IsLoading = false;
        }
    }

    [RelayCommand]
    private async Task DownloadAndInstallAsync()
    {
        // The command can run before any successful check, so a missing release or an empty asset
        // list only logs and returns.
        if (_latestRelease == null || _latestRelease.Assets.Count == 0)
        {
            AppendLog("No release available to download.");
            return;
        }

        IsDownloading = true;
        DownloadProgress = 0;
        // Disabling install for the whole run blocks a second concurrent run; the finally block
        // turns it back on.
        CanInstall = false;

        try
        {
            var asset = GitHubService.SelectDriverAsset(_latestRelease.Assets);
            if (asset == null)
            {
                AppendLog("No driver ZIP asset found in the release.");
                return;
            }

            AppendLog($"Downloading {asset.Name}...");

            var tempDir = Path.Combine(Path.GetTempPath(), "EasyVDD");
            Directory.CreateDirectory(tempDir);

            // The reported value is scaled to a percentage, so 0.42 shows as 42. Progress<T>
            // raises its callback on the context captured when it was created.
            var progress = new Progress<double>(p => DownloadProgress = p * 100);

            var downloadedPath = await _gitHubService.DownloadAssetAsync(asset, tempDir, progress);

            if (downloadedPath == null)
            {
                AppendLog("Download failed.");
                return;
            }

            AppendLog(Loc.Get("Install_DownloadComplete"));
            DownloadProgress = 100;

            // Any folder left from an earlier run is removed first, because ExtractToDirectory
            // throws when a target file already exists.
            var extractDir = Path.Combine(tempDir, "extracted");
            if (Directory.Exists(extractDir))
                Directory.Delete(extractDir, recursive: true);

            System.IO.Compression.ZipFile.ExtractToDirectory(downloadedPath, extractDir);

            AppendLog("Extraction complete.");

            // Download nefcon
            AppendLog("Downloading nefcon...");
            // nefconw.exe is written into extractDir beside the driver files, and the install
            // stops here if it could not be obtained.
            var nefconPath = await DownloadNefconAsync(extractDir);
            if (nefconPath == null)
            {
                AppendLog("Failed to download nefcon. Cannot install driver.");
                return;
            }

            AppendLog("nefcon ready.");
            AppendLog(Loc.Get("Install_InstallingDriver"));

            // The service output is logged whether or not the install succeeded.
            var (success, output) = await _driverService.InstallAsync(extractDir);

            AppendLog(output);

            if (success)
            {
                AppendLog(Loc.Get("Install_DriverInstalledSuccess"));
                IsInstalled = true;
                CanUninstall = true;
            }
            else
            {
                AppendLog(Loc.Get("Install_DriverInstallFailed"));
            }

            // Cleanup
            try
            {
                if (downloadedPath != null && File.Exists(downloadedPath))
                    File.Delete(downloadedPath);
            }
            catch { }
        }
        catch (Exception ex)
        {
            AppendLog(Loc.Get("Status_Error", ex.Message));
        }
        finally
        {
            IsDownloading = false;
            // This also runs after the early returns, so install stays available for a retry as
            // long as a release is held.
            CanInstall = _latestRelease != null;
        }
    }

    [RelayCommand]
    private async Task UninstallAsync()
    {
        IsLoading = true;
        AppendLog(Loc.Get("Install_Uninstalling"));

        try
        {
            var (success, output) = await _driverService.UninstallAsync();

            AppendLog(output);

            if (success)
            {
                AppendLog(Loc.Get("Install_UninstalledSuccess"));
                // The state flags change only on success, so a failed uninstall leaves the
                // uninstall option enabled.
                IsInstalled = false;
                CanUninstall = false;
            }
            else
            {
                AppendLog("Uninstall failed.");
            }
        }
        catch (Exception ex)
        {
            AppendLog(Loc.Get("Status_Error", ex.Message));
        }
        finally
        {
            IsLoading = false;
        }
    }

    /// <summary>
    /// Downloads nefcon from its latest GitHub release and extracts nefconw.exe
    /// for the current process architecture into the extracted driver folder.
    /// </summary>
    private async Task<string?> DownloadNefconAsync(string destinationDir)
    {
        // The endpoint for the latest nefcon release, built on the same API root as GitHubService.
        var nefconReleaseUrl =
            $"{GitHubService.ApiRoot}/repos/nefarius/nefcon/releases/latest";

        try
        {
            using var http = new HttpClient();
            // The GitHub API rejects requests that have no User-Agent header.
            http.DefaultRequestHeaders.TryAddWithoutValidation("User-Agent", "EasyVirtualDisplayController");

            var resp = await http.GetAsync(nefconReleaseUrl);
            // Only a 301 response is followed here, and only once, to its Location; every other
            // status falls through to EnsureSuccessStatusCode.
            if (resp.StatusCode == System.Net.HttpStatusCode.Moved)
            {
                var redirect = resp.Headers.Location;
                if (redirect != null)
                {
                    resp.Dispose();
                    resp = await http.GetAsync(redirect);
                }
            }

            // Disposes whichever response ended up in resp, whether the first one or the
            // redirected one.
            using (resp)
            {
                resp.EnsureSuccessStatusCode();
                var body = await resp.Content.ReadAsStringAsync();
                using var doc = JsonDocument.Parse(body);
                var root = doc.RootElement;

                string? downloadUrl = null;
                string? zipName = null;

                // The first asset whose name ends in ".zip", in any letter case, is taken;
                // "tools.ZIP" would match.
                foreach (var asset in root.GetProperty("assets").EnumerateArray())
                {
                    var nm = asset.GetProperty("name").GetString() ?? "";
                    if (nm.EndsWith(".zip", StringComparison.OrdinalIgnoreCase))
                    {
                        downloadUrl = asset.GetProperty("browser_download_url").GetString();
                        zipName = nm;
                        break;
                    }
                }

                // Returns without logging, and the caller logs the failure.
                if (downloadUrl is null)
                    return null;

                var zipPath = Path.Combine(destinationDir, zipName!);

                using var zipResp = await http.GetAsync(downloadUrl);
                zipResp.EnsureSuccessStatusCode();
                // FileMode.Create overwrites a ZIP of the same name left in the folder.
                await using var fs = new FileStream(zipPath, FileMode.Create);
                await zipResp.Content.CopyToAsync(fs);
                // Closing here flushes and releases the file before OpenRead opens it again.
                fs.Close();

                // An Arm64 process uses the ARM64 folder; every other architecture, x86 included,
                // uses x64.
                var archFolder = System.Runtime.InteropServices.RuntimeInformation.ProcessArchitecture == System.Runtime.InteropServices.Architecture.Arm64
                    ? "ARM64" : "x64";

                string? extractedExe = null;

                using var archive = System.IO.Compression.ZipFile.OpenRead(zipPath);
                // The exact path, such as "x64/nefconw.exe", is tried first. The fallback accepts
                // a deeper entry such as "bin/x64/nefconw.exe", because it only checks that the
                // folder name appears somewhere in the path.
                var exeEntry = archive.Entries.FirstOrDefault(e =>
                    e.FullName.Equals($"{archFolder}/nefconw.exe", StringComparison.OrdinalIgnoreCase));

                if (exeEntry is null)
                    exeEntry = archive.Entries.FirstOrDefault(e =>
                        e.Name.Equals("nefconw.exe", StringComparison.OrdinalIgnoreCase) &&
                        e.FullName.Contains(archFolder, StringComparison.OrdinalIgnoreCase));

                // If neither lookup matches, extractedExe stays null and the caller stops the
                // install.
                if (exeEntry != null)
                {
                    extractedExe = Path.Combine(destinationDir, "nefconw.exe");
                    exeEntry.ExtractToFile(extractedExe, overwrite: true);
                }

                // The open archive holds the ZIP, so it is closed before the delete.
                archive.Dispose();
                try { File.Delete(zipPath); } catch { }

                return extractedExe;
            }
        }
        catch (Exception ex)
        {
            // Any network, JSON or file error ends up here, is logged, and turns into a null
            // result.
            AppendLog($"nefcon download error: {ex.Message}");
            return null;
        }
    }

    private void AppendLog(string message)
    {
        // Uses local time, which gives lines like "[14:05:09] Extraction complete.".
        var timestamp = DateTime.Now.ToString("HH:mm:ss");
        // The log is one growing string that is never trimmed, and each assignment raises a change
        // notification.
        InstallLog += $"[{timestamp}] {message}{Environment.NewLine}";
    }

    public async Task InitializeAsync()
    {
        // Installed state is read first and uninstall mirrors it, then the update check runs.
        IsInstalled = await _driverService.CheckInstalledAsync();
        CanUninstall = IsInstalled;
        await CheckForUpdatesAsync();
    }
}
