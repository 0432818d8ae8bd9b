/*
 * Provides the shared drawing helpers for the window and tray, all sized from Unit so layouts
 * scale with the user's text size. Most widgets reserve space with a Dummy or Button first, then
 * paint onto the window draw list using that item's rectangle. Colour and font pushes are held in
 * using scopes, so each helper restores ImGui state before returning.
 */
using System;
using System.Numerics;
using Dalamud.Bindings.ImGui;
using Dalamud.Interface;
using Dalamud.Interface.Utility.Raii;
using BelnoNex.UI;

namespace InventoryCleaner.Windows;

// Small, consistent visual building blocks for the window + tray.
internal static class Theme
{
    internal static readonly Vector4 Keep   = new(0.435f, 0.749f, 0.451f, 1f); // dust green
    internal static readonly Vector4 Move   = new(0.898f, 0.749f, 0.302f, 1f); // dust honey
    internal static readonly Vector4 Danger = new(0.902f, 0.278f, 0.278f, 1f);
    internal static readonly Vector4 Seals  = new(0.310f, 0.765f, 0.780f, 1f);
    internal static readonly Vector4 Materia = new(0.722f, 0.537f, 0.910f, 1f);

    // Global scale unit – everything is laid out so it follows the user's
    // text size.
    internal static float Unit => ImGui.GetTextLineHeight() * 0.5f;

    /// <summary>
    /// Inserts vertical space only; with a 16 px text line, Unit is 8, so Gap(2) adds 16 px.
    /// </summary>
    internal static void Gap(float units = 1f) => ImGui.Dummy(new Vector2(0f, Unit * units));

    // Draws a Font Awesome glyph inline (no button frame).
    internal static void Icon(FontAwesomeIcon icon, Vector4? color = null)
    {
        // The colour falls back to HubStyle.Accent, and both pushes are popped when the method
        // returns.
        using var _ = ImRaii.PushColor(ImGuiCol.Text, color ?? HubStyle.Accent);
        using var __ = Plugin.PluginInterface.UiBuilder.IconFontHandle.Push();
        ImGui.TextUnformatted(icon.ToIconString());
    }

    // A small rounded colour chip (used for rarity names).
    internal static void Chip(string text, Vector4 color)
    {
        var pad = new Vector2(Unit * 1f, Unit * 0.4f);
        // Reserves the text size plus padding on both sides; with 40x16 text and Unit 8, pad is
        // (8, 3.2) and the chip is 56x22.4.
        ImGui.Dummy(ImGui.CalcTextSize(text) + (pad * 2f));
        var dl = ImGui.GetWindowDrawList();
        var min = ImGui.GetItemRectMin();
        var max = ImGui.GetItemRectMax();
        var bg = color;
        // Only the background is made translucent; the text is drawn with the colour at its full
        // alpha.
        bg.W = 0.18f;
        dl.AddRectFilled(min, max, ImGui.GetColorU32(bg), 3f);
        dl.AddText(min + pad, ImGui.GetColorU32(color), text);
    }

    // A thin progress bar painted manually (width-filling, rounded).
    internal static void FillBar(float frac, Vector2 size, Vector4 color)
    {
        ImGui.Dummy(size);
        var dl = ImGui.GetWindowDrawList();
        var min = ImGui.GetItemRectMin();
        var max = ImGui.GetItemRectMax();
        dl.AddRectFilled(min, max, ImGui.GetColorU32(HubColors.Get("HubFrameBg")), 2f);
        // Out-of-range fractions are clamped, so a 200 px bar at 0.25 fills 50 px; the check below
        // skips the fill when frac is 0 or less.
        var fill = (max.X - min.X) * Math.Clamp(frac, 0f, 1f);
        if (fill > 0f) dl.AddRectFilled(min, new Vector2(min.X + fill, max.Y), ImGui.GetColorU32(color), 2f);
    }

    // A real tab button (filled, theme-coloured) for filter-mode switchers and tunings.
    internal static bool Tab(string label, bool active, Vector4 color, float width)
    {
        var activeColor = color with { W = 0.85f };
        // These colours are pushed only when the tab is active; inactive tabs keep the current
        // style's button colours.
        using var _  = ImRaii.PushColor(ImGuiCol.Button, activeColor, active)
                             .Push(ImGuiCol.ButtonHovered, activeColor, active)
                             .Push(ImGuiCol.ButtonActive, activeColor, active)
                             .Push(ImGuiCol.Text, HubColors.Get("HubGround"), active);
        return ImGui.Button(label, new Vector2(width, 0f));
    }

