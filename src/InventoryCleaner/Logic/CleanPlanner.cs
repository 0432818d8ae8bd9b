using InventoryCleaner.Game;
using InventoryCleaner.Models;

namespace InventoryCleaner.Logic;

/// <summary>Gearset slots and item levels for one gearset, plus that gearset's job, for
/// job-matched upgrade checks.</summary>
internal sealed record GearsetSlotIlvls(string Name, uint ClassJob, Dictionary<EquipSlot, ushort> SlotIlvls);

/// <summary>
/// Decides what to move to the one destination container:
/// per equipment slot (both rings for a ring), in priority order: the allowlist, currently equipped,
/// referenced by a gearset, a genuine upgrade for that slot, then — for slots where no gearset is
/// configured at all only — the no-gearset-ref safety net.
/// </summary>
internal static class CleanPlanner
{
    /// <summary>Plans every item to move using the live plugin configuration.</summary>
    internal static List<MovePlan> Plan()
        => Plan(Plugin.C);

    /// <summary>Plans every armoury item to move — read-only, no game mutation besides the reads.
    /// Reads the equipped items, all gearsets and the armoury items, then runs the same
    /// single-destination decision for each armoury item, collecting the results into one flat
    /// MovePlan list.</summary>
    internal static List<MovePlan> Plan(Configuration c)
    {
        var equipped = InventoryReader.EquippedItems();
        var gearsets = GearsetReader.All();

        // The armoury items are the source items to classify.
        var allItems = InventoryReader.ArmouryItems();

        // Equipped map and gearset refs are built once from everything — they're about gear state,
        // not about any particular item, so they stay constant across the whole pass.
        var equippedBySlot = BuildEquippedBySlot(equipped);
        var gearsetRefs = BuildGearsetRefs(gearsets);
        var referencedSlots = BuildReferencedSlots(gearsets);
        // Filtered once per plan: gearsets whose job is in the disabled list are dropped from the
        // upgrade comparison, so they cannot make an item count as an upgrade.
        var disabledJobs = c.DisabledUpgradeJobs;
        // A null list disables none, so every gearset takes part in the upgrade check.
        var disabledJobSet = new HashSet<uint>(disabledJobs ?? Enumerable.Empty<uint>());
        // Each gearset is kept or dropped whole by its job, so a disabled job's gearset still
        // counts for equipped, gearset-ref and slot-reference checks above.
        var gearsetSlots = BuildGearsetSlots(gearsets).Where(g => !disabledJobSet.Contains(g.ClassJob)).ToList();

        var plans = new List<MovePlan>();

        // Run the same single-destination decision for every item.
        foreach (var item in allItems)
        {
            // Prefer the slot the game tags on the item; fall back to the equip-slot category for
            // untagged gear.
            var slot = item.Slot ?? ResolveSlot(item.ItemId);
            // Items with neither a tagged slot nor a resolvable category are not gear and get no
            // plan at all.
            if (!slot.HasValue) continue;
            var slotsToCheck = SlotsForCategory(slot.Value);
            var plan = Decide(item, slot.Value, slotsToCheck, equippedBySlot, gearsetRefs, gearsetSlots, referencedSlots, c);
            if (plan is not null) plans.Add(plan);
        }

        // Sorting happens after every decision so the order never affects which rule wins.
        return OrderByContainerFullness(plans);
    }

    /// <summary>Orders the combined plans fuller source containers first, keyed by source
    /// <see cref="InventoryType" />; containers without an occupancy entry count as empty and sort
    /// last. Ties go by container, then item level, then name.</summary>
    private static List<MovePlan> OrderByContainerFullness(List<MovePlan> plans)
    {
        // Occupancy is read at sort time; a container missing from the map ranks as 0, e.g. a 0.9
        // container sorts before a 0.5 one, which sorts before an unlisted one.
        var occupancy = InventoryReader.ArmouryOccupancy();
        return plans
            .OrderByDescending(p => occupancy.TryGetValue(p.Item.Container, out var o) ? o : 0f)
            .ThenBy(p => p.Item.Container) // tie-break by container for complete, deterministic ordering
            .ThenBy(p => p.Item.Ilvl).ThenBy(p => p.Item.Name, StringComparer.Ordinal)
            .ToList();
    }

    /// <summary>Resolves an item's primary slot from its equip-slot category — the fallback for
    /// items the game does not tag with a slot.</summary>
    private static EquipSlot? ResolveSlot(uint itemId) => EquipSlotExtensions.FromEquipSlotCategory(Sheets.EquipSlotCategory(itemId));

    /// <summary>Which slots a move checks. The common case is the item's own single slot; a ring
    /// can be worn in either ring slot, so a Ring1 item is checked against both Ring1 and Ring2.</summary>
    private static IReadOnlyList<EquipSlot> SlotsForCategory(EquipSlot slot)
        => slot == EquipSlot.Ring1 ? [EquipSlot.Ring1, EquipSlot.Ring2] : [slot];

