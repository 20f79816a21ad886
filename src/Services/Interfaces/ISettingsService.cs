/*
 * Contract for loading, holding and saving the contents of the driver's settings file.
 */
using EasyVirtualDisplayController.Models;

namespace EasyVirtualDisplayController.Services.Interfaces;

public interface ISettingsService
{
    VddSettings CurrentSettings { get; }
    VddSettings Load();
    void Save(VddSettings settings);
}
