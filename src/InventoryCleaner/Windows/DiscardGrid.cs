/*
 * Draws a wrapping grid of square item cells inside a bordered child region, and adds or removes
 * an item's key in a caller-owned selection set when its cell is clicked. Draw sizes cells from
 * the text line height, works out how many fit in a row, and calls DrawCell for each item in list
 * order. DrawCell paints a background, a rarity tint, the icon, the HQ mark, the item-level badge
 * and the seal and spiritbond markers. It then draws one border chosen by selection or hover
 * state, and shows DrawTooltip while the cell is hovered. The selection set is changed in place,
 * so the caller's set holds the result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;
using Dalamud.Bindings.ImGui;
using Dalamud.Game.Text;
using Dalamud.Interface.Textures;
using Dalamud.Interface.Textures.TextureWraps;
using Dalamud.Interface.Utility.Raii;
using FFXIVClientStructs.FFXIV.Client.Game;
using InventoryCleaner.Game;
using InventoryCleaner.Models;
using BelnoNex.UI;
using InventoryItem = InventoryCleaner.Models.InventoryItem;

namespace InventoryCleaner.Windows;

/// <summary>
/// The bag view's heart: the items you own, laid out as XIV item slots with their
/// heft overlaid — rarity border, icon, level badge, HQ mark, and the two things
/// that should stop you from discarding something: materia waiting on the
/// extraction line, and seals waiting at the Grand Company.
/// </summary>
internal static class DiscardGrid
{
    private const float SlotRounding = 3f;
    private const float Gap = 4f;

    internal static void Draw(
        IReadOnlyList<InventoryItem> items, HashSet<(InventoryType Container, int Slot)> selection, float cellScale, Vector2 size)
    {
        using var child = ImRaii.Child("###InventoryCleanerDiscardGrid", size, border: true);
        if (!child)
            return;

        if (items.Count == 0)
        {
            ImGui.TextDisabled("Nothing discardable: every gear item in your bags is equipped, in a gearset, or allowlisted.");
            return;
        }

        // cellScale is clamped to 2–8 line heights; with a 16px line and a scale of 3, cells are
        // 48px.
        var cell = ImGui.GetTextLineHeight() * Math.Clamp(cellScale, 2f, 8f);
        // Adding one Gap to the available width allows for the last cell having no trailing gap.
        // With 300px available, 48px cells and 4px gaps, 304 / 52 = 5.8, giving 5 columns. Max
        // keeps at least one column when the region is narrower than a cell.
        var columns = Math.Max(1, (int)((ImGui.GetContentRegionAvail().X + Gap) / (cell + Gap)));

        for (var i = 0; i < items.Count; i++)
        {
            // Each item whose index is not a multiple of columns stays on the current line, so
            // every multiple starts a new row.
            if (i % columns != 0)
                ImGui.SameLine(0f, Gap);
            DrawCell(items[i], selection, cell);
        }
    }

    private static void DrawCell(InventoryItem item, HashSet<(InventoryType Container, int Slot)> selection, float cell)
    {
        // Selection is keyed by container and slot, not item id, so identical items in different
        // slots are selected independently.
        var key = (item.Container, item.SlotIndex);
        var isSelected = selection.Contains(key);

        // The pushed ID combines container and slot so each invisible button gets its own ImGui
        // ID; container 2, slot 15 gives 2015.
        using var id = ImRaii.PushId((int)item.Container * 1000 + item.SlotIndex);
        ImGui.InvisibleButton("##cell", new Vector2(cell, cell));
        var min = ImGui.GetItemRectMin();
        var max = ImGui.GetItemRectMax();
        var hovered = ImGui.IsItemHovered();

        if (ImGui.IsItemClicked())
        {
            if (isSelected)
                selection.Remove(key);
            else
                selection.Add(key);
            // Flipping the local flag lets this frame's fill, border and tooltip already show the
            // click.
            isSelected = !isSelected;
        }

        var dl = ImGui.GetWindowDrawList();
        var rarity = Sheets.RarityColorU32(item.ItemId);

        dl.AddRectFilled(min, max, ImGui.GetColorU32(HubColors.Get("HubWindowBg")), SlotRounding);
        // A 7% rarity tint over the window background; WithAlpha keeps the rarity colour and
        // replaces only its alpha.
        dl.AddRectFilled(min, max, WithAlpha(rarity, 0.07f), SlotRounding);

        // Icon.
        var iconId = Sheets.IconId(item.ItemId);
        if (iconId != 0)
        {
            var icon = Plugin.Texture.GetFromGameIcon(new GameIconLookup(iconId, item.IsHq)).GetWrapOrEmpty();
            // The image is drawn only when the wrap has a non-null handle.
            if (!icon.Handle.IsNull)
                dl.AddImage(icon.Handle, min + new Vector2(1f), max - new Vector2(1f));
        }

        if (item.IsHq)
            CellText(dl, min + new Vector2(2f, 1f), SeIconChar.HighQuality.ToIconString());

        // The level badge (bottom-right) and the material marks (bottom-left).
        var badge = item.Ilvl.ToString();
        var badgeSize = ImGui.CalcTextSize(badge);
        // The badge is right-aligned 3px from the cell edge, and MathF.Max keeps its left edge at
        // least 2px inside the cell when the text is wider than the cell.
        var badgeEnd = new Vector2(MathF.Max(min.X + 2f, max.X - badgeSize.X - 3f), max.Y - badgeSize.Y - 2f);
        dl.AddRectFilled(
            badgeEnd - new Vector2(2f, 1f), badgeEnd + badgeSize + new Vector2(2f, 1f), ImGui.GetColorU32(new Vector4(0f, 0f, 0f, 0.55f)), 2f);
        CellText(dl, badgeEnd, badge);

        if (item.CanTradeForSeals)
        {
            var pip = new Vector2(min.X + 2f, max.Y - 3f);
            // The seal pip is a thin bar along the bottom-left edge, about a third of the cell
            // wide.
            dl.AddRectFilled(pip, new Vector2(min.X + cell * 0.34f, max.Y - 1f), ImGui.GetColorU32(Theme.Seals), 1f);
        }

        // Spiritbond of 100 or more is marked by a dot in the top-right corner.
        if (item.Spiritbond >= 100)
        {
            var dot = new Vector2(max.X - 6f, min.Y + 6f);
            dl.AddCircleFilled(dot, 3.5f, ImGui.GetColorU32(Theme.Materia));
            dl.AddCircle(dot, 3.5f, ImGui.GetColorU32(new Vector4(0f, 0f, 0f, 0.8f)), thickness: 1f);
        }

        // Selection wash + border, hover accent, rarity border otherwise.
        if (isSelected)
        {
            // Selection takes precedence over hover, and hover over rarity, so each cell gets
            // exactly one border.
            dl.AddRectFilled(min, max, ImGui.GetColorU32(Theme.Danger with { W = 0.35f }), SlotRounding);
            dl.AddRect(min, max, ImGui.GetColorU32(Theme.Danger), SlotRounding, thickness: 2.5f);
        }
        else if (hovered)
            dl.AddRect(min, max, ImGui.GetColorU32(HubStyle.Accent with { W = 0.65f }), SlotRounding, thickness: 1.5f);
        else
            dl.AddRect(min, max, rarity, SlotRounding, thickness: 2f);

        if (hovered)
            DrawTooltip(item, isSelected);
    }

    private static void DrawTooltip(InventoryItem item, bool isSelected)
    {
        using var tooltip = ImRaii.Tooltip();

        var rarity = Sheets.RarityColorU32(item.ItemId);
        using (ImRaii.PushColor(ImGuiCol.Text, rarity))
            ImGui.TextUnformatted($"{item.Name}{(item.IsHq ? " " + SeIconChar.HighQuality.ToIconString() : string.Empty)}");
        ImGui.TextDisabled($"{RarityName(item.Rarity)} · ilvl {item.Ilvl} · {item.Slot}");
        ImGui.TextDisabled($"{item.Container}:{item.SlotIndex}");

        if (item.CanTradeForSeals)
            ImGui.TextColored(Theme.Seals, "Worth Grand Company seals — Expert Delivery beats the bin");
        if (item.Spiritbond >= 100)
            ImGui.TextColored(Theme.Materia, "Spiritbond 100% — extract materia first");

        ImGui.Separator();
        ImGui.TextDisabled(isSelected ? "Click to unselect" : "Click to mark for discard");
    }

    private static void CellText(ImDrawListPtr dl, Vector2 pos, string text)
    {
        // The text is drawn first in near-black, offset by one pixel, then in white, giving a drop
        // shadow that reads over any icon.
        dl.AddText(pos + new Vector2(1f, 1f), ImGui.GetColorU32(new Vector4(0f, 0f, 0f, 0.9f)), text);
        dl.AddText(pos, ImGui.GetColorU32(new Vector4(1f, 1f, 1f, 1f)), text);
    }

    /// <summary>
    /// Rarity values without a name here, such as 5 or 6, fall back to their number.
    /// </summary>
    private static string RarityName(byte rarity) => rarity switch
    {
        1 => "Common",
        2 => "Uncommon",
        3 => "Rare",
        4 => "Relic",
        7 => "Aetherial",
        _ => $"Rarity {rarity}",
    };

    /// <summary>
    /// The alpha sits in the top byte. The mask keeps the low 24 colour bits, and the clamped alpha
    /// is scaled and truncated: 0.07 × 255 = 17.85 becomes 17.
    /// </summary>
    private static uint WithAlpha(uint abgr, float alpha) =>
        (abgr & 0x00FFFFFF) | ((uint)(Math.Clamp(alpha, 0f, 1f) * 255f) << 24);
}
