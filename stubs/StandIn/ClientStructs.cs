// Stand-in for FFXIVClientStructs, the game's memory as the plug-in reads it. Every struct here lives in
// native memory that StandIn.GameState owns; nothing of the real game is read.
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Text;
using StandIn;

namespace FFXIVClientStructs.FFXIV.Client.Game
{
    public enum InventoryType : uint
    {
        Inventory1 = 0,
        Inventory2 = 1,
        Inventory3 = 2,
        Inventory4 = 3,
        EquippedItems = 1000,
        ArmoryOffHand = 3200,
        ArmoryHead = 3201,
        ArmoryBody = 3202,
        ArmoryHands = 3203,
        ArmoryWaist = 3204,
        ArmoryLegs = 3205,
        ArmoryFeets = 3206,
        ArmoryEar = 3207,
        ArmoryNeck = 3208,
        ArmoryWrist = 3209,
        ArmoryRings = 3300,
        ArmorySoulCrystal = 3400,
        ArmoryMainHand = 3500,
    }

    /// <summary>One slot of a container; ItemId 0 is an empty slot.</summary>
    public struct InventoryItem
    {
        public InventoryType Container;
        public short Slot;
        public uint ItemId;
        public bool HighQuality;
        /// <summary>Spiritbond in hundredths of a percent (10000 is 100%).</summary>
        public ushort SpiritbondOrCollectability;

        public readonly bool IsHighQuality() => HighQuality;
    }

    public unsafe struct InventoryContainer
    {
        public InventoryItem* Items;
        public int Size;

        public InventoryItem* GetInventorySlot(int index) => index >= 0 && index < Size ? Items + index : null;
    }

    public unsafe struct InventoryManager
    {

        public static InventoryManager* Instance() => GameState.Current == null ? null : GameState.Current.Manager;

        public InventoryContainer* GetInventoryContainer(InventoryType type) => GameState.Current!.Container(type);

        public InventoryItem* GetInventorySlot(InventoryType type, int index)
        {
            var container = GetInventoryContainer(type);
            return container == null ? null : container->GetInventorySlot(index);
        }

        /// <summary>Moves (or swaps) the item at once; returns 0 on success, -1 for a slot that doesn't exist.</summary>
        public int MoveItemSlot(InventoryType srcContainer, ushort srcSlot, InventoryType dstContainer, ushort dstSlot, bool unk = false)
        {
            // In this stub the swap takes effect within the call and the unk argument is ignored;
            // in the game the call only requests the move, and the slots change on a later frame.
            var src = GetInventorySlot(srcContainer, srcSlot);
            var dst = GetInventorySlot(dstContainer, dstSlot);
            if (src == null || dst == null) return -1;
            (*src, *dst) = (*dst, *src);
            (src->Container, src->Slot) = (srcContainer, (short)srcSlot);
            (dst->Container, dst->Slot) = (dstContainer, (short)dstSlot);
            return 0;
        }
    }
}

namespace FFXIVClientStructs.FFXIV.Client.UI.Agent
{
    using FFXIVClientStructs.FFXIV.Client.Game;

    public unsafe struct AgentInventoryContext
    {

        public static AgentInventoryContext* Instance() => GameState.Current == null ? null : GameState.Current.Agent;

        /// <summary>Opens the discard confirmation for the item; nothing is discarded until it is answered.</summary>
        public void DiscardItem(InventoryItem* itemSlot, InventoryType inventory, int slot, uint addonId, int position = -1)
            => GameState.Current!.OpenDiscardDialog(inventory, slot);
    }
}

namespace FFXIVClientStructs.FFXIV.Client.UI.Misc
{
    public unsafe struct RaptureGearsetModule
    {
        private GearsetArray entries;

        public static RaptureGearsetModule* Instance() => GameState.Current == null ? null : GameState.Current.GearsetModule;

        [UnscopedRef] public Span<GearsetEntry> Entries => entries;

        [Flags]
        public enum GearsetFlag : byte
        {
            None = 0,
            Exists = 1,
        }

        public struct GearsetItem
        {
            public uint ItemId;
        }

        public struct GearsetEntry
        {
            public byte Id;
            public byte ClassJob;
            public GearsetFlag Flags;
            private NameBytes name;
            private ItemArray items;

            [UnscopedRef] public Span<GearsetItem> Items => items;

            public string NameString
            {
                readonly get
                {
                    ReadOnlySpan<byte> bytes = name;
                    var end = bytes.IndexOf((byte)0);
                    return Encoding.UTF8.GetString(end < 0 ? bytes : bytes[..end]);
                }
                set
                {
                    Span<byte> bytes = name;
                    bytes.Clear();
                    Encoding.UTF8.GetBytes(value.AsSpan(0, Math.Min(value.Length, 47)), bytes);
                }
            }
        }

        [InlineArray(100)] private struct GearsetArray { private GearsetEntry e; }
        [InlineArray(14)] private struct ItemArray { private GearsetItem e; }
        [InlineArray(48)] private struct NameBytes { private byte e; }
    }
}

namespace FFXIVClientStructs.FFXIV.Component.GUI
{
    /// <summary>An open addon; the stand-in game knows which dialog it is by its id.</summary>
    public struct AtkUnitBase
    {
        public int Id;
        public bool IsVisible;
    }
}
