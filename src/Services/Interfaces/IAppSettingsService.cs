/*
 * Contract for loading, exposing and saving the app's own AppSettings.
 */
using EasyVirtualDisplayController.Models;

namespace EasyVirtualDisplayController.Services.Interfaces;

public interface IAppSettingsService
{
    AppSettings Current { get; }
    AppSettings Load();
    void Save();
}
