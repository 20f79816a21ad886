/*
 * Implements the elevation contract, which declares no members, so the class is empty.
 */
using EasyVirtualDisplayController.Services.Interfaces;

namespace EasyVirtualDisplayController.Services;

public class ElevationService : IElevationService
{
}
