using Lumina.Excel;
using Lumina.Excel.Sheets;

namespace BelnoNex.Inventory;

/// <summary>
/// Item lookups by id on the game's Item sheet, shared by the hub plugins. The plugin hands the sheet in at
/// start; an unknown id (or no sheet yet) gives null, "" and 0.
/// </summary>
public static class ItemSheet
{
    private static ExcelSheet<Item>? sheet;

    /// <summary>Called by the plugin at start with the game's Item sheet.</summary>
    public static void Initialize(ExcelSheet<Item>? itemSheet) => sheet = itemSheet;

    public static Item? ById(uint itemId) => sheet?.GetRowOrDefault(itemId);

    public static string Name(uint itemId) => ById(itemId)?.Name.ToString() ?? string.Empty;

    /// <summary>The item level: the item's LevelItem row.</summary>
    public static ushort Ilvl(uint itemId) => (ushort)(ById(itemId)?.LevelItem.RowId ?? 0);

    public static byte EquipSlotCategory(uint itemId) => (byte)(ById(itemId)?.EquipSlotCategory.RowId ?? 0);

    public static byte Rarity(uint itemId) => ById(itemId)?.Rarity ?? 0;
}
