using System;
using System.Collections.Generic;
using ECommons.UIHelpers.AddonMasterImplementations;
using FFXIVClientStructs.FFXIV.Client.Game;
using FFXIVClientStructs.FFXIV.Client.UI.Agent;
using FFXIVClientStructs.FFXIV.Component.GUI;
using InventoryCleaner.Logic;
using InventoryCleaner.Models;
using InventoryItem = InventoryCleaner.Models.InventoryItem;
using CsItem = FFXIVClientStructs.FFXIV.Client.Game.InventoryItem;

namespace InventoryCleaner.Execution;

/// <summary>
/// Discard pipeline, drained on the framework tick. The confirm prompt is answered with
/// an AddonMaster.SelectYesno button click. One item at a time — the game rejects
/// stacked confirmation dialogs.
/// </summary>
internal sealed class DiscardQueue {
    private enum Step { Idle, WaitDialog, Cooldown }

    // Text fragments that identify the discard confirmation prompt across client languages.
    private static readonly string[] DiscardPrompts = ["Discard", "を捨てます。", "wegwerfen", "Jeter", "确定要舍弃", "確定要捨棄"];

    private const int DialogTimeoutMs = 5000;
    /// <summary>
    /// For example, a configured delay of 100 still waits 400 ms before verifying.
    /// </summary>
    private const int MinVerifyDelayMs = 400; // DiscardConfirmDelayMs floors here, never disables verification.
    private const int MaxConfirmRetries = 3;

    private readonly Queue<InventoryItem> queue = [];
    private Step step;
    private long stepStartedMs;
    private int confirmRetries;

    /// <summary>Items not handled yet, the one awaiting its confirmation included.</summary>
    internal int Pending => queue.Count + (step == Step.Idle ? 0 : 1);
    internal int Done { get; private set; }
    internal int Failed { get; private set; }
    internal int Skipped { get; private set; }
    internal InventoryItem? Current { get; private set; }
    internal bool IsRunning { get; private set; }

    internal void Enqueue(IEnumerable<InventoryItem> items) {
        // Enqueue replaces the current run instead of appending, and resets every counter.
        queue.Clear();
        foreach (var i in items) queue.Enqueue(i);
        Done = 0;
        Failed = 0;
        Skipped = 0;
        Current = null;
        step = Step.Idle;
        confirmRetries = 0;
        IsRunning = true;
    }

    /// <returns>true while the queue still has work (caller keeps ticking).</returns>
    internal bool Tick() {
        if (!IsRunning) return false;
        // While the screen isn't ready, no step advances, but timers keep counting from their
        // start time.
        if (!ECommons.GenericHelpers.IsScreenReady()) return true;  // loading zone

        var now = Environment.TickCount64;
        switch (step) {
            case Step.WaitDialog:
                TickWaitDialog(now);
                break;
            case Step.Cooldown:
                TickCooldown(now);
                break;
            default:
                TickIdle(now);
                break;
        }

        return IsRunning;
    }

    internal void Abort() {
        queue.Clear();
        IsRunning = false;
        Current = null;
        step = Step.Idle;
        confirmRetries = 0;
    }

    private unsafe void TickIdle(long now) {
        if (queue.Count == 0) {
            IsRunning = false;
            Current = null;
            return;
        }

        // A discard confirmation already open before this queue asked for one was not
        // requested by it: clicking through it could discard something unintended, so stop.
        if (FindDiscardDialog() is { }) {
            Plugin.ChatGui.Print("[InventoryCleaner] A discard confirmation is already open; aborting.");
            Abort();
            return;
        }

        var item = queue.Dequeue();
        Current = item;

        // Protected items are never discarded, whatever the planner decided.
        if (ItemProtection.IsProtected(item, out var guardReason)) {
            Plugin.Logger.Warning($"Refusing to discard {item.Name}: {guardReason}.");
            Skipped++;
            return;
        }

        // The slot is read live, so an item moved or changed since planning is skipped instead of
        // discarding whatever sits there now.
        var slot = LiveSlot(item);
        if (slot == null) { Skipped++; return; }  // the slot no longer holds this item

        // This only opens the confirmation; nothing is discarded until Yes is pressed in
        // WaitDialog.
        AgentInventoryContext.Instance()->DiscardItem(slot, item.Container, item.SlotIndex, 0, -1);
        step = Step.WaitDialog;
        stepStartedMs = now;
        confirmRetries = 0;
    }

