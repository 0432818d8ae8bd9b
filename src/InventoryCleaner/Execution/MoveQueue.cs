using InventoryCleaner.Logic;
using InventoryCleaner.Models;
using BelnoNex.Inventory;

using Container = FFXIVClientStructs.FFXIV.Client.Game.InventoryType;

namespace InventoryCleaner.Execution;

/// <summary>
/// Abstraction over game-driven MoveItemSlot execution with per-move validation
/// and silent failure semantics. This is a thin facade: the generic
/// enqueue / tick / abort / retry state machine lives once in
/// <c>BelnoNex.Inventory.MoveQueue</c>, and each plan converts to a
/// <see cref="MoveOp"/> with the fixed main-inventory destination list, or the
/// plan slot's armoury container when moving in reverse.
/// </summary>
internal sealed class MoveQueue
{
    private readonly BelnoNex.Inventory.MoveQueue inner = new();
    private static readonly Container[] MainInventoryContainers =
        [Container.Inventory1, Container.Inventory2, Container.Inventory3, Container.Inventory4];

    /// <summary>(container, slotIndex) → MovePlan, so the op in flight can be mapped back to its plan.</summary>
    private Dictionary<(Container, ushort), MovePlan> plansBySource = [];

    internal int Pending => inner.Pending;
    internal int Done => inner.Done;
    internal int Failed => inner.Failed;
    internal bool IsRunning => inner.IsRunning;

    /// <summary>
    /// The move currently in flight, so the UI can show what is being moved instead of
    /// replaying the last completed one.
    /// </summary>
    internal MovePlan? Current =>
        inner.Current is { } op && plansBySource.TryGetValue((op.SrcType, op.SrcSlot), out MovePlan? p) ? p : null;

    internal void Enqueue(IEnumerable<MovePlan> plans, bool reverse = false)
    {
        // Materialise once, so the plans are enumerated a single time for both the lookup and the
        // ops, even when the source is a lazy sequence.
        IReadOnlyList<MovePlan> list = plans as IReadOnlyList<MovePlan> ?? [..plans];
        Dictionary<(Container, ushort), MovePlan> bySource = [];
        foreach (MovePlan p in list)
            bySource[(p.Item.Container, (ushort)p.Item.SlotIndex)] = p;
        // Each Enqueue replaces the lookup, so ops from an earlier batch still in flight no longer
        // map back to a plan.
        plansBySource = bySource;
        IEnumerable<MoveOp> ops = list.Select(p => ToMoveOp(p, reverse));
        if (reverse)
            inner.Enqueue(ops, reverse: true, hintLabel: "Armoury container");
        else
            inner.Enqueue(ops, reverse: false, hintLabel: "Destination container");
    }

    /// <summary>
    /// Advances the queue. Returns true if a move was fired this tick.
    /// </summary>
    internal bool Tick() => inner.Tick();

    internal void Abort() => inner.Abort();

    private static MoveOp ToMoveOp(MovePlan plan, bool reverse)
    {
        // Reverse moves target only the slot's own armoury container; forward moves may land in
        // any of the four main bags.
        IReadOnlyList<Container> dsts = reverse
            ? [plan.Slot.ToArmouryContainer()]
            : MainInventoryContainers;
        return new MoveOp(plan.Item.Container, (ushort)plan.Item.SlotIndex, plan.Item.ItemId, dsts);
    }
}
