namespace EasyVirtualDisplayController.Services;

/// <summary>
/// A GitHub release as the releases API returns it (snake_case names).
/// </summary>
public class GitHubRelease
{
    public string Name { get; set; } = string.Empty;
    public string TagName { get; set; } = string.Empty;
    public string Body { get; set; } = string.Empty;
    public List<GitHubAsset> Assets { get; set; } = new();
}

public class GitHubAsset
{
    public string Name { get; set; } = string.Empty;
    public string BrowserDownloadUrl { get; set; } = string.Empty;
    public long Size { get; set; }
}
