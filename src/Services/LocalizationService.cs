/*
 * Forwards language changes to the static Loc lookup, so the chosen language applies to every
 * caller in the process.
 */
using EasyVirtualDisplayController.Helpers;
using EasyVirtualDisplayController.Services.Interfaces;

namespace EasyVirtualDisplayController.Services;

public class LocalizationService : ILocalizationService
{
    public void SetLanguage(string languageCode) => Loc.SetLanguage(languageCode);
}
