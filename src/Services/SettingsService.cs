/*
 * Maps vdd_settings.xml to VddSettings and back, keeping the loaded XDocument between calls. Load
 * replaces the document (with a bare vdd_settings root if the file is missing) and reads values by
 * searching descendants anywhere. Save edits that same document in place and writes it to disk.
 * Without a prior Load, Save writes only the elements it knows over the file.
 */
using System.Collections.ObjectModel;
using System.IO;
using System.Xml.Linq;
using EasyVirtualDisplayController.Models;
using EasyVirtualDisplayController.Services.Interfaces;

namespace EasyVirtualDisplayController.Services;

/// <summary>
/// Reads and writes the driver's settings file. Elements are found by name wherever they stand, and
/// every element the app does not know is written back as it was.
/// </summary>
public class SettingsService : ISettingsService
{
    public const string DefaultSettingsPath = @"C:\VirtualDisplayDriver\vdd_settings.xml";

    private readonly string _settingsPath;
    /// <summary>
    /// Starts as a bare root so that Save has a document even before any Load.
    /// </summary>
    private XDocument _document = new(new XElement("vdd_settings"));

    public SettingsService(string settingsPath = DefaultSettingsPath)
    {
        _settingsPath = settingsPath;
    }

    public VddSettings CurrentSettings { get; private set; } = new();

    public VddSettings Load()
    {
        _document = File.Exists(_settingsPath) ? XDocument.Load(_settingsPath) : new(new XElement("vdd_settings"));
        var root = _document.Root!;
        // A missing width or height reads as 0. Each refresh_rate and g_refresh_rate must hold an
        // integer, because the int casts throw otherwise. The GPU name is read only from a gpu
        // element directly under the root.
        var settings = new VddSettings
        {
            Resolutions = new ObservableCollection<ResolutionEntry>(root.Descendants("resolution").Select(r => new ResolutionEntry
            {
                Width = (int?)r.Element("width") ?? 0,
                Height = (int?)r.Element("height") ?? 0,
                RefreshRates = r.Elements("refresh_rate").Select(e => (int)e).ToList(),
            })),
            GlobalRefreshRates = root.Descendants("g_refresh_rate").Select(e => (int)e).ToList(),
            SelectedGpu = (string?)root.Element("gpu")?.Element("friendlyname") ?? string.Empty,
        };
        var colour = settings.ColourSettings;
        // Each option keeps the model's default when its element is absent; for example, no
        // HDRPlus element leaves HdrPlus as ColourSettings sets it. The first element of that name
        // anywhere in the file wins.
        colour.Sdr10Bit = (bool?)Option("SDR10bit") ?? colour.Sdr10Bit;
        colour.HdrPlus = (bool?)Option("HDRPlus") ?? colour.HdrPlus;
        colour.ColourFormat = (string?)Option("ColourFormat") ?? colour.ColourFormat;
        colour.BitsPerChannel = (int?)Option("BitsPerChannel") ?? colour.BitsPerChannel;
        settings.CursorSettings.HardwareCursor = (bool?)Option("HardwareCursor") ?? settings.CursorSettings.HardwareCursor;
        var edid = settings.EdidSettings;
        edid.CustomEdid = (bool?)Option("CustomEdid") ?? edid.CustomEdid;
        edid.PreventSpoofing = (bool?)Option("PreventSpoof") ?? edid.PreventSpoofing;
        edid.CeaOverride = (bool?)Option("EdidCeaOverride") ?? edid.CeaOverride;
        // Also caches the result as CurrentSettings, which GpuService reads to mark the selected
        // adapter.
        return CurrentSettings = settings;
    }

    public void Save(VddSettings settings)
    {
        // Replaced before writing, so it changes even if the file save then throws.
        CurrentSettings = settings;
        var root = _document.Root!;

        // Found anywhere in the document and created under the root only when absent.
        var resolutions = Element("resolutions", root);
        // Only resolution children are replaced. Any other children of that element stay as they
        // were.
        resolutions.Elements("resolution").Remove();
        resolutions.Add(settings.Resolutions.Select(r => new XElement("resolution",
            new XElement("width", r.Width),
            new XElement("height", r.Height),
            r.RefreshRates.Select(rate => new XElement("refresh_rate", rate)))));

        var global = Element("global", root);
        global.Elements("g_refresh_rate").Remove();
        global.Add(settings.GlobalRefreshRates.Select(rate => new XElement("g_refresh_rate", rate)));

        // The gpu element is found or created first. friendlyname is then taken from anywhere in
        // the document and added under gpu only if none exists.
        Element("friendlyname", Element("gpu", root)).Value = settings.SelectedGpu;

        var colour = settings.ColourSettings;
        // SetValue writes booleans as "true" or "false", which the bool casts in Load read back.
        SetOption("SDR10bit", colour.Sdr10Bit);
        SetOption("HDRPlus", colour.HdrPlus);
        SetOption("ColourFormat", colour.ColourFormat);
        SetOption("BitsPerChannel", colour.BitsPerChannel);
        SetOption("HardwareCursor", settings.CursorSettings.HardwareCursor);
        var edid = settings.EdidSettings;
        SetOption("CustomEdid", edid.CustomEdid);
        SetOption("PreventSpoof", edid.PreventSpoofing);
        SetOption("EdidCeaOverride", edid.CeaOverride);

        // Creates the folder so saving to a path that does not exist yet works; for example, the
        // default path needs C:\VirtualDisplayDriver.
        Directory.CreateDirectory(Path.GetDirectoryName(_settingsPath)!);
        _document.Save(_settingsPath);
    }

    /// <summary>
    /// Descendants returns the first element with that name at any depth.
    /// </summary>
    private XElement? Option(string name) => _document.Root!.Descendants(name).FirstOrDefault();

    /// <summary>
    /// The element of that name wherever it stands, else a new one under parent.
    /// </summary>
    private XElement Element(string name, XElement parent)
    {
        var element = Option(name);
        if (element == null)
            parent.Add(element = new XElement(name));
        return element;
    }

    /// <summary>
    /// Reuses an existing element anywhere in the document. Otherwise it adds one under options,
    /// creating options under the root if needed.
    /// </summary>
    private void SetOption(string name, object value)
        => (Option(name) ?? Element(name, Element("options", _document.Root!))).SetValue(value);
}
