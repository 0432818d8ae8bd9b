using System;
using System.Collections.Generic;
using System.Linq;
using Dalamud.Utility;
using Lumina.Excel;
using Lumina.Excel.Sheets;
using BelnoNex.Inventory;

namespace InventoryCleaner.Game;

/// <summary>
/// Reference-data lookups backed by Lumina. Item lookups delegate to the shared
/// BelnoNex.Inventory item sheet; job lookups read the game sheets here.
/// </summary>
internal static class Sheets {
    // The raw item sheet, for callers that need it directly.
    internal static ExcelSheet<Item>? ItemSheetOrNull => ItemSheet;

    internal static Item? ById(uint itemId) => BelnoNex.Inventory.ItemSheet.ById(itemId);
    internal static string Name(uint itemId) => BelnoNex.Inventory.ItemSheet.Name(itemId);
    internal static ushort Ilvl(uint itemId) => BelnoNex.Inventory.ItemSheet.Ilvl(itemId);
    internal static byte EquipSlotCategory(uint itemId) => BelnoNex.Inventory.ItemSheet.EquipSlotCategory(itemId);
    internal static byte Rarity(uint itemId) => BelnoNex.Inventory.ItemSheet.Rarity(itemId);

    /// <summary>The item's icon id; 0 if the sheet can't resolve it.</summary>
    internal static ushort IconId(uint itemId) => ById(itemId)?.Icon ?? 0;

    /// <summary>
    /// Rarity color as the packed 0xAABBGGRR uint ImGui's PushStyleColor wants, taken from
    /// the UIColor row's dark-theme channel. UIColor rows store 0xRRGGBBAA, hence the byte
    /// swap. Returns uint.MaxValue if the color row is missing.
    /// </summary>
    internal static uint RarityColorU32(uint itemId, bool edge = false) {
        // edge selects the rarity's edge colour type instead of the fill colour.
        var color = UIColorSheet?.GetRowOrDefault(ItemUtil.GetItemRarityColorType(itemId, edge));
        if (color is null) return uint.MaxValue;
        // For example, 0xRRGGBBAA reversed gives 0xAABBGGRR. The OR forces the alpha to full,
        // whatever the sheet says.
        return System.Buffers.Binary.BinaryPrimitives.ReverseEndianness(color.Value.Dark) | 0xFF000000;
    }

    /// <summary>Whether an item's ClassJobCategory lets the given job wear it (1=GLA..42=PCT). A null set means no restriction.</summary>
    internal static bool CanJobEquip(uint itemId, uint classJobId) {
        var set = EquipJobs(itemId);
        // A null set means unrestricted, so every job passes. An unknown item returns the empty
        // NoJobs set, so no job passes.
        return set is null || set.Contains(classJobId);
    }

    /// <summary>
    /// The combat jobs: GLA..THM (1-7) and PLD..PCT (19-42), without Blue Mage (36).
    /// </summary>
    private static readonly uint[] CombatJobs = Enumerable.Range(1, 7).Concat(Enumerable.Range(19, 24))
        .Select(i => (uint)i).Where(i => i != BlueMage).ToArray();

    private const uint BlueMage = 36;

    /// <summary>True when the item's job restriction allows every combat job.</summary>
    internal static bool AllCombatJobsCanEquip(uint itemId) {
        var set = EquipJobs(itemId);
        // With the empty NoJobs set, All fails whenever CombatJobs has entries, so unknown items
        // never qualify.
        return set is null || CombatJobs.All(set.Contains);
    }

    // A whole inventory's lookups hit a handful of distinct ClassJobCategory rows,
    // so the job set is memoized per row.
    private static readonly Dictionary<uint, HashSet<uint>> JobsByCategory = [];
    /// <summary>
    /// This shared instance must never be changed, or every unknown item would gain those jobs.
    /// </summary>
    private static readonly HashSet<uint> NoJobs = [];  // unknown item: no job counts as allowed

