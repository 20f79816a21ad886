using System.IO;
using System.IO.Pipes;
using System.Text;
using EasyVirtualDisplayController.Services.Interfaces;

namespace EasyVirtualDisplayController.Services;

/// <summary>
/// Talks to the driver's named pipe: one UTF-16LE command per connection, which the driver answers
/// and then closes.
/// </summary>
public class PipeService : IPipeService
{
    public const string PipeName = "MTTVirtualDisplayPipe";
    private const int ConnectTimeoutMs = 1000;

    public async Task<bool> PingAsync() => await SendCommandAsync("PING") != null;

    public Task<string?> ReloadDriverAsync() => SendCommandAsync("RELOAD_DRIVER");

    /// <summary>
    /// The driver's answer, or null when the pipe is not there or fails.
    /// </summary>
    private static async Task<string?> SendCommandAsync(string command)
    {
        try
        {
            await using var pipe = new NamedPipeClientStream(".", PipeName, PipeDirection.InOut, PipeOptions.Asynchronous);
            await pipe.ConnectAsync(ConnectTimeoutMs);
            await pipe.WriteAsync(Encoding.Unicode.GetBytes(command));
            await pipe.FlushAsync();
            using var reader = new StreamReader(pipe, Encoding.Unicode);
            return await reader.ReadToEndAsync();
        }
        catch (Exception)
        {
            return null;
        }
    }
}
