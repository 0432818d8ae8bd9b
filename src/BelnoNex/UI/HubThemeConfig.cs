using System;
using System.Collections.Generic;

namespace BelnoNex.UI;

/// <summary>One override. Any value that is null falls back to the built-in default.</summary>
public sealed class HubStyleOverride
{
    /// <summary>Colour as "RRGGBBAA", 8 hex digits.</summary>
    public string? Color { get; set; }

    /// <summary>A single float. <see cref="HubStyle.Floats"/> keys live here.</summary>
    public float? Float { get; set; }

    /// <summary>[x, y]. <see cref="HubStyle.Vectors"/> keys live here.</summary>
    public float[]? Vector2 { get; set; }
}

/// <summary>
/// The shape of hub-theme.json, shared by every hub plugin.
/// </summary>
public sealed class HubThemeConfig
{
    /// <summary>Schema version, for migrating later. Currently 1.</summary>
    public int Version { get; set; } = 1;

    /// <summary>Master switch. True by default.</summary>
    public bool Enabled { get; set; } = true;

    /// <summary>
    /// Colour <b>names</b> to hex, for example <c>"accent": "40C4AAFF"</c>.
    /// Names are matched without regard to case.
    /// </summary>
    public Dictionary<string, string> Palette { get; set; }
        = new(StringComparer.OrdinalIgnoreCase);

    /// <summary>
    /// Only the entries that differ from the defaults, keyed by <see cref="HubStyle"/> key
    /// name.
    /// </summary>
    public Dictionary<string, HubStyleOverride> StyleOverrides { get; set; }
        = new(StringComparer.OrdinalIgnoreCase);
}