    // A transparent-until-hover icon button (title bar, panel controls).
    internal static bool IconButton(FontAwesomeIcon icon, string tooltip)
    {
        using var _  = ImRaii.PushColor(ImGuiCol.Button, new Vector4(0, 0, 0, 0), active: true);
        using var __ = ImRaii.PushColor(ImGuiCol.ButtonHovered, HubStyle.Accent with { W = 0.25f }, active: true);
        using var ___ = ImRaii.PushColor(ImGuiCol.ButtonActive, HubStyle.Accent with { W = 0.40f }, active: true);
        var size = ImGui.GetFrameHeight();
        // The "##" label shows no text and takes its ID from the tooltip, so the glyph is painted
        // over the button afterwards.
        var clicked = ImGui.Button($"##{tooltip}", new Vector2(size, size));
        if (ImGui.IsItemHovered()) ImGui.SetTooltip(tooltip);
        var min = ImGui.GetItemRectMin();
        // The icon font is pushed before measuring, so CalcTextSize returns the glyph's size in
        // that font and the centring offset matches what is drawn.
        using (Plugin.PluginInterface.UiBuilder.IconFontHandle.Push())
        {
            var glyph = icon.ToIconString();
            var glyphSize = ImGui.CalcTextSize(glyph);
            ImGui.GetWindowDrawList().AddText(
                min + (new Vector2(size, size) - glyphSize) * 0.5f,
                ImGui.GetColorU32(HubStyle.Muted), glyph);
        }
        return clicked;
    }

    // Coloured action button – icon + label, tinted when enabled, faded when not.
    internal static bool ActionButton(FontAwesomeIcon icon, string label, Vector4 color, bool enabled = true)
    {
        // Fixed alphas replace W for the three button backgrounds, so this fade reaches only the
        // text, glyph and label colour; ImRaii.Disabled blocks clicks.
        if (!enabled) color = color with { W = color.W * 0.4f };
        using var dis = ImRaii.Disabled(!enabled);
        using var _ = ImRaii.PushColor(ImGuiCol.Button, color with { W = 0.22f })
                            .Push(ImGuiCol.ButtonHovered, color with { W = 0.38f })
                            .Push(ImGuiCol.ButtonActive, color with { W = 0.55f })
                            .Push(ImGuiCol.Text, color);
        var height = ImGui.GetFrameHeight();
        var textW = ImGui.CalcTextSize(label).X;
        // With Unit 8 and a 60 px label, the width is 100; the glyph starts at 8 px and the label
        // at 25.6 px.
        var width = textW + (Unit * 5f); // icon + slack + padding either side
        var clicked = ImGui.Button($"##{label}", new Vector2(width, height));
        var min = ImGui.GetItemRectMin();
        var dl = ImGui.GetWindowDrawList();
        using (Plugin.PluginInterface.UiBuilder.IconFontHandle.Push())
        {
            var glyph = icon.ToIconString();
            var glyphSize = ImGui.CalcTextSize(glyph);
            dl.AddText(min + new Vector2(Unit, (height - glyphSize.Y) * 0.5f), ImGui.GetColorU32(color), glyph);
        }
        var labelSize = ImGui.GetTextLineHeight();
        dl.AddText(min + new Vector2(Unit * 3.2f, (height - labelSize) * 0.5f), ImGui.GetColorU32(color), label);
        return clicked;
    }

    // Renders the game icon for an item, or an empty square of 'size' if unknown.
    internal static void ItemIcon(uint itemId, bool hq, float size)
    {
        var iconId = Game.Sheets.IconId(itemId);
        // An icon id of 0, or a texture with a null handle, falls through to an empty square of
        // the same size, so rows keep their layout.
        if (iconId != 0)
        {
            var tex = Plugin.Texture.GetFromGameIcon(new Dalamud.Interface.Textures.GameIconLookup(iconId, hq)).GetWrapOrEmpty();
            if (!tex.Handle.IsNull)
            {
                ImGui.Image(tex.Handle, new Vector2(size, size));
                return;
            }
        }
        ImGui.Dummy(new Vector2(size, size));
    }

    // Vertically centres subsequent text against an icon of 'size' height.
    internal static void AlignToIcon(float size)
    {
        var pad = (size - ImGui.GetTextLineHeight()) * 0.5f;
        // Only moves the cursor down when the icon is taller than the text; a 32 px icon with 16
        // px text shifts it by 8 px.
        if (pad > 0f) ImGui.SetCursorPosY(ImGui.GetCursorPosY() + pad);
    }
}
