using System;
using FFXIVClientStructs.FFXIV.Client.Game;
using Lumina.Excel.Sheets;
using BelnoNex.Inventory;

namespace InventoryCleaner.Models;

// Helper methods for the EquipSlot enum and its mapping to the game's InventoryType containers
public static class EquipSlotExtensions
{
    // Converts a row id from the EquipSlotCategory sheet into an EquipSlot; null for unmapped categories
    public static EquipSlot? FromEquipSlotCategory(byte rowId)
    {
        // Unlisted category ids, including those between 14 and 16 and anything above 17, map to
        // null.
        EquipSlot? eqValue;
    
        switch (rowId)
        {
            // Main hand weapon
            case 1:
                eqValue = EquipSlot.MainHand; 
                break;
    
            // Off hand weapon
            case 2:
                eqValue = EquipSlot.OffHand;
                break;
    
            // Head armour
            case 3:
                eqValue = EquipSlot.Head;
                break;
    
            // Body armour
            case 4:
                eqValue = EquipSlot.Body;
                break;
    
            // Hands armour
            case 5:
                eqValue = EquipSlot.Hands;
                break;

            // Waist
            case 6:
                eqValue = EquipSlot.Waist;
                break;

            // Legs armour
            case 7:
                eqValue = EquipSlot.Legs;
                break;
    
            // Feet armour
            case 8:
                eqValue = EquipSlot.Feet;
                break;
    
            // Earring
            case 9:
                eqValue = EquipSlot.Ear;
                break;
    
            // Necklace
            case 10:
                eqValue = EquipSlot.Neck;
                break;
    
            // Bracelet
            case 11:
                eqValue = EquipSlot.Wrist;
                break;
    
            // Ring
            case 12:
                // Rings always map to Ring1 here; Ring2 is never produced by this conversion.
                eqValue = EquipSlot.Ring1;
                break;

            // Two-handed main hand weapon
            case 13:
                // Two-handed weapons share the main hand slot with one-handed ones, so both map to
                // the same armoury container.
                eqValue = EquipSlot.MainHand;
                break;
            
            // Soul Crystal
            case 17:
                eqValue = EquipSlot.SoulStone;
                break;
    
            default:
                eqValue = null;
                break;
        }
    
        return eqValue;
    }

    /// <summary>
    /// Containers not listed fall back to the enum member name.
    /// </summary>
    public static string ContainerName(this InventoryType container) => container switch
    {
        InventoryType.ArmoryMainHand => "Main Hand",
        InventoryType.ArmoryOffHand => "Off Hand",
        InventoryType.ArmoryHead => "Head",
        InventoryType.ArmoryBody => "Body",
        InventoryType.ArmoryHands => "Hands",
        InventoryType.ArmoryLegs => "Legs",
        InventoryType.ArmoryFeets => "Feet",
        InventoryType.ArmoryEar => "Earrings",
        InventoryType.ArmoryNeck => "Necklaces",
        InventoryType.ArmoryWrist => "Bracelets",
        InventoryType.ArmoryRings => "Rings",
        InventoryType.ArmorySoulCrystal => "Soul Crystals",
        InventoryType.Inventory1 => "Bag 1",
        InventoryType.Inventory2 => "Bag 2",
        InventoryType.Inventory3 => "Bag 3",
        InventoryType.Inventory4 => "Bag 4",
        _ => container.ToString(),
    };

    // The armoury container an equipped cleanup item lives in.
    public static InventoryType ToArmouryContainer(this EquipSlot slot) => slot switch
    {
        EquipSlot.MainHand => InventoryType.ArmoryMainHand,
        EquipSlot.OffHand => InventoryType.ArmoryOffHand,
        EquipSlot.Head => InventoryType.ArmoryHead,
        EquipSlot.Body => InventoryType.ArmoryBody,
        EquipSlot.Hands => InventoryType.ArmoryHands,
        EquipSlot.Waist => InventoryType.ArmoryWaist,
        EquipSlot.Legs => InventoryType.ArmoryLegs,
        EquipSlot.Feet => InventoryType.ArmoryFeets,
        EquipSlot.Ear => InventoryType.ArmoryEar,
        EquipSlot.Neck => InventoryType.ArmoryNeck,
        EquipSlot.Wrist => InventoryType.ArmoryWrist,
        EquipSlot.Ring1 => InventoryType.ArmoryRings,
        EquipSlot.Ring2 => InventoryType.ArmoryRings,
        EquipSlot.SoulStone => InventoryType.ArmorySoulCrystal,
        _ => throw new ArgumentOutOfRangeException(nameof(slot), slot, "Unknown EquipSlot"),
    };
}

