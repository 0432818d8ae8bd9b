/*
 * Tests the plug-in's commands, settings window, context-menu allowlist and discard flow through a
 * Session, checking the printed frames, the saved config file and the game's slots. The discard
 * tests go from marking cells in the picker, through confirming, to the queue destroying items
 * over later frames. The last tests feed the discard queue directly to check the refusals it makes
 * by itself.
 */
using FFXIVClientStructs.FFXIV.Client.Game;
using FFXIVClientStructs.FFXIV.Client.UI.Agent;
using InventoryCleaner.Game;

namespace InventoryCleaner.Tests;

public class PluginTests
{
    [Fact]
    public void TheCommandOpensAndClosesTheWindowAndOpensDiscard()
    {
        using var s = new Session();
        Assert.Contains("== InventoryCleaner", s.Run("/inventorycleaner", "frame"));
        // Running the same command a second time closes the window again.
        Assert.DoesNotContain("== InventoryCleaner", s.Run("/inventorycleaner", "frame"));
        Assert.Contains("(4 eligible) (2 withheld)", s.Run("/inventorycleaner discard", "frame"));
    }

    [Fact]
    public void ASettingChangedInTheSettingsWindowIsSavedAndChangesTheNextPlan()
    {
        using var s = new Session();
        Assert.Contains("== InventoryCleaner settings", s.Run("/inventorycleaner", "frame", "click ##Settings", "frame 2"));

        // A single frame after the clicks is enough for the changed settings to reach the config
        // file, where the paladin toggle is stored as job id 19.
        s.Run("click Move gear for slots no gearset uses", "click PLD · paladin", "frame");
        Assert.Contains("\"MoveNoGearsetRef\": false", s.ConfigFile);
        Assert.Matches("\"DisabledUpgradeJobs\": \\[\\s*19\\s*\\]", s.ConfigFile);
        var plan = s.Run("click Plan clean", "frame 2");
        // With no-gearset moves switched off, the bracelet that was moving for that reason drops
        // out of the plan.
        Assert.DoesNotContain("Leather Bracelet", plan);
        // With paladin switched off, the 610 gauntlets are no longer measured against Paladin's
        // 600 and count as no upgrade.
        Assert.Contains("| 610 | ilvl 610: not an upgrade for any gearset using Hands", plan);
    }

    [Fact]
    public void TheMenuEntryTogglesGearOnTheAllowlistAndThePlanKeepsIt()
    {
        using var s = new Session();
        Assert.Equal("Add to InventoryCleaner allowlist", s.Run("menu ArmoryLegs 0"));
        Assert.Equal("chat: [InventoryCleaner] Added Old Tank Breeches to the allowlist (never moved).",
            s.Run("pick Add to InventoryCleaner allowlist"));
        // The allowlist is saved in the config file as item ids.
        Assert.Contains("10032", s.ConfigFile);
        Assert.Contains("Old Tank Breeches | 500 | allowlist", s.Run("/inventorycleaner", "frame", "click Plan clean", "frame 2"));

        Assert.Contains("Removed Old Tank Breeches", s.Run("menu ArmoryLegs 0", "pick Remove from InventoryCleaner allowlist"));
        Assert.DoesNotContain("10032", s.ConfigFile);
        // High quality gear is listed under its plain id; anything that is not gear gets no entry.
        s.Run("menu ArmoryHands 1", "pick Add to InventoryCleaner allowlist");
        Assert.Contains("10031", s.ConfigFile);
        Assert.DoesNotContain("1010031", s.ConfigFile);
        Assert.Equal("(no entries)", s.Run("menu Inventory1 8"));
    }

