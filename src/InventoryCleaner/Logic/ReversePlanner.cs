using System.Collections.Generic;
using InventoryCleaner.Game;
using InventoryCleaner.Models;

namespace InventoryCleaner.Logic;

/// <summary>
/// Reverse referencing: for every gearset item sitting in the
/// main inventory, check whether any gearset references that exact item id in the slot
/// that item can occupy. If one does, the item is intentionally kept for a set and should
/// return to Armory. Allowlisted items are never planned.
/// </summary>
internal static class ReversePlanner {
    /// <summary>
    /// Plans a move for each main-inventory equipable that a gearset references in a slot it fits.
    /// Nothing is moved here; an empty list means nothing qualified.
    /// </summary>
    internal static List<MovePlan> Plan(Configuration c) {
        // Slot+id → first gearset that references it.
        var refs = BuildGearsetRefs(GearsetReader.All());
        var allow = c.AllowlistItemIds;
        var plans = new List<MovePlan>();
        foreach (var item in InventoryReader.MainInventoryItems()) {
            // The scanned slot wins; only when it is absent is the slot derived from the item's
            // EquipSlotCategory row.
            var slot = item.Slot ?? ResolveSlot(item.ItemId);
            // Items with no resolvable slot are not equipment and are never planned.
            if (slot is not { } resolved) continue;
            // A null allowlist counts as empty, so nothing is excluded in that case.
            if (allow?.Contains(item.ItemId) == true) continue;
            // A ring can sit on either finger: accept a reference in either one.
            string? gearsetName = null;
            foreach (var s in SlotsForCategory(resolved)) {
                // The first matching slot wins, so a ring referenced on both fingers reports the
                // Ring1 gearset name.
                if (refs.TryGetValue((s, item.ItemId), out var name)) { gearsetName = name; break; }
            }
            if (gearsetName is null) continue;
            plans.Add(new MovePlan(item, resolved, DecisionReason.Moved_ReverseGearsetRef,
                $"reverse: in gearset '{gearsetName}'"));
        }
        return plans;
    }

    /// <summary>
    /// The gearset slots an item of the given slot may be referenced in: a ring matches
    /// either finger slot, every other item only its own slot.
    /// </summary>
    private static IReadOnlyList<EquipSlot> SlotsForCategory(EquipSlot slot) =>
        slot == EquipSlot.Ring1 ? [EquipSlot.Ring1, EquipSlot.Ring2] : [slot];

    /// <summary>
    /// Returns null when the category maps to no EquipSlot, which makes the caller skip the item.
    /// </summary>
    private static EquipSlot? ResolveSlot(uint itemId) =>
        EquipSlotExtensions.FromEquipSlotCategory(Sheets.EquipSlotCategory(itemId));

    /// <summary>
    /// Keyed by slot and item id together, so the same id in two different slots gives two entries.
    /// </summary>
    private static Dictionary<(EquipSlot, uint), string> BuildGearsetRefs(IEnumerable<GearsetEntry> gearsets) {
        var refs = new Dictionary<(EquipSlot, uint), string>();
        foreach (var g in gearsets) {
            foreach (var (slot, itemId) in g.Items) {
                // The first gearset in scan order keeps the entry; later sets using the same item
                // in that slot don't overwrite it. That name is only used in the plan text.
                if (!refs.ContainsKey((slot, itemId))) refs[(slot, itemId)] = g.Name;
            }
        }
        return refs;
    }
}
