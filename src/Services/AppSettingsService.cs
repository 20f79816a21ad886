/*
 * Keeps one AppSettings object in memory and stores it as indented camel-case JSON in
 * settings.json under the user's local application data folder. Load replaces Current from disk
 * and Save writes Current back, so callers change Current between the two calls. Properties that
 * are null are left out of the written file.
 */
using System.IO;
using System.Text.Json;
using System.Text.Json.Serialization;
using EasyVirtualDisplayController.Models;
using EasyVirtualDisplayController.Services.Interfaces;

namespace EasyVirtualDisplayController.Services;

public class AppSettingsService : IAppSettingsService
{
    private static readonly string SettingsDir = Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
        "EasyVirtualDisplayController");
    private static readonly string SettingsPath = Path.Combine(SettingsDir, "settings.json");
    /// <summary>
    /// Load and Save share these options, so the property names that are read match the names that
    /// were written.
    /// </summary>
    private static readonly JsonSerializerOptions JsonOptions = new()
    {
        WriteIndented = true,
        PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
        DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull,
    };

    public AppSettings Current { get; private set; } = new();

    public AppSettings Load()
    {
        try
        {
            // When the file is absent, Current keeps its existing value, which is a default object
            // unless something was loaded or assigned earlier.
            if (File.Exists(SettingsPath))
            {
                var json = File.ReadAllText(SettingsPath);
                Current = JsonSerializer.Deserialize<AppSettings>(json, JsonOptions) ?? new AppSettings();
            }
        }
        catch
        {
            // A read failure or malformed JSON falls back to defaults and is not passed to the
            // caller.
            Current = new AppSettings();
        }
        return Current;
    }

    public void Save()
    {
        try
        {
            Directory.CreateDirectory(SettingsDir);
            var json = JsonSerializer.Serialize(Current, JsonOptions);
            File.WriteAllText(SettingsPath, json);
        }
        catch (Exception ex)
        {
            // Rethrown so the caller does not take the settings as saved.
            throw new IOException($"Could not save settings to {SettingsPath}", ex);
        }
    }
}
