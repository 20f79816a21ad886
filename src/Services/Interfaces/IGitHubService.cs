/*
 * Contract for fetching the latest release and downloading one of its assets with progress.
 */
namespace EasyVirtualDisplayController.Services.Interfaces;

public interface IGitHubService
{
    Task<GitHubRelease?> GetLatestReleaseAsync();
    Task<string?> DownloadAssetAsync(GitHubAsset asset, string destinationDirectory, IProgress<double>? progress);
}
