using System.Collections.Generic;
using FFXIVClientStructs.FFXIV.Client.Game;

namespace BelnoNex.Inventory;

/// <summary>
/// One move the scorer has decided on: which inventory the item is in, which slot it is in,
/// which item it is, and where it is allowed to go.
/// </summary>
/// <param name="DstCandidates">
/// One entry is a fixed target; more than one means "the first of these with room":
/// target a distinct category, overflow into the general one.
/// </param>
public readonly record struct MoveOp(
    InventoryType SrcType,
    ushort SrcSlot,
    uint ItemId,
    IReadOnlyList<InventoryType> DstCandidates);
