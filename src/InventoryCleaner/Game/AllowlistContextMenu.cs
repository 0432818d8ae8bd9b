using System;
using Dalamud.Game.Gui.ContextMenu;
using InventoryCleaner.Models;

namespace InventoryCleaner.Game;

/// <summary>
/// Right-click an item in the inventory → Add/Remove to InventoryCleaner allowlist.
/// Allowlisted items are never moved. IContextMenu is Dalamud-owned, so Dispose
/// unsubscribes here.
/// </summary>
internal sealed class AllowlistContextMenu : IDisposable {
    private readonly Configuration cfg;

    internal AllowlistContextMenu(Configuration configuration) {
        cfg = configuration;
        // Subscribed for the object's lifetime; without the matching unsubscribe in Dispose the
        // handler would keep firing after unload.
        Plugin.ContextMenu.OnMenuOpened += OnMenuOpened;
    }

    public void Dispose() {
        Plugin.ContextMenu.OnMenuOpened -= OnMenuOpened;
    }

    // Only an inventory context menu carries an item to act on.
    private void OnMenuOpened(IMenuOpenedArgs args) {
        if (args.MenuType != ContextMenuType.Inventory) return;
        if (args.Target is not MenuTargetInventory { TargetItem: { } target }) return;
        // Strips the HQ offset, so for example 1_012_345 and 12_345 toggle the same allowlist
        // entry.
        var itemId = target.ItemId % 1_000_000u;
        // Zero means there is no real item, so no entry is added.
        if (itemId == 0) return;
        // Skip non-equipables (catalysts, cards, materia, tools): nothing here ever
        // moves them, so a toggle would be a dead menu entry.
        if (EquipSlotExtensions.FromEquipSlotCategory(Sheets.EquipSlotCategory(itemId)) is null) return;

        // The label is chosen when the menu opens; Toggle reads the set again on click, so it acts
        // on the current state.
        var allowed = cfg.AllowlistItemIds.Contains(itemId);
        args.AddMenuItem(new MenuItem {
            Name = allowed ? "Remove from InventoryCleaner allowlist" : "Add to InventoryCleaner allowlist",
            PrefixChar = 'C',
            PrefixColor = 541,
            OnClicked = _ => Toggle(itemId),
        });
    }

    private void Toggle(uint itemId) {
        var rawName = Sheets.Name(itemId);
        // An empty sheet name falls back to the id, so the chat line never reads blank.
        var name = rawName.Length > 0 ? rawName : $"item {itemId}";
        // Remove returns false when the id is absent, so one call both tests membership and
        // toggles.
        if (cfg.AllowlistItemIds.Remove(itemId)) {
            Plugin.ChatGui.Print($"[InventoryCleaner] Removed {name} from the allowlist.");
        } else {
            cfg.AllowlistItemIds.Add(itemId);
            Plugin.ChatGui.Print($"[InventoryCleaner] Added {name} to the allowlist (never moved).");
        }
        // Saved after every toggle, so a change lasts even if the plugin unloads before any other
        // save.
        cfg.Save();
    }
}
