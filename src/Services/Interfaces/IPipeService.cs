/*
 * Contract for pinging the driver over its pipe and asking it to reload.
 */
namespace EasyVirtualDisplayController.Services.Interfaces;

public interface IPipeService
{
    Task<bool> PingAsync();
    Task<string?> ReloadDriverAsync();
}
