using System.IO;
using System.Net.Http;
using System.Net.Http.Json;
using System.Runtime.InteropServices;
using System.Text.Json;
using EasyVirtualDisplayController.Services.Interfaces;

namespace EasyVirtualDisplayController.Services;

/// <summary>
/// Reads the driver's latest GitHub release and downloads its assets.
/// </summary>
public class GitHubService : IGitHubService
{
    private const string Owner = "VirtualDrivers";
    private const string Repository = "Virtual-Display-Driver";
    private static readonly JsonSerializerOptions JsonOptions = new() { PropertyNamingPolicy = JsonNamingPolicy.SnakeCaseLower };

    private readonly HttpClient _httpClient;

    /// <summary>
    /// The GitHub API root; the environment variable GITHUB_API_URL points it elsewhere.
    /// </summary>
    public static string ApiRoot => Environment.GetEnvironmentVariable("GITHUB_API_URL") ?? "https://api.github.com";

    public GitHubService(HttpClient httpClient)
    {
        _httpClient = httpClient;
        _httpClient.DefaultRequestHeaders.UserAgent.ParseAdd("EasyVirtualDisplayController");
    }

    /// <summary>
    /// Null when the repository has no release.
    /// </summary>
    public async Task<GitHubRelease?> GetLatestReleaseAsync()
    {
        using var response = await _httpClient.GetAsync($"{ApiRoot}/repos/{Owner}/{Repository}/releases/latest");
        if (!response.IsSuccessStatusCode)
            return null;
        return await response.Content.ReadFromJsonAsync<GitHubRelease>(JsonOptions);
    }

    /// <summary>
    /// Streams the asset to destinationDirectory, reporting progress from 0 to 1; null on an HTTP error.
    /// </summary>
    public async Task<string?> DownloadAssetAsync(GitHubAsset asset, string destinationDirectory, IProgress<double>? progress)
    {
        using var response = await _httpClient.GetAsync(asset.BrowserDownloadUrl, HttpCompletionOption.ResponseHeadersRead);
        if (!response.IsSuccessStatusCode)
            return null;

        var total = response.Content.Headers.ContentLength ?? asset.Size;
        var path = Path.Combine(destinationDirectory, asset.Name);
        await using var source = await response.Content.ReadAsStreamAsync();
        await using var target = File.Create(path);
        var buffer = new byte[81920];
        long received = 0;
        int read;
        while ((read = await source.ReadAsync(buffer)) > 0)
        {
            await target.WriteAsync(buffer.AsMemory(0, read));
            received += read;
            if (total > 0)
                progress?.Report((double)received / total);
        }
        return path;
    }

    /// <summary>
    /// The .zip asset for the process architecture, else the first .zip, else null.
    /// </summary>
    public static GitHubAsset? SelectDriverAsset(IEnumerable<GitHubAsset> assets)
    {
        var zips = assets.Where(a => a.Name.EndsWith(".zip", StringComparison.OrdinalIgnoreCase)).ToList();
        var architecture = RuntimeInformation.ProcessArchitecture == Architecture.Arm64 ? "ARM64" : "x64";
        return zips.FirstOrDefault(a => a.Name.Contains(architecture, StringComparison.OrdinalIgnoreCase)) ?? zips.FirstOrDefault();
    }
}
