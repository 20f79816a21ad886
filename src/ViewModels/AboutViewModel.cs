/*
 * Fills two bindable properties when constructed. The first is the assembly version, with a fixed
 * fallback if none is set. The second is the text of an embedded license resource, with a fallback
 * message if that resource cannot be found.
 */
using System.IO;
using System.Reflection;
using CommunityToolkit.Mvvm.ComponentModel;

namespace EasyVirtualDisplayController.ViewModels;

public partial class AboutViewModel : ObservableObject
{
    [ObservableProperty] private string _appVersion = string.Empty;
    [ObservableProperty] private string _licenseText = string.Empty;

    public AboutViewModel()
    {
        AppVersion = Assembly.GetExecutingAssembly().GetName().Version?.ToString(3) ?? "1.0.0";
        LoadLicenseText();
    }

    private void LoadLicenseText()
    {
        var assembly = Assembly.GetExecutingAssembly();
        // Must match the manifest resource name exactly, or the stream below is null.
        const string resourceName = "EasyVirtualDisplayController.ThirdPartyLicenses.txt";

        using var stream = assembly.GetManifestResourceStream(resourceName);
        if (stream == null)
        {
            LicenseText = "License information not available.";
            return;
        }

        using var reader = new StreamReader(stream);
        LicenseText = reader.ReadToEnd();
    }
}
