using InventoryCleaner.Game;
using InventoryCleaner.Models;

namespace InventoryCleaner.Logic;

/// <summary>
/// One item's decision for this planning pass: moved to the destination container or kept where
/// it is, with the deciding reason and a readable "why", so the result log and statistics can show
/// why each item moved or not. <see cref="CleanPlanner.Plan()"/> returns a list of these.
/// </summary>
/// <param name="Item">The <see cref="InventoryItem"/> base record — what item, which bag/slot now, for the move.</param>
/// <param name="Slot">The item's primary equip slot — for a ring, Ring1.</param>
/// <param name="Reason">The single decisive <see cref="DecisionReason"/> — which rule settled moved or not-moved.</param>
/// <param name="WhyText">A short human-readable one-liner for that <see cref="Reason"/>, ready for the result log — e.g. "equipped" or "in gearset 'GS Name'".</param>
internal sealed record MovePlan(
    InventoryItem Item,
    EquipSlot Slot,
    DecisionReason Reason,
    string WhyText);