    [Fact]
    public void DiscardDestroysTheMarkedItemsAndCountsThem()
    {
        using var s = new Session();
        // Each "N/##cell" click marks the picker cell with that index, here slots 2 and 3 of the
        // first bag.
        var picker = s.Run("/inventorycleaner discard", "frame", "click 2/##cell", "click 3/##cell", "frame 2");
        Assert.Contains("(2 marked)", picker);

        // Straight after confirming, the queue has handled none of the two, because it does its
        // work over the frames that follow.
        Assert.Contains("0 of 2 handled", s.Run("click Discard 2", "frame 2", "click Destroy them", "frame 2"));
        Assert.Contains("(2 destroyed)", s.Run("frame 120"));
        Assert.Equal(0u, s.Game.ItemAt(InventoryType.Inventory1, 2));
        Assert.Equal(0u, s.Game.ItemAt(InventoryType.Inventory1, 3));
        // The unmarked neighbour in slot 4 is left alone.
        Assert.Equal(10043u, s.Game.ItemAt(InventoryType.Inventory1, 4));
    }

    [Fact]
    public void MarkSkipsFullSpiritbondAndOnlyWhiteSkipsGearWorthSeals()
    {
        using var s = new Session();
        s.Run("/inventorycleaner discard", "frame", "set ###InventoryCleanerIlvlCutoff 300", "frame");
        // "Only white" leaves fewer marked than "Mark", since it also skips gear that is worth
        // seals.
        Assert.Contains("(1 marked)", s.Run("click Only white", "frame 2"));
        Assert.Contains("(3 marked)", s.Run("click Mark", "frame 2"));
    }

    [Fact]
    public void ADiscardSkipsASlotThatChangedSincePlanning()
    {
        using var s = new Session();
        s.Run("/inventorycleaner discard", "frame", "click 2/##cell", "frame", "click Discard 1", "frame 2");
        // After planning, slot 2 gets a different item, so the queue finds a mismatch and skips
        // the slot rather than destroying the new item.
        s.Game.Place(InventoryType.Inventory1, 2, 10042);

        Assert.Contains("(0 destroyed) (1 skipped)", s.Run("click Destroy them", "frame 10"));
        Assert.Equal(10042u, s.Game.ItemAt(InventoryType.Inventory1, 2));
    }

    [Fact]
    public void TheDiscardQueueRefusesProtectedItems()
    {
        using var s = new Session();
        // The item is read straight from the bags so that it reaches the queue without passing
        // through the planner's withholding.
        var ultimate = InventoryReader.MainInventoryItems().Single(i => i.ItemId == 10045);

        s.Plugin.DiscardQueue.Enqueue([ultimate]);
        var output = s.Run("frame 5");
        Assert.Contains("warning: Refusing to discard Ultimate Sword of Trials: Ultimate raid weapon.", output);
        // The queue refuses the protected item on its own, warns, counts it as skipped and leaves
        // it in its slot.
        Assert.Equal(1, s.Plugin.DiscardQueue.Skipped);
        Assert.Equal(10045u, s.Game.ItemAt(InventoryType.Inventory1, 6));
    }

    [Fact]
    public unsafe void TheDiscardQueueStopsWhenAConfirmationIsAlreadyOpen()
    {
        using var s = new Session();
        var hat = InventoryReader.MainInventoryItems().Single(i => i.ItemId == 10041);
        // A discard confirmation for slot 4 is opened through the game's agent before the queue
        // starts; the unsafe context is needed for the pointer it returns.
        AgentInventoryContext.Instance()->DiscardItem(null, InventoryType.Inventory1, 4, 0);

        s.Plugin.DiscardQueue.Enqueue([hat]);
        Assert.Contains("chat: [InventoryCleaner] A discard confirmation is already open; aborting.", s.Run("frame 2"));
        Assert.False(s.Plugin.DiscardQueue.IsRunning);
        Assert.Equal(10041u, s.Game.ItemAt(InventoryType.Inventory1, 2));
        // The open dialog belongs to the boots in slot 4, not to the queued hat.
        Assert.Contains("open dialog: Discard Ironworks Boots?", s.Run("state"));
    }
}