    private static HashSet<uint>? EquipJobs(uint itemId) {
        var item = ById(itemId);
        if (item is null) return NoJobs;  // unknown item
        var category = item.Value.ClassJobCategory;
        // Row 0 means no restriction; it is kept distinct from an unknown item.
        if (category.RowId == 0) return null;  // no class restriction
        if (!JobsByCategory.TryGetValue(category.RowId, out var set)) {
            // If the row can't be read, the empty set is cached under that row id too.
            set = BuildJobSet(category.ValueNullable);
            JobsByCategory[category.RowId] = set;
        }
        return set;
    }

    /// <summary>
    /// Returns an empty string for an unknown job or a missing sheet.
    /// </summary>
    internal static string JobAbbrev(uint classJobId) => ClassJobSheet?.GetRowOrDefault(classJobId)?.Abbreviation.ToString() ?? string.Empty;
    internal static string JobName(uint classJobId) => ClassJobSheet?.GetRowOrDefault(classJobId)?.Name.ToString() ?? string.Empty;
    /// <summary>
    /// The job's icon id. Job icons are sequential by class job id (62100 + id).
    /// </summary>
    internal static uint JobIconId(uint classJobId) => 62100u + classJobId;

    // Expands a ClassJobCategory row into the set of class job ids it allows.
    private static HashSet<uint> BuildJobSet(ClassJobCategory? category) {
        var set = new HashSet<uint>();
        if (category is not { } c) return set;  // missing row: empty set, no job allowed
        // Adds jobId only when that job's column is set on the row.
        static void AddIf(uint jobId, ref HashSet<uint> set, bool allowed) { if (allowed) set.Add(jobId); }
        AddIf(1, ref set, c.GLA); AddIf(2, ref set, c.PGL); AddIf(3, ref set, c.MRD); AddIf(4, ref set, c.LNC);
        AddIf(5, ref set, c.ARC); AddIf(6, ref set, c.CNJ); AddIf(7, ref set, c.THM); AddIf(8, ref set, c.CRP);
        AddIf(9, ref set, c.BSM); AddIf(10, ref set, c.ARM); AddIf(11, ref set, c.GSM); AddIf(12, ref set, c.LTW);
        AddIf(13, ref set, c.WVR); AddIf(14, ref set, c.ALC); AddIf(15, ref set, c.CUL); AddIf(16, ref set, c.MIN);
        AddIf(17, ref set, c.BTN); AddIf(18, ref set, c.FSH); AddIf(19, ref set, c.PLD); AddIf(20, ref set, c.MNK);
        AddIf(21, ref set, c.WAR); AddIf(22, ref set, c.DRG); AddIf(23, ref set, c.BRD); AddIf(24, ref set, c.WHM);
        AddIf(25, ref set, c.BLM); AddIf(26, ref set, c.ACN); AddIf(27, ref set, c.SMN); AddIf(28, ref set, c.SCH);
        AddIf(29, ref set, c.ROG); AddIf(30, ref set, c.NIN); AddIf(31, ref set, c.MCH); AddIf(32, ref set, c.DRK);
        AddIf(33, ref set, c.AST); AddIf(34, ref set, c.SAM); AddIf(35, ref set, c.RDM); AddIf(BlueMage, ref set, c.BLU);
        AddIf(37, ref set, c.GNB); AddIf(38, ref set, c.DNC); AddIf(39, ref set, c.RPR); AddIf(40, ref set, c.SGE);
        AddIf(41, ref set, c.VPR); AddIf(42, ref set, c.PCT);
        return set;
    }

    /// <summary>
    /// These are initialized when the class first loads, so Plugin.DataManager must be ready before
    /// any Sheets member is used.
    /// </summary>
    private static readonly Lumina.Excel.ExcelSheet<Lumina.Excel.Sheets.Item> ItemSheet =
        Plugin.DataManager.GetExcelSheet<Lumina.Excel.Sheets.Item>()!;
    private static readonly Lumina.Excel.ExcelSheet<Lumina.Excel.Sheets.UIColor> UIColorSheet =
        Plugin.DataManager.GetExcelSheet<Lumina.Excel.Sheets.UIColor>()!;
    private static readonly Lumina.Excel.ExcelSheet<Lumina.Excel.Sheets.ClassJob> ClassJobSheet =
        Plugin.DataManager.GetExcelSheet<Lumina.Excel.Sheets.ClassJob>()!;
}
