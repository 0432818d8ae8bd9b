using System.Collections.Generic;
using FFXIVClientStructs.FFXIV.Client.Game;

namespace BelnoNex.Inventory;

/// <summary>
/// Reads containers through the game's InventoryManager. A container the game has not loaded reads as empty,
/// with no slots.
/// </summary>
public static unsafe class InventoryScan
{
    private static readonly InventoryType[] Bags =
        [InventoryType.Inventory1, InventoryType.Inventory2, InventoryType.Inventory3, InventoryType.Inventory4];

    /// <summary>Every slot of the container, empty ones included, in slot order.</summary>
    public static List<SlotView> ScanContainer(InventoryType type)
    {
        var result = new List<SlotView>();
        var container = Container(type);
        if (container == null) return result;
        for (var i = 0; i < container->Size; i++)
        {
            var slot = container->GetInventorySlot(i);
            if (slot == null) continue;
            var id = slot->ItemId;
            // The game keeps spiritbond in hundredths of a percent.
            result.Add(new SlotView(id, type, i, ItemSheet.Ilvl(id), ItemSheet.Name(id), slot->IsHighQuality(),
                (byte)Math.Min(slot->SpiritbondOrCollectability / 100, 100)));
        }
        return result;
    }

    /// <summary>Slots holding an item, and all slots, of one container.</summary>
    public static (int Used, int Total) ContainerUsage(InventoryType type)
    {
        // Counted straight from the slots: the windows ask for this every frame, so no names are looked up.
        var container = Container(type);
        if (container == null) return (0, 0);
        var used = 0;
        for (var i = 0; i < container->Size; i++)
        {
            var slot = container->GetInventorySlot(i);
            if (slot != null && slot->ItemId != 0) used++;
        }
        return (used, container->Size);
    }

    /// <summary>Empty slots across the four bag pages.</summary>
    public static int FreeSlotsInBag()
    {
        var free = 0;
        foreach (var bag in Bags)
        {
            var (used, total) = ContainerUsage(bag);
            free += total - used;
        }
        return free;
    }

    internal static InventoryContainer* Container(InventoryType type)
    {
        var manager = InventoryManager.Instance();
        return manager == null ? null : manager->GetInventoryContainer(type);
    }
}
