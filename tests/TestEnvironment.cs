using Xunit;

// The tests share process-wide state: environment variables and the driver's pipe name.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace EasyVirtualDisplayController.Tests;

/// <summary>
/// Puts stubs/ first on PATH and gives each test its own temp folder and device state file.
/// </summary>
public abstract class TestEnvironment : IDisposable
{
    protected static readonly string StubsDir = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "../../../../stubs"));

    protected readonly string TempDir = Directory.CreateTempSubdirectory("evdc-tests").FullName;

    protected TestEnvironment()
    {
        var path = Environment.GetEnvironmentVariable("PATH")!;
        if (!path.StartsWith(StubsDir))
            Environment.SetEnvironmentVariable("PATH", StubsDir + Path.PathSeparator + path);
        Environment.SetEnvironmentVariable("VDD_STUB_STATE", DeviceStatePath);
    }

    protected string DeviceStatePath => Path.Combine(TempDir, "device-state");

    public void Dispose() => Directory.Delete(TempDir, recursive: true);
}
