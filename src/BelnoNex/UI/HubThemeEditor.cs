/*
 * Draws the ImGui editor for the shared hub theme: an on/off checkbox, then collapsible colour and
 * geometry sections built from the HubStyle option lists, a reset-all button and a count of
 * overrides. Each widget starts from the value HubStyle.Resolve gives for its option and passes
 * any edit to the config service by the option key. The bool results of the section helpers are
 * OR-ed together, so Draw reports true whenever any widget, reset or the toggle changed something
 * during this call.
 */
using Dalamud.Bindings.ImGui;
using System;
using System.Numerics;

namespace BelnoNex.UI;

/// <summary>
/// The colours and geometry editor: one list, grouped, everything always enabled.
/// </summary>
public static class HubThemeEditor
{
    /// <param name="config">The shared theme config.</param>
    /// <returns>True when something changed and the style must be rebuilt.</returns>
    public static bool Draw(HubThemeConfigService config)
    {
        var rebuild = false;

        var useHubTheme = config.Current.Enabled;
        // The checkbox works on a local copy. The config is only updated and saved when ImGui
        // reports a click.
        if (ImGui.Checkbox("Use the ElveTec theme", ref useHubTheme))
        {
            config.Current.Enabled = useHubTheme;
            config.Save();
            rebuild = true;
        }
        Help("Off leaves every window in your own Dalamud style.\n"
           + "The setting is shared, so it applies to every ElveTec plugin at once.");

        // With the theme off the sections are not drawn, but rebuild is still returned so that
        // switching off triggers a rebuild.
        if (!useHubTheme) return rebuild;

        ImGui.Spacing();

        // The text after "###" is the widget id, so the header keeps its open state while the
        // count in its label changes.
        if (ImGui.CollapsingHeader($"Colours ({HubStyle.Colors.Count})###hubthemecolors"))
            rebuild |= DrawColors(config);

        // The label counts both lists, so five floats and three vectors show as "Geometry (8)".
        if (ImGui.CollapsingHeader($"Geometry ({HubStyle.Floats.Count + HubStyle.Vectors.Count})###hubthemegeom"))
            rebuild |= DrawGeometry(config);

        ImGui.Spacing();
        ImGui.Separator();
        ImGui.Spacing();

        if (ImGui.Button("Reset all"))
        {
            config.ClearAll();
            rebuild = true;
        }

        ImGui.SameLine();
        // Palette entries and style overrides are added together, so two of each shows "4
        // override(s)".
        var count = config.Current.StyleOverrides.Count + config.Current.Palette.Count;
        ImGui.TextColored(HubStyle.Faint, $"{count} override(s) · {config.FilePath}");

        return rebuild;
    }

    private static bool DrawColors(HubThemeConfigService config)
    {
        var changed = false;

        using (new Indent())
        {
            foreach (var option in HubStyle.Colors)
            {
                var colour = HubStyle.Resolve(option);

                // The key is the widget id, so renaming a label never resets
                // anyone's colours.
                if (ImGui.ColorEdit4(
                    $"{option.Label}###{option.Key}",
                    ref colour,
                    ImGuiColorEditFlags.NoInputs | ImGuiColorEditFlags.AlphaBar | ImGuiColorEditFlags.AlphaPreviewHalf))
                {
                    config.SetColor(option.Key, colour);
                    changed = true;
                }

                // The reset button appears only for keys that already have an override, since
                // clearing a default would do nothing.
                if (config.Current.StyleOverrides.ContainsKey(option.Key))
                {
                    ImGui.SameLine();
                    if (ImGui.SmallButton($"Reset###reset{option.Key}"))
                    {
                        config.Clear(option.Key);
                        changed = true;
                    }
                }

                ImGui.SameLine();
                ImGui.TextColored(HubStyle.Faint, option.ColorName);
                if (!string.IsNullOrEmpty(option.Description))
                    Help(option.Description);
            }
        }

        return changed;
    }

    private static bool DrawGeometry(HubThemeConfigService config)
    {
        var changed = false;

        using (new Indent())
        {
            foreach (var option in HubStyle.Vectors)
            {
                var value = HubStyle.Resolve(option);
                // Dragging moves 0.25 per pixel, is held between 0 and 40 and shows whole numbers
                // only.
                if (ImGui.DragFloat2($"{option.Label}###{option.Key}", ref value, 0.25f, 0f, 40f, "%.0f"))
                {
                    config.SetVector2(option.Key, value);
                    changed = true;
                }
                changed |= ResetButton(config, option.Key);
                if (!string.IsNullOrEmpty(option.Description)) Help(option.Description);
            }

            foreach (var option in HubStyle.Floats)
            {
                var value = HubStyle.Resolve(option);
                // Each float uses its own Min and Max, unlike the shared 0–40 range the vectors
                // use.
                if (ImGui.DragFloat($"{option.Label}###{option.Key}", ref value,
                    0.1f, option.Min, option.Max, "%.1f"))
                {
                    config.SetFloat(option.Key, value);
                    changed = true;
                }
                changed |= ResetButton(config, option.Key);
                if (!string.IsNullOrEmpty(option.Description)) Help(option.Description);
            }
        }

        return changed;
    }

    /// <summary>
    /// Returns true only when an existing override is cleared by a click, matching the inline reset
    /// in DrawColors.
    /// </summary>
    private static bool ResetButton(HubThemeConfigService config, string key)
    {
        if (!config.Current.StyleOverrides.ContainsKey(key)) return false;
        ImGui.SameLine();
        if (!ImGui.SmallButton($"Reset###reset{key}")) return false;
        config.Clear(key);
        return true;
    }

    /// <summary>
    /// The tooltip belongs to the "(?)" text drawn just before IsItemHovered, not to the widget it
    /// follows.
    /// </summary>
    private static void Help(string text)
    {
        ImGui.SameLine();
        ImGui.TextColored(HubStyle.Faint, "(?)");
        if (ImGui.IsItemHovered())
            ImGui.SetTooltip(text);
    }

    /// <summary>
    /// Ties Indent to Unindent through using, so every indented block is closed again even if
    /// drawing inside it throws.
    /// </summary>
    private readonly struct Indent : IDisposable
    {
        public Indent() => ImGui.Indent();
        public void Dispose() => ImGui.Unindent();
    }
}