// Holds an InventoryItem either from the live game or synthesized from stored data
internal sealed class InventoryItem
{
    public readonly uint ItemId;
    public readonly EquipSlot? Slot; // If the item is equipment, this holds an enumerator; null otherwise
    public readonly InventoryType Container;
    public readonly int SlotIndex;
    public readonly ushort Ilvl;
    public readonly byte EquipLevel;
    public readonly string Name;
    public readonly byte Rarity;
    public readonly bool IsHq;
    public readonly byte Spiritbond;
    /// <summary>
    /// Only rarities 2 and 3 qualify; common, relic and other values never count.
    /// </summary>
    public bool CanTradeForSeals => Rarity is 2 or 3; // Rarity of 2 and 3: Fine quality (blue) and Masterwork quality (gold) = can trade at vendor for seals
    
    private InventoryItem(uint itemId, EquipSlot? slot, InventoryType container, int slotIndex, ushort ilvl,
        byte equipLevel, string name, byte rarity, bool isHq, byte spiritbond)
    {
        ItemId = itemId;
        Slot = slot;
        Container = container;
        SlotIndex = slotIndex;
        Ilvl = ilvl;
        EquipLevel = equipLevel;
        Name = name;
        Rarity = rarity;
        IsHq = isHq;
        Spiritbond = spiritbond;
    }

    // Builds an item from the game's InventoryItem pointer (live reads).
    internal static unsafe InventoryItem? FromGameItem(FFXIVClientStructs.FFXIV.Client.Game.InventoryItem* ptr, Item? itemRow)
    {
        // A null pointer or an empty slot (item id 0) yields no item, so callers must handle null.
        if (ptr == null || ptr->ItemId == 0) return null;

        // Without a sheet row the item keeps its id and position, but level, name and rarity fall
        // back to zero or empty, and the slot stays null.
        var ilvl = itemRow.HasValue ? (ushort)itemRow.Value.LevelItem.RowId : (ushort)0;
        var equipLevel = itemRow.HasValue ? itemRow.Value.LevelEquip : (byte)0;
        var name = itemRow.HasValue ? itemRow.Value.Name.ToString() : string.Empty;
        var rarity = itemRow.HasValue ? itemRow.Value.Rarity : (byte)0;

        var slot = itemRow.HasValue
            ? EquipSlotExtensions.FromEquipSlotCategory((byte)itemRow.Value.EquipSlotCategory.RowId)
            : null;

        var isHq = ptr->IsHighQuality();
        // The game keeps spiritbond in hundredths of a percent, as the scan does; the field is
        // shared with collectability, so for collectables this holds that value over 100.
        var spiritbond = (byte)Math.Min(ptr->SpiritbondOrCollectability / 100, 100);

        return new InventoryItem(ptr->ItemId, slot, ptr->Container, ptr->Slot, ilvl, equipLevel, name, rarity, isHq,
            spiritbond);
    }

    // Builds an item from a store-side SlotView (sheet data looked up by item id).
    internal static InventoryItem? FromSlotView(SlotView view)
    {
        // An item id of 0 marks an empty stored slot.
        if (view.ItemId == 0)
        {
            return null;
        }

        // Only equip level, rarity and slot come from the sheet; item level, name, HQ and
        // spiritbond come from the stored view, so they survive when no row is found.
        var row = Game.Sheets.ById(view.ItemId);
        var equipLevel = row.HasValue ? row.Value.LevelEquip : (byte)0;
        var rarity = row.HasValue ? row.Value.Rarity : (byte)0;

        var slot = row.HasValue
            ? EquipSlotExtensions.FromEquipSlotCategory((byte)row.Value.EquipSlotCategory.RowId)
            : null;

        return new InventoryItem(view.ItemId, slot, view.Container, view.SlotIndex, view.Ilvl, equipLevel,
            view.Name, rarity, view.IsHq, view.Spiritbond);
    }
}
