/*
 * Contract for listing display adapters with the selected one marked.
 */
using EasyVirtualDisplayController.Models;

namespace EasyVirtualDisplayController.Services.Interfaces;

public interface IGpuService
{
    IReadOnlyList<GpuInfo> GetGpus();
}
