using System.Collections.Generic;
using FFXIVClientStructs.FFXIV.Client.UI.Misc;
using InventoryCleaner.Models;
using CsGearsets = FFXIVClientStructs.FFXIV.Client.UI.Misc.RaptureGearsetModule;
using CsSlot = InventoryCleaner.Models.EquipSlot;

namespace InventoryCleaner.Game;

/// <summary>One saved gearset, as building intent.</summary>
internal sealed record GearsetEntry {
    public readonly uint Id;
    public readonly string Name;
    public readonly uint ClassJob;
    public readonly Dictionary<CsSlot, uint> Items;   // equipment slot → item id (HQ offset stripped); unset slots omitted

    internal GearsetEntry(uint id, string name, uint classJob, Dictionary<CsSlot, uint> items) {
        Id = id;
        Name = name;
        ClassJob = classJob;
        Items = items;
    }
}

/// <summary>
/// Reads the game's own gearset table via FFXIVClientStructs.
///
/// ALL gearsets matter, not just the active one: intent from every split-gear setup
/// must survive a clean.
/// </summary>
internal static class GearsetReader {
    internal static IEnumerable<GearsetEntry> All() {
        var result = new List<GearsetEntry>();
        AppendAll(result);
        return result;
    }

    private static unsafe void AppendAll(List<GearsetEntry> sink) {
        var module = CsGearsets.Instance();
        // With no gearset module, for example before login, the result is empty rather than an
        // error.
        if (module == null) return;
        foreach (ref var g in module->Entries) {
            // Unused table entries are skipped; only entries flagged Exists become GearsetEntry.
            if (!g.Flags.HasFlag(CsGearsets.GearsetFlag.Exists)) continue;
            var items = new Dictionary<CsSlot, uint>();
            // Only the first 14 item slots (0..13) are read.
            var span = g.Items;
            // Both bounds apply: the span length and slot 13, whichever is reached first.
            for (int slot = 0; slot < span.Length && slot <= 13; slot++) {
                // The HQ offset is removed so ids compare equal to inventory ids that have been
                // stripped the same way.
                var id = span[slot].ItemId % 1_000_000u;
                // The slot index is cast straight to EquipSlot, so this relies on EquipSlot's
                // values matching the game's gearset slot order.
                if (id != 0) items[(CsSlot)slot] = id;   // 0 = slot not set; omit entirely
            }
            // Every gearset is kept whatever its job: an entry's job never needs to match the active one.
            sink.Add(new GearsetEntry(g.Id, g.NameString, g.ClassJob, items));
        }
    }
}
