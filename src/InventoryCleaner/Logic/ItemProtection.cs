using InventoryCleaner.Game;
using InventoryCleaner.Models;

namespace InventoryCleaner.Logic;

/// <summary>
/// Why an item may never be discarded — kept so the discard command can say what it withheld:
/// Ultimate weapons (by name prefix), unique untradable weapons of high rarity, items missing
/// from the item sheet, and anything the game already refuses to discard.
/// </summary>
internal static class ItemProtection
{
    private const string UltimatePrefix = "Ultimate";

    internal static bool IsProtected(InventoryItem item, out string reason)
    {
        // A case-insensitive name prefix is checked first, before any sheet lookup.
        if (item.Name.StartsWith(UltimatePrefix, StringComparison.OrdinalIgnoreCase))
        {
            reason = "Ultimate raid weapon";
            return true;
        }

        var sheet = Sheets.ById(item.ItemId);
        // An item with no sheet row is protected, because the remaining rules cannot be checked
        // without one.
        if (sheet is not { } s)
        {
            reason = "unknown item";
            return true;
        }

        if (s.IsIndisposable)
        {
            reason = "the game does not allow discarding this";
            return true;
        }

        // All four conditions must hold, and the rarity test is inclusive at 3; the weapon test
        // uses only the tagged slot, so an untagged item never counts as a weapon here.
        if (IsWeapon(item.Slot) && item.Rarity >= 3 && s.IsUnique && s.IsUntradable)
        {
            reason = "unique untradable weapon";
            return true;
        }

        // An unprotected item gets an empty reason so the out parameter is always assigned.
        reason = string.Empty;
        return false;
    }

    private static bool IsWeapon(EquipSlot? slot) => slot is EquipSlot.MainHand or EquipSlot.OffHand;
}
