// Stand-in for the GitHub REST API (there is no internet here): an HTTP server on 127.0.0.1 that
// answers /repos/{owner}/{repo}/releases/latest from the folder {root}/{owner}/{repo}/{tag}/: the
// highest tag folder is the latest release, its files are the assets, served from /download/....
using System.Net;
using System.Net.Sockets;
using System.Text.Json;

namespace EasyVirtualDisplayController.Stubs;

public sealed class GitHubApiStandIn : IDisposable
{
    private readonly HttpListener _listener = new();
    private readonly string _root;

    public string Url { get; }

    public GitHubApiStandIn(string root)
    {
        _root = root;
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        Url = $"http://127.0.0.1:{((IPEndPoint)probe.LocalEndpoint).Port}";
        probe.Stop();
        _listener.Prefixes.Add(Url + "/");
        _listener.Start();
        _ = Task.Run(ServeAsync);
    }

    private async Task ServeAsync()
    {
        while (_listener.IsListening)
        {
            HttpListenerContext context;
            try { context = await _listener.GetContextAsync(); }
            catch (Exception) { return; }

            var response = context.Response;
            var body = context.Request.Url!.AbsolutePath.Trim('/').Split('/') switch
            {
                ["repos", var owner, var repo, "releases", "latest"] => LatestRelease(owner, repo),
                ["download", var owner, var repo, var tag, var file] when File.Exists(Path.Combine(_root, owner, repo, tag, file))
                    => File.ReadAllBytes(Path.Combine(_root, owner, repo, tag, file)),
                _ => null,
            };
            response.StatusCode = body == null ? 404 : 200;
            if (body != null)
                await response.OutputStream.WriteAsync(body);
            response.Close();
        }
    }

    private byte[]? LatestRelease(string owner, string repo)
    {
        var repoDir = Path.Combine(_root, owner, repo);
        // The latest release here is the tag folder whose name is greatest as a string, unlike
        // GitHub, which gives the most recently published release that is neither a draft nor a
        // prerelease.
        var tag = Directory.Exists(repoDir) ? Directory.GetDirectories(repoDir).Select(Path.GetFileName).Max() : null;
        if (tag == null)
            return null;
        return JsonSerializer.SerializeToUtf8Bytes(new
        {
            name = $"{repo} {tag}",
            tag_name = tag,
            body = $"Release {tag} of {owner}/{repo}.",
            assets = Directory.GetFiles(Path.Combine(repoDir, tag)).Select(f => new
            {
                name = Path.GetFileName(f),
                size = new FileInfo(f).Length,
                browser_download_url = $"{Url}/download/{owner}/{repo}/{tag}/{Path.GetFileName(f)}",
            }),
        });
    }

    public void Dispose() => _listener.Close();
}
