/*
 * Contract with no members, implemented by ElevationService.
 */
namespace EasyVirtualDisplayController.Services.Interfaces;

public interface IElevationService
{
}
