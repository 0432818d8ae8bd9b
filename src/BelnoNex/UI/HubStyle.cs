/*
 * Defines the hub's colour, float and vector style options and resolves each one against the
 * shared theme config, falling back to its default. Build stores the config service and caches,
 * for every option that has an ImGui target, the resolved value in push arrays. Push applies those
 * arrays and returns an object whose Dispose pops the same counts, so Build has to run before the
 * first Push and again after any theme change for windows to pick it up. Colour lookups through
 * HubColors call Resolve each time, so they follow the config as it is at that moment rather than
 * the cached arrays.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Numerics;
using Dalamud.Bindings.ImGui;

namespace BelnoNex.UI;

/// <summary>A colour the theme editor lists. Target is the ImGui colour it styles, if any.</summary>
public sealed record HubColorOption(string Key, string Label, string ColorName, string Description, Vector4 Default,
    ImGuiCol? Target = null);

public sealed record HubFloatOption(string Key, string Label, string Description, float Default, float Min, float Max,
    ImGuiStyleVar Target);

public sealed record HubVectorOption(string Key, string Label, string Description, Vector2 Default, ImGuiStyleVar Target);

/// <summary>
/// The hub's built-in style options and how they resolve: an override under the option's key, else for a colour
/// the palette entry of its colour name, else the default. With the theme switched off nothing from the file
/// applies and nothing is pushed.
/// </summary>
public static class HubStyle
{
    /// <summary>
    /// Set by Build; until then Resolve sees no theme and returns defaults, and the push arrays
    /// stay empty.
    /// </summary>
    private static HubThemeConfigService? config;
    /// <summary>
    /// Cached by Build so Push does no resolving or parsing per frame; only colour options that
    /// have a Target end up here.
    /// </summary>
    private static (ImGuiCol Col, Vector4 Value)[] colorPushes = [];
    private static (ImGuiStyleVar Var, float Value)[] floatPushes = [];
    private static (ImGuiStyleVar Var, Vector2 Value)[] vectorPushes = [];

    /// <summary>
    /// These keys are what HubColors.Get searches, so a key missing here makes its First call
    /// throw. Several entries can share a colour name (HubWindowBg and HubGround both use ground),
    /// so one palette entry recolours all of them.
    /// </summary>
    public static IReadOnlyList<HubColorOption> Colors { get; } =
    [
        new("HubWindowBg", "Window background", "ground", "Behind every window, and under each slot of the discard grid.",
            new(0.063f, 0.071f, 0.086f, 0.97f), ImGuiCol.WindowBg),
        new("HubFrameBg", "Frame background", "surface", "Behind inputs and the track of every fill bar.",
            new(0.133f, 0.153f, 0.180f, 1f), ImGuiCol.FrameBg),
        new("HubGround", "Text on a selected tab", "ground", "Dark text over the filled, selected tab.",
            new(0.063f, 0.071f, 0.086f, 1f)),
        new("HubAccent", "Accent", "accent", "Highlights, check marks and fill bars.",
            new(0.251f, 0.769f, 0.667f, 1f), ImGuiCol.CheckMark),
        new("HubMuted", "Muted text", "muted", "Secondary text and neutral chips.", new(0.62f, 0.66f, 0.70f, 1f)),
        new("HubFaint", "Faint text", "faint", "Hints, paths and the (?) marks.", new(0.45f, 0.48f, 0.52f, 1f)),
        new("HubWarn", "Warning", "warn", "Full bags and nearly full racks.", new(0.95f, 0.70f, 0.25f, 1f)),
        new("HubBad", "Failure", "bad", "Failed moves and destroys.", new(0.90f, 0.35f, 0.35f, 1f)),
    ];

    public static IReadOnlyList<HubFloatOption> Floats { get; } =
    [
        new("HubWindowRounding", "Window rounding", "Corner radius of every window.", 6f, 0f, 12f, ImGuiStyleVar.WindowRounding),
        new("HubFrameRounding", "Frame rounding", "Corner radius of buttons and inputs.", 4f, 0f, 12f, ImGuiStyleVar.FrameRounding),
    ];

    public static IReadOnlyList<HubVectorOption> Vectors { get; } =
    [
        new("HubWindowPadding", "Window padding", "Space between a window's edge and its content.", new(10f, 10f), ImGuiStyleVar.WindowPadding),
        new("HubItemSpacing", "Item spacing", "Space between neighbouring widgets.", new(8f, 6f), ImGuiStyleVar.ItemSpacing),
    ];

    public static Vector4 Accent => HubColors.Get("HubAccent");
    public static Vector4 Muted => HubColors.Get("HubMuted");
    public static Vector4 Faint => HubColors.Get("HubFaint");
    public static Vector4 Warn => HubColors.Get("HubWarn");
    public static Vector4 Bad => HubColors.Get("HubBad");

    public static Vector4 Resolve(HubColorOption option)
    {
        if (config?.Current is { Enabled: true } theme)
        {
            // An override wins only if its Color string parses; an unparsable one falls through to
            // the palette step, not straight to the default.
            if (theme.StyleOverrides.TryGetValue(option.Key, out var entry) && TryParse(entry.Color, out var colour))
                return colour;
            // The palette is searched by the option's colour name, not by its key.
            if (theme.Palette.TryGetValue(option.ColorName, out var hex) && TryParse(hex, out colour))
                return colour;
        }
        return option.Default;
    }

    /// <summary>
    /// Floats and vectors have no palette step, only an override or the default, and the override
    /// is not clamped to the option's Min and Max here.
    /// </summary>
    public static float Resolve(HubFloatOption option) => Override(option.Key)?.Float ?? option.Default;

    /// <summary>
    /// The stored list must hold exactly two numbers; any other length, or no list, gives the
    /// default.
    /// </summary>
    public static Vector2 Resolve(HubVectorOption option)
        => Override(option.Key)?.Vector2 is [var x, var y] ? new Vector2(x, y) : option.Default;

    /// <summary>Takes the shared theme config and rebuilds the style that <see cref="Push"/> applies. Called at start
    /// and whenever the theme editor changed something.</summary>
    public static void Build(HubThemeConfigService service)
    {
        config = service;
        var on = service.Current.Enabled;
        // With the theme off all three arrays become empty, so Push pushes nothing and the
        // returned object pops zero of each.
        colorPushes = on ? Colors.Where(o => o.Target is not null).Select(o => (o.Target!.Value, Resolve(o))).ToArray() : [];
        floatPushes = on ? Floats.Select(o => (o.Target, Resolve(o))).ToArray() : [];
        vectorPushes = on ? Vectors.Select(o => (o.Target, Resolve(o))).ToArray() : [];
    }

    /// <summary>Pushes the hub style for the windows drawn inside the using block.</summary>
    public static IDisposable Push()
    {
        foreach (var (col, value) in colorPushes) ImGui.PushStyleColor(col, value);
        foreach (var (var, value) in floatPushes) ImGui.PushStyleVar(var, value);
        foreach (var (var, value) in vectorPushes) ImGui.PushStyleVar(var, value);
        // The counts are captured now, so a Build that replaces the arrays between Push and
        // Dispose still pops exactly what was pushed.
        return new Pushed(colorPushes.Length, floatPushes.Length + vectorPushes.Length);
    }

    /// <summary>
    /// Null when there is no config yet, when the theme is off, or when the key has no override.
    /// </summary>
    private static HubStyleOverride? Override(string key)
        => config?.Current is { Enabled: true } theme && theme.StyleOverrides.TryGetValue(key, out var entry) ? entry : null;

    /// <summary>Reads "RRGGBBAA".</summary>
    private static bool TryParse(string? hex, out Vector4 colour)
    {
        colour = default;
        // Exactly eight hex digits are needed, so a six-digit "RRGGBB" or a leading "#" is
        // rejected and the caller falls back.
        if (hex is not { Length: 8 } || !uint.TryParse(hex, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out var v))
            return false;
        // For "FF800040": the four bytes are 255, 128, 0 and 64, and dividing by 255 gives roughly
        // (1, 0.502, 0, 0.251) as red, green, blue and alpha, the same order SetColor writes.
        colour = new Vector4(v >> 24, (v >> 16) & 0xFF, (v >> 8) & 0xFF, v & 0xFF) / 255f;
        return true;
    }

    /// <summary>
    /// ImGui pops by count, so the float and vector pushes are popped together as one style-var
    /// count.
    /// </summary>
    private sealed class Pushed(int colors, int vars) : IDisposable
    {
        public void Dispose()
        {
            ImGui.PopStyleColor(colors);
            ImGui.PopStyleVar(vars);
        }
    }
}
