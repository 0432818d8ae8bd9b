using FFXIVClientStructs.FFXIV.Client.Game;

namespace BelnoNex.Inventory;

/// <summary>
/// One container slot as it was read: ItemId 0 is an empty slot. Ilvl and Name are looked up by item id;
/// IsHq and Spiritbond (in percent) come from the slot.
/// </summary>
public readonly record struct SlotView(
    uint ItemId,
    InventoryType Container,
    int SlotIndex,
    ushort Ilvl,
    string Name,
    bool IsHq,
    byte Spiritbond);
