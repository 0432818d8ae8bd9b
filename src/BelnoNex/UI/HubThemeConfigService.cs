using System;
using System.IO;
using System.Numerics;
using System.Text.Json;
using System.Text.Json.Serialization;
using Dalamud.Plugin;

namespace BelnoNex.UI;

/// <summary>
/// Loads and saves hub-theme.json. The file is shared by every hub plugin, so it sits in the host's plugin
/// config folder, beside each plugin's own config file. A missing or unreadable file gives the defaults.
/// </summary>
public sealed class HubThemeConfigService
{
    private static readonly JsonSerializerOptions Json = new()
    {
        WriteIndented = true,
        PropertyNameCaseInsensitive = true,
        // Reading into the existing dictionaries keeps their case-insensitive comparers.
        PreferredObjectCreationHandling = JsonObjectCreationHandling.Populate,
    };

    public HubThemeConfigService(IDalamudPluginInterface pluginInterface)
    {
        FilePath = Path.Combine(pluginInterface.ConfigFile.DirectoryName!, "hub-theme.json");
        Current = Load(FilePath);
    }

    public HubThemeConfig Current { get; }

    /// <summary>The path of hub-theme.json.</summary>
    public string FilePath { get; }

    public void Save()
    {
        Directory.CreateDirectory(Path.GetDirectoryName(FilePath)!);
        File.WriteAllText(FilePath, JsonSerializer.Serialize(Current, Json));
    }

    /// <summary>Stored as "RRGGBBAA".</summary>
    public void SetColor(string key, Vector4 colour)
    {
        static int Byte(float f) => (int)MathF.Round(Math.Clamp(f, 0f, 1f) * 255f);
        Override(key).Color = $"{Byte(colour.X):X2}{Byte(colour.Y):X2}{Byte(colour.Z):X2}{Byte(colour.W):X2}";
        Save();
    }

    public void SetFloat(string key, float value)
    {
        Override(key).Float = value;
        Save();
    }

    public void SetVector2(string key, Vector2 value)
    {
        Override(key).Vector2 = [value.X, value.Y];
        Save();
    }

    public void Clear(string key)
    {
        Current.StyleOverrides.Remove(key);
        Save();
    }

    /// <summary>Drops every override and every palette entry.</summary>
    public void ClearAll()
    {
        Current.StyleOverrides.Clear();
        Current.Palette.Clear();
        Save();
    }

    private HubStyleOverride Override(string key)
    {
        if (!Current.StyleOverrides.TryGetValue(key, out var entry))
            Current.StyleOverrides[key] = entry = new HubStyleOverride();
        return entry;
    }

    private static HubThemeConfig Load(string path)
    {
        try
        {
            return File.Exists(path)
                ? JsonSerializer.Deserialize<HubThemeConfig>(File.ReadAllText(path), Json) ?? new HubThemeConfig()
                : new HubThemeConfig();
        }
        catch (Exception ex) when (ex is IOException or JsonException or UnauthorizedAccessException)
        {
            return new HubThemeConfig();
        }
    }
}
