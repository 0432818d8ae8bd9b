using InventoryCleaner.Game;
using InventoryCleaner.Models;

namespace InventoryCleaner.Logic;

/// <summary>A main-inventory item withheld from the discard batch, with the protection rule that
/// caught it — surfaced in the log so the user can see what was deliberately spared.</summary>
internal sealed record ProtectedItem(InventoryItem Item, string Reason);

/// <summary>What the discard batch would consider: the discardable items (worst first) and
/// what the protection rule withheld, each with its reason.</summary>
internal sealed record DiscardCandidates(List<InventoryItem> Discardable, List<ProtectedItem> Withheld);

/// <summary>
/// Picks main-inventory gear to discard: gear that nothing references, unless protected.
/// Worst-first so an inventory that needs room gets the cheapest casualties first.
/// </summary>
internal static class DiscardPlanner
{
    /// <summary>Everything referenced — the allowlist plus every equipped and gearset item —
    /// is exempt: discarding exists to remove gear nobody uses, not what anyone chose to keep.</summary>
    internal static DiscardCandidates Build(Configuration c)
    {
        // A null allowlist counts as empty; references are by item id only, so any copy of a
        // referenced item is spared regardless of slot.
        var referenced = new HashSet<uint>(c.AllowlistItemIds ?? []);
        foreach (var e in InventoryReader.EquippedItems()) referenced.Add(e.ItemId);
        foreach (var gs in GearsetReader.All())
            foreach (var (_, id) in gs.Items) referenced.Add(id);

        var discardable = new List<InventoryItem>();
        var withheld = new List<ProtectedItem>();
        foreach (var it in InventoryReader.MainInventoryItems())
        {
            if (referenced.Contains(it.ItemId)) continue;
            // The same slot fallback as move planning; an item without any slot is not treated as
            // gear and is neither discarded nor reported as withheld.
            var slot = it.Slot ?? EquipSlotExtensions.FromEquipSlotCategory(Sheets.EquipSlotCategory(it.ItemId));
            if (slot is null) continue; // not gear
            // Protected items are listed with their rule so the log shows what was deliberately
            // spared.
            if (ItemProtection.IsProtected(it, out var reason)) withheld.Add(new ProtectedItem(it, reason));
            else discardable.Add(it);
        }

        // Ascending item level puts the worst first; equal levels sort by ordinal name so the
        // order is stable from run to run.
        discardable.Sort((a, b) =>
        {
            var byIlvl = a.Ilvl.CompareTo(b.Ilvl);
            return byIlvl != 0 ? byIlvl : string.CompareOrdinal(a.Name, b.Name);
        });
        return new DiscardCandidates(discardable, withheld);
    }
}
