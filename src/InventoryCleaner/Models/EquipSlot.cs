namespace InventoryCleaner.Models;

/// <summary>Equip slots used by the whitelist and the rules engine. OffHand covers shields and off-hand tools.</summary>
public enum EquipSlot : byte
{
    /// <summary>
    /// Order matters to anything that stores or casts the byte value; append new slots rather than
    /// inserting.
    /// </summary>
    MainHand,
    OffHand,
    Head,
    Body,
    Hands,
    Waist,
    Legs,
    Feet,
    Ear,
    Neck,
    Wrist,
    Ring1,
    Ring2,
    SoulStone,
}
