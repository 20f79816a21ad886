/*
 * Tests localisation fallback, saving and loading of app settings, and the about page's licence
 * text against the real services. Each test gets its own temp folder from TestEnvironment.
 */
using EasyVirtualDisplayController.Helpers;
using EasyVirtualDisplayController.Services;
using EasyVirtualDisplayController.ViewModels;
using Xunit;

namespace EasyVirtualDisplayController.Tests;

public class AppTests : TestEnvironment
{
    [Fact]
    public void Loc_FormatsArgumentsAndFallsBackToEnglish()
    {
        // An unknown language code; the asserts expect English text, formatted arguments, and an
        // unknown key returned as the key itself.
        new LocalizationService().SetLanguage("xx");

        Assert.Equal("Error: boom", Loc.Get("Status_Error", "boom"));
        Assert.Equal("Driver installed", Loc.Get("Status_DriverInstalledShort"));
        Assert.Equal("No_Such_Key", Loc.Get("No_Such_Key"));
    }

    [Fact]
    public void AppSettings_SaveAndLoad_UnreadableFileGivesDefaults_UnwritableFileThrows()
    {
        // LocalApplicationData is $XDG_DATA_HOME here, read when AppSettingsService is first used.
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", TempDir);
        var service = new AppSettingsService();
        service.Current.TargetFps = 30;
        service.Current.SelectedLanguage = "de";
        service.Save();

        var loaded = new AppSettingsService().Load();
        Assert.Equal(30, loaded.TargetFps);
        Assert.Equal("de", loaded.SelectedLanguage);

        var settingsPath = Path.Combine(TempDir, "EasyVirtualDisplayController", "settings.json");
        File.WriteAllText(settingsPath, "{ not json");
        // Unparseable JSON is expected to load as defaults, so TargetFps reads 60, not the 30
        // saved above.
        Assert.Equal(60, new AppSettingsService().Load().TargetFps);

        // A path that can't be written fails the save rather than passing it as saved.
        File.Delete(settingsPath);
        // A folder under the settings file's name leaves a path that can't be written as a file.
        Directory.CreateDirectory(settingsPath);
        Assert.Throws<IOException>(() => service.Save());
    }

    [Fact]
    public void About_ShowsTheEmbeddedLicenceText()
    {
        var about = new AboutViewModel();

        // The expected text is read from src by going up one level from stubs.
        Assert.Equal(File.ReadAllText(Path.Combine(StubsDir, "../src/ThirdPartyLicenses.txt")), about.LicenseText);
        Assert.NotEmpty(about.AppVersion);
    }
}