    private void TickWaitDialog(long now) {
        var dialog = FindDiscardDialog();
        if (dialog is { }) {
            dialog.Yes();
            step = Step.Cooldown;
            stepStartedMs = now;
            return;
        }

        // After 5000 ms with no dialog, the item counts as failed and the queue moves on to the
        // next one.
        if (now - stepStartedMs > DialogTimeoutMs) {
            Plugin.Logger.Warning($"Discard confirmation never appeared for {Current?.Name}; skipping.");
            Failed++;
            step = Step.Idle;
        }
    }

    private unsafe void TickCooldown(long now) {
        // Wait at least MinVerifyDelayMs before checking the result, whatever the config says.
        var verifyDelayMs = Math.Max(MinVerifyDelayMs, Plugin.C.DiscardConfirmDelayMs);
        // Environment.TickCount64 is monotonic, so the subtraction can't go negative across a
        // wrap.
        if (now - stepStartedMs < verifyDelayMs) return;

        // A confirmation still open: press its Yes again (bounded), never issue a new
        // discard. Beyond the retry bound, count the item as failed.
        if (FindDiscardDialog() is { } dialog) {
            // The pre-increment lets Yes be pressed up to MaxConfirmRetries extra times before the
            // item is marked failed.
            if (++confirmRetries > MaxConfirmRetries) {
                Plugin.Logger.Warning($"Discard confirmation for {Current?.Name} would not close; skipping.");
                Failed++;
                step = Step.Idle;
                return;
            }
            dialog.Yes();
            stepStartedMs = now;
            return;
        }

        // An item counts as done only when its slot no longer holds the same item id.
        if (Current is { } done && LiveSlot(done) == null) Done++;  // null slot: confirmed gone
        else Failed++;                                              // slot still live: the game didn't take it
        step = Step.Idle;
        confirmRetries = 0;
    }

    private static unsafe CsItem* LiveSlot(InventoryItem item) {
        var mgr = InventoryManager.Instance();
        if (mgr == null) return null;
        var slot = mgr->GetInventorySlot(item.Container, item.SlotIndex);
        // The slot must hold the same item id, or null is returned.
        return slot != null && slot->ItemId == item.ItemId ? slot : null;
    }

    private static unsafe AddonMaster.SelectYesno? FindDiscardDialog() {
        // Another yesno prompt may already be open, so scan several instances and check
        // each one's text for the discard prompt.
        for (var index = 1; index < 8; index++) {
            // Stops at the first missing instance index, so instances after a gap are never
            // checked.
            var unitBase = Plugin.GameGui.GetAddonByName<AtkUnitBase>("SelectYesno", index);
            if (unitBase == null) return null;
            // A dialog that isn't ready yet is skipped; a later tick finds it.
            if (!ECommons.GenericHelpers.IsAddonReady(unitBase)) continue;
            var addon = new AddonMaster.SelectYesno(unitBase);
            string text;
            try {
                text = addon.Text;
            } catch (Exception ex) {
                Plugin.Logger.Debug(ex, "Could not read SelectYesno prompt");
                continue;
            }

            // Every known discard prompt contains one of these fragments; this
            // keeps unrelated yesnos from matching.
            foreach (var prompt in DiscardPrompts) {
                if (text.Contains(prompt, StringComparison.OrdinalIgnoreCase)) return addon;
            }
        }

        return null;
    }
}
