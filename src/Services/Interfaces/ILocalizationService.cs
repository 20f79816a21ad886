/*
 * Contract for switching the user-interface language by its code.
 */
namespace EasyVirtualDisplayController.Services.Interfaces;

public interface ILocalizationService
{
    void SetLanguage(string languageCode);
}
