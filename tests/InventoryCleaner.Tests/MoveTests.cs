/*
 * Drives the move flows end to end through a Session: each test opens the main window with the
 * command, clicks buttons by label, runs frames so the plan is drawn and queued moves are carried
 * out, then checks the printed counts and the game's slots. Clean takes armoury gear into the bags
 * and restock takes gearset gear from the bags back into its rack. The later tests change the game
 * between planning and running to cover moves that fail or stop.
 */
using FFXIVClientStructs.FFXIV.Client.Game;

namespace InventoryCleaner.Tests;

public class MoveTests
{
    [Fact]
    public void StartShowsFreeBagSlotsAndRacks()
    {
        using var s = new Session();
        var frame = s.Run("/inventorycleaner", "frame");
        Assert.Contains("(131 bag slots free)", frame);
        Assert.Contains("Head | 2/35", frame);
        Assert.Contains("(9 of 400 armoury slots used) (2 gearsets)", frame);
    }

    [Fact]
    public void CleanMovesWhatNoGearsetNeedsIntoTheBags()
    {
        using var s = new Session();
        // A frame has to run after each click before the window's output shows the result of that
        // click.
        var plan = s.Run("/inventorycleaner", "frame", "click Plan clean", "frame 2");
        // The 3 moving and 6 staying add up to the 9 used armoury slots reported by the start
        // screen.
        Assert.Contains("(3 to move) (6 staying)", plan);
        Assert.Contains("Tank Helm | 600 | equipped", plan);
        Assert.Contains("Healer Ring | 600 | in gearset 'White Mage'", plan);
        Assert.Contains("| 610 | ilvl 610 > Paladin's 600 for Hands", plan);
        Assert.Contains("Old Tank Breeches | 500 | ilvl 500: not an upgrade for any gearset using Legs", plan);
        Assert.Contains("Leather Bracelet | 400 | no gearset uses this slot", plan);

        // "##Clean" picks the button by its ImGui id, which tells it apart from the "Plan clean"
        // button, and ten frames leave room for all three queued moves to finish.
        var done = s.Run("click ##Clean", "frame 10");
        Assert.Contains("(3 moved) (6 stayed)", done);
        Assert.Equal(10034u, s.Game.ItemAt(InventoryType.Inventory1, 9));
        Assert.Equal(0u, s.Game.ItemAt(InventoryType.ArmoryLegs, 0));
        // The head rack's first slot still holds its item because that item is among those that
        // stay.
        Assert.Equal(10022u, s.Game.ItemAt(InventoryType.ArmoryHead, 0));
    }

    [Fact]
    public void RestockPutsGearsetGearFromTheBagsBackIntoItsRack()
    {
        using var s = new Session();
        var plan = s.Run("/inventorycleaner", "frame", "click Restock", "frame 2", "click Plan restock", "frame 2");
        Assert.Contains("(2 to move)", plan);
        Assert.Contains("Healer Robe | 600 | reverse: in gearset 'White Mage'", plan);

        Assert.Contains("(2 moved)", s.Run("click ##Restock", "frame 8"));
        Assert.Equal(10023u, s.Game.ItemAt(InventoryType.ArmoryBody, 0));
        Assert.Equal(10025u, s.Game.ItemAt(InventoryType.ArmoryFeets, 0));
        Assert.Equal(0u, s.Game.ItemAt(InventoryType.Inventory1, 0));
    }

    [Fact]
    public void AnItemMovedAwaySincePlanningFailsQuietly()
    {
        using var s = new Session();
        s.Run("/inventorycleaner", "frame", "click Plan clean", "frame 2");
        // The planned breeches are shifted from slot 0 to slot 1 after planning, so the queued
        // move no longer finds its item where the plan recorded it.
        s.Game.Place(InventoryType.ArmoryLegs, 0, 0);
        s.Game.Place(InventoryType.ArmoryLegs, 1, 10032);

        var done = s.Run("click ##Clean", "frame 10");
        // That move is counted as failed without any chat message, and the other two still go
        // through.
        Assert.Contains("(2 moved) (6 stayed) (1 failed)", done);
        Assert.DoesNotContain("chat:", done);
        Assert.Equal(10032u, s.Game.ItemAt(InventoryType.ArmoryLegs, 1));
    }

    [Fact]
    public void ACleanStopsWhenTheBagsAreFull()
    {
        using var s = new Session();
        // Three bags are filled outright and the fourth keeps one slot free, so only one of the
        // three planned moves can fit.
        foreach (var bag in new[] { InventoryType.Inventory1, InventoryType.Inventory2, InventoryType.Inventory3 })
            s.Fill(bag, 35, 10051);
        s.Fill(InventoryType.Inventory4, 35, 10051, leaveFree: 1);

        var plan = s.Run("/inventorycleaner", "frame", "click Plan clean", "frame 2");
        Assert.Contains("(3 to move) (6 staying) (2 will not fit)", plan);

        var done = s.Run("click ##Clean", "frame 10");
        Assert.Contains("(1 moved) (6 stayed)", done);
        Assert.Contains("chat: Destination container is full; the run stopped with 2 move(s) left.", done);
        // The run stops at the first move that hits a full bag, so the wrist item, one of the two
        // left over, stays in its rack.
        Assert.Equal(10033u, s.Game.ItemAt(InventoryType.ArmoryWrist, 0));
    }

    [Fact]
    public void ARestockIntoAFullRackFailsAndTheRunGoesOn()
    {
        using var s = new Session();
        // A full body rack makes the robe's restock fail, yet unlike a full bag during a clean,
        // the run carries on and the feet item is still moved.
        s.Fill(InventoryType.ArmoryBody, 35, 10004);

        var done = s.Run("/inventorycleaner", "frame", "click Restock", "frame 2", "click Plan restock", "frame 2",
            "click ##Restock", "frame 8");
        Assert.Contains("(1 moved) (1 failed)", done);
        Assert.Equal(10023u, s.Game.ItemAt(InventoryType.Inventory1, 0));
        Assert.Equal(10025u, s.Game.ItemAt(InventoryType.ArmoryFeets, 0));
    }
}
