using System.Collections.Generic;
using InventoryCleaner.Models;
using BelnoNex.Inventory;
using CsInventory = FFXIVClientStructs.FFXIV.Client.Game.InventoryType;

namespace InventoryCleaner.Game;

/// <summary>
/// Enumerates owned items per container through the shared inventory scan.
/// </summary>
internal static class InventoryReader {
    // The armoury chest containers, one per equipment category.
    private static readonly CsInventory[] ArmouryContainers = [
        CsInventory.ArmoryMainHand, CsInventory.ArmoryOffHand, CsInventory.ArmoryHead,
        CsInventory.ArmoryBody, CsInventory.ArmoryHands, CsInventory.ArmoryLegs,
        CsInventory.ArmoryFeets, CsInventory.ArmoryEar, CsInventory.ArmoryNeck,
        CsInventory.ArmoryWrist, CsInventory.ArmoryRings,
    ];

    // The four pages of the player's main inventory.
    private static readonly CsInventory[] MainInventoryContainers =
        [CsInventory.Inventory1, CsInventory.Inventory2, CsInventory.Inventory3, CsInventory.Inventory4];

    /// <summary>
    /// Items resting in the armoury chest. Nothing is decided here: the caller matches
    /// them against every gearset.
    /// </summary>
    internal static IEnumerable<InventoryItem> ArmouryItems() => ScanContainers(ArmouryContainers);

    /// <summary>The items currently worn (the first 14 slots of the equipped container).</summary>
    internal static IEnumerable<InventoryItem> EquippedItems() {
        var result = new List<InventoryItem>();
        foreach (var v in InventoryScan.ScanContainer(CsInventory.EquippedItems)) {
            // Slots at index 14 and above are excluded, matching the 14 slots gearsets read.
            if (v.SlotIndex >= 14) continue;
            var item = InventoryItem.FromSlotView(v);
            // A null result means FromSlotView rejected the slot, and it is dropped.
            if (item is not null) result.Add(item);
        }
        return result;
    }

    /// <summary>The player's main inventory (Inventory1..4).</summary>
    internal static IEnumerable<InventoryItem> MainInventoryItems() => ScanContainers(MainInventoryContainers);

    /// <summary>
    /// In-use/capacity per armoury container, container id → (used, total); containers
    /// with no slots are omitted.
    /// </summary>
    internal static Dictionary<CsInventory, (int Used, int Total)> ArmouryUsage() {
        var usage = new Dictionary<CsInventory, (int, int)>();
        foreach (var type in ArmouryContainers) {
            var (used, total) = InventoryScan.ContainerUsage(type);
            // Containers reporting zero capacity are left out, so ArmouryOccupancy never divides
            // by zero.
            if (total > 0) usage[type] = (used, total);
        }
        return usage;
    }

    /// <summary>Used/total per armoury container as 0..1 occupancy.</summary>
    internal static Dictionary<CsInventory, float> ArmouryOccupancy() {
        var fill = new Dictionary<CsInventory, float>();
        foreach (var (type, (used, total)) in ArmouryUsage())
            fill[type] = (float)used / total;
        return fill;
    }

    /// <summary>Count of empty slots in the player's main inventory.</summary>
    internal static int FreeMainInventorySlots() => InventoryScan.FreeSlotsInBag();

    /// <summary>
    /// Results are returned as a List in container order, then slot order within each container.
    /// </summary>
    private static IEnumerable<InventoryItem> ScanContainers(CsInventory[] types) {
        var result = new List<InventoryItem>();
        foreach (var type in types) {
            foreach (var v in InventoryScan.ScanContainer(type)) {
                var item = InventoryItem.FromSlotView(v);
                if (item is not null) result.Add(item);
            }
        }
        return result;
    }
}
