// Stand-in for the virtual display driver's named pipe MTTVirtualDisplayPipe: one UTF-16LE command
// per connection, answered and then closed, as the driver does. Keeps the commands it received.
using System.Collections.Concurrent;
using System.IO.Pipes;
using System.Text;

namespace EasyVirtualDisplayController.Stubs;

public sealed class DriverPipeStandIn : IDisposable
{
    private readonly CancellationTokenSource _stop = new();

    public ConcurrentQueue<string> Received { get; } = new();

    public DriverPipeStandIn() => _ = Task.Run(ServeAsync);

    private async Task ServeAsync()
    {
        while (!_stop.IsCancellationRequested)
        {
            await using var server = new NamedPipeServerStream("MTTVirtualDisplayPipe", PipeDirection.InOut, 1,
                PipeTransmissionMode.Byte, PipeOptions.Asynchronous);
            try { await server.WaitForConnectionAsync(_stop.Token); }
            catch (OperationCanceledException) { return; }

            var buffer = new byte[1024];
            var command = Encoding.Unicode.GetString(buffer, 0, await server.ReadAsync(buffer));
            Received.Enqueue(command);
            var answer = command switch
            {
                "PING" => "PONG",
                "RELOAD_DRIVER" => "Reloading driver settings.",
                _ => $"Unknown command: {command}",
            };
            await server.WriteAsync(Encoding.Unicode.GetBytes(answer));
        }
    }

    public void Dispose() => _stop.Cancel();
}