    /// <summary>The per-item decision for the single destination container: allowlist, equipped,
    /// gearset ref, upgrade, else the opt-in no-ref safety net.</summary>
    private static MovePlan? Decide(InventoryItem item, EquipSlot primarySlot, IReadOnlyList<EquipSlot> slotsToCheck,
        Dictionary<EquipSlot, uint> equippedBySlot, Dictionary<(EquipSlot, uint), string> gearsetRefs,
        IReadOnlyList<GearsetSlotIlvls> gearsetSlots, HashSet<EquipSlot> referencedSlots, Configuration c)
    {
        // First match wins, so the allowlist beats every later rule, including the all-classes
        // move.
        if (c.AllowlistItemIds is { } allow && allow.Contains(item.ItemId))
            return new MovePlan(item, primarySlot, DecisionReason.Kept_Allowlist, "allowlist");

        if (c.KeepEquipped)
            foreach (var slot in slotsToCheck)
                if (equippedBySlot.TryGetValue(slot, out var eq) && eq == item.ItemId)
                    return new MovePlan(item, primarySlot, DecisionReason.Kept_Equipped, "equipped");

        // Matching is on the exact (slot, item) pair, so a ring referenced in Ring2 still counts
        // because a Ring1 item also checks Ring2.
        if (c.KeepGearsetRef)
            foreach (var slot in slotsToCheck)
                if (gearsetRefs.TryGetValue((slot, item.ItemId), out var gs))
                    return new MovePlan(item, primarySlot, DecisionReason.Kept_GearsetRef, $"in gearset '{gs}'");

        // Negative margins are clamped to 0; with margin 5, an ilvl 600 item beats a gearset at
        // 594 but not at 595.
        var margin = Math.Max(c.UpgradeMarginIlvl, 0);
        // An item every combat job can equip is not kept as an upgrade: when it beats a gearset it
        // moves out anyway and is tagged Moved_AllClasses for the log.
        var movesAsAllClasses = c.MoveAllClassesGear && Sheets.AllCombatJobsCanEquip(item.ItemId);
        // The first gearset that the item beats decides, and its name is what appears in the log
        // text.
        if (c.KeepUpgrade)
            // Beat any single gearset's item level for the slot. A gearset only counts when the
            // item can actually be equipped by its job.
            foreach (var gs in gearsetSlots)
                if (Sheets.CanJobEquip(item.ItemId, gs.ClassJob))
                    foreach (var slot in slotsToCheck)
                        if (gs.SlotIlvls.TryGetValue(slot, out var ilvl) && item.Ilvl > ilvl + margin)
                            return movesAsAllClasses
                                ? new MovePlan(item, primarySlot, DecisionReason.Moved_AllClasses,
                                    $"ilvl {item.Ilvl} beats {gs.Name}'s {ilvl}, but any combat job can wear it")
                                : new MovePlan(item, primarySlot, DecisionReason.Kept_Upgrade, $"ilvl {item.Ilvl} > {gs.Name}'s {ilvl} for {primarySlot}");

        // Does any gearset reference the checked slot(s)? For a ring either ring slot counts.
        var refsSlot = false;
        // Reached only when the item is not allowlisted, equipped, gearset-referenced or an
        // upgrade for any enabled gearset.
        foreach (var slot in slotsToCheck)
            if (referencedSlots.Contains(slot))
            {
                refsSlot = true; break;
            }

        // An item lands here only when no gearset at all, disabled job or not, uses any of its
        // checked slots.
        if (!refsSlot)
        {
            // Opt-in (MoveNoGearsetRef): with it off the item stays put.
            if (!c.MoveNoGearsetRef) return null;
            return new MovePlan(item, primarySlot, DecisionReason.Moved_NoGearsetRef, "no gearset uses this slot");
        }

        // Some gearset uses this slot but the item beat none of the enabled ones, so it moves as
        // lower level.
        return new MovePlan(item, primarySlot, DecisionReason.Moved_LowerIlvl, $"ilvl {item.Ilvl}: not an upgrade for any gearset using {primarySlot}");
    }

    private static Dictionary<EquipSlot, uint> BuildEquippedBySlot(IEnumerable<InventoryItem> equipped)
    {
        var map = new Dictionary<EquipSlot, uint>();
        // Items without a slot tag are skipped. Both worn rings read as Ring1, so the second goes
        // under Ring2; otherwise, if two share a slot, the later one overwrites the earlier.
        foreach (var it in equipped)
            if (it.Slot is { } s)
                map[s == EquipSlot.Ring1 && map.ContainsKey(s) ? EquipSlot.Ring2 : s] = it.ItemId;
        return map;
    }

    private static Dictionary<(EquipSlot, uint), string> BuildGearsetRefs(IEnumerable<GearsetEntry> gearsets)
    {
        var map = new Dictionary<(EquipSlot, uint), string>();
        foreach (var gs in gearsets)
            foreach (var (slot, itemId) in gs.Items)
            {
                var key = (slot, itemId);
                // The first gearset in read order keeps the key, so the log always names the
                // earliest gearset holding the item.
                if (!map.ContainsKey(key))
                    map[key] = gs.Name;
            }

        return map;
    }

    /// <summary>Per-gearset slot ilvl maps — the per-slot ilvl is what the upgrade check reads.</summary>
    private static List<GearsetSlotIlvls> BuildGearsetSlots(IEnumerable<GearsetEntry> gearsets)
    {
        var list = new List<GearsetSlotIlvls>();
        foreach (var gs in gearsets)
        {
            var ilvls = new Dictionary<EquipSlot, ushort>();
            foreach (var entry in gs.Items)
                ilvls[entry.Key] = Sheets.Ilvl(entry.Value);
            list.Add(new GearsetSlotIlvls(gs.Name, gs.ClassJob, ilvls));
        }

        return list;
    }

    private static HashSet<EquipSlot> BuildReferencedSlots(IEnumerable<GearsetEntry> gearsets)
    {
        var set = new HashSet<EquipSlot>();
        foreach (var gs in gearsets)
            foreach (var entry in gs.Items)
                set.Add(entry.Key);
        return set;
    }
}
