using System.Collections.Generic;
using Dalamud.Plugin.Services;
using FFXIVClientStructs.FFXIV.Client.Game;

namespace BelnoNex.Inventory;

/// <summary>
/// The generic move state machine, drained one tick at a time: each op is checked against the live slot, fired
/// through InventoryManager.MoveItemSlot into the first candidate container with an empty slot, then verified on a
/// later tick and fired again a bounded number of times before it counts as failed.
/// </summary>
public sealed unsafe class MoveQueue
{
    /// <summary>Ticks a fired move has to show up in its destination before it is fired again.</summary>
    private const int VerifyTicks = 10;
    private const int MaxAttempts = 3;

    /// <summary>Where the queue says that a run stopped; handed in by the plugin at start.</summary>
    public static IChatGui? Chat { get; set; }

    /// <summary>Where quiet failures go; handed in by the plugin at start.</summary>
    public static IPluginLog? Log { get; set; }

    private readonly Queue<MoveOp> queue = [];
    private bool reverse;
    private string hintLabel = string.Empty;
    private (InventoryType Type, ushort Slot) target;
    private int waited;
    private int attempts;

    /// <summary>Ops not finished yet, the one in flight included.</summary>
    public int Pending => queue.Count + (Current is null ? 0 : 1);
    public int Done { get; private set; }
    public int Failed { get; private set; }
    public bool IsRunning { get; private set; }
    public MoveOp? Current { get; private set; }

    /// <summary>Replaces the run. A forward run stops when no candidate has room; a reverse op without room fails
    /// and the run goes on. The hint label names the destination in the chat line.</summary>
    public void Enqueue(IEnumerable<MoveOp> ops, bool reverse, string hintLabel)
    {
        queue.Clear();
        foreach (var op in ops) queue.Enqueue(op);
        this.reverse = reverse;
        this.hintLabel = hintLabel;
        Done = 0;
        Failed = 0;
        Current = null;
        IsRunning = true;
    }

    /// <returns>True when a move was fired this tick.</returns>
    public bool Tick()
    {
        if (!IsRunning) return false;
        if (Current is { } op) return Verify(op);
        if (!queue.TryDequeue(out var next))
        {
            IsRunning = false;
            return false;
        }

        // The item was moved or changed since planning: quietly counted as failed.
        if (ItemAt(next.SrcType, next.SrcSlot) != next.ItemId)
        {
            Log?.Debug($"Item {next.ItemId} is no longer in {next.SrcType} slot {next.SrcSlot}; not moved.");
            Failed++;
            return false;
        }

        Current = next;
        attempts = 0;
        return Fire(next);
    }

    public void Abort()
    {
        queue.Clear();
        Current = null;
        IsRunning = false;
    }

    private bool Verify(MoveOp op)
    {
        if (ItemAt(target.Type, target.Slot) == op.ItemId)
        {
            Done++;
            Current = null;
            return false;
        }
        if (++waited < VerifyTicks) return false;
        if (attempts < MaxAttempts && ItemAt(op.SrcType, op.SrcSlot) == op.ItemId) return Fire(op);

        Log?.Debug($"Moving item {op.ItemId} from {op.SrcType} slot {op.SrcSlot} did not take; counted as failed.");
        Failed++;
        Current = null;
        return false;
    }

    private bool Fire(MoveOp op)
    {
        if (FirstEmptySlot(op.DstCandidates) is not { } dst)
        {
            Current = null;
            if (reverse)
            {
                Log?.Debug($"No room in {string.Join(", ", op.DstCandidates)} for item {op.ItemId}.");
                Failed++;
                return false;
            }
            Chat?.Print($"{hintLabel} is full; the run stopped with {queue.Count + 1} move(s) left.");
            queue.Clear();
            IsRunning = false;
            return false;
        }

        attempts++;
        waited = 0;
        target = dst;
        InventoryManager.Instance()->MoveItemSlot(op.SrcType, op.SrcSlot, dst.Type, dst.Slot);
        return true;
    }

    private static (InventoryType Type, ushort Slot)? FirstEmptySlot(IReadOnlyList<InventoryType> candidates)
    {
        foreach (var type in candidates)
            foreach (var slot in InventoryScan.ScanContainer(type))
                if (slot.ItemId == 0) return (type, (ushort)slot.SlotIndex);
        return null;
    }

    private static uint ItemAt(InventoryType type, ushort index)
    {
        var container = InventoryScan.Container(type);
        var slot = container == null ? null : container->GetInventorySlot(index);
        return slot == null ? 0 : slot->ItemId;
    }
}
