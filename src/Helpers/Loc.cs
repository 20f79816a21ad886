using System.Text.Json;

namespace EasyVirtualDisplayController.Helpers;

/// <summary>
/// Looks up the UI strings of the current language (embedded Strings.json), falling back to English
/// for an unknown language or key.
/// </summary>
public static class Loc
{
    private const string FallbackLanguage = "en";

    private static readonly Dictionary<string, Dictionary<string, string>> Languages = LoadLanguages();
    private static Dictionary<string, string> _strings = Languages[FallbackLanguage];

    public static void SetLanguage(string languageCode)
        => _strings = Languages.GetValueOrDefault(languageCode) ?? Languages[FallbackLanguage];

    /// <summary>
    /// The string for key, formatted with args; the key itself when no language has it.
    /// </summary>
    public static string Get(string key, params object[] args)
    {
        var text = _strings.GetValueOrDefault(key) ?? Languages[FallbackLanguage].GetValueOrDefault(key) ?? key;
        return args.Length > 0 ? string.Format(text, args) : text;
    }

    private static Dictionary<string, Dictionary<string, string>> LoadLanguages()
    {
        using var stream = typeof(Loc).Assembly.GetManifestResourceStream("EasyVirtualDisplayController.Strings.json")!;
        return JsonSerializer.Deserialize<Dictionary<string, Dictionary<string, string>>>(stream)!;
    }
}
