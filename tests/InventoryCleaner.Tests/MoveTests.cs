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
        var plan = s.Run("/inventorycleaner", "frame", "click Plan clean", "frame 2");
        Assert.Contains("(3 to move) (6 staying)", plan);
        Assert.Contains("Tank Helm | 600 | equipped", plan);
        Assert.Contains("Healer Ring | 600 | in gearset 'White Mage'", plan);
        Assert.Contains("| 610 | ilvl 610 > Paladin's 600 for Hands", plan);
        Assert.Contains("Old Tank Breeches | 500 | ilvl 500: not an upgrade for any gearset using Legs", plan);
        Assert.Contains("Leather Bracelet | 400 | no gearset uses this slot", plan);

        var done = s.Run("click ##Clean", "frame 10");
        Assert.Contains("(3 moved) (6 stayed)", done);
        Assert.Equal(10034u, s.Game.ItemAt(InventoryType.Inventory1, 9));
        Assert.Equal(0u, s.Game.ItemAt(InventoryType.ArmoryLegs, 0));
        Assert.Equal(10022u, s.Game.ItemAt(InventoryType.ArmoryHead, 0));
    }
}
