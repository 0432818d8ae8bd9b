/*
 * Calls the planners directly with hand-built Configuration values and reads their reasons, inside
 * a Session so the sample game and its data are loaded. Some tests first add items, slots or
 * gearset changes to the game before it starts.
 */
using InventoryCleaner.Logic;
using Lumina.Excel;
using Lumina.Excel.Sheets;

namespace InventoryCleaner.Tests;

public class RuleTests
{
    /// <summary>
    /// Single makes the test fail if no planned item has the name, or if more than one does.
    /// </summary>
    private static string Why(List<MovePlan> plans, string name) => plans.Single(p => p.Item.Name == name).WhyText;

    [Fact]
    public void AnUpgradeMustBeatTheMarginForAJobThatIsNotSwitchedOff()
    {
        using var s = new Session();
        // 610 against Paladin's 600 is a gain of 10, which beats a margin of 9.
        Assert.Equal("ilvl 610 > Paladin's 600 for Hands", Why(CleanPlanner.Plan(new Configuration { UpgradeMarginIlvl = 9 }), "Crafted Tank Gauntlets"));

        var lower = "ilvl 610: not an upgrade for any gearset using Hands";
        // With a margin of 10 the same gain of 10 no longer beats it, so an upgrade needs more
        // than the margin.
        Assert.Equal(lower, Why(CleanPlanner.Plan(new Configuration { UpgradeMarginIlvl = 10 }), "Crafted Tank Gauntlets"));
        // Switching off job 19 takes Paladin's gearset out of the comparison, with the same result
        // as the larger margin.
        Assert.Equal(lower, Why(CleanPlanner.Plan(new Configuration { DisabledUpgradeJobs = [19] }), "Crafted Tank Gauntlets"));
    }

    [Fact]
    public void ACopyOfEitherWornRingStaysAsEquipped()
    {
        // A second copy of the worn tank ring is put in rack slot 2; it stays as equipped even
        // with keeping gearset gear switched off.
        using var s = new Session(game => game.Slots.Add(new(FFXIVClientStructs.FFXIV.Client.Game.InventoryType.ArmoryRings, 2, 10011)));
        Assert.Equal("equipped", Why(CleanPlanner.Plan(new Configuration { KeepGearsetRef = false }), "Tank Ring"));
    }

    [Fact]
    public void AnUpgradeEveryCombatJobCanWearMovesWhenThatIsSwitchedOn()
    {
        using var s = new Session(game =>
        {
            game.Items.Add(new Item
            {
                RowId = 10061, Name = "Gilded Bracelet", LevelItem = new(610), Rarity = 2,
                EquipSlotCategory = new(11), ClassJobCategory = new RowRef<ClassJobCategory>(4),
            });
            game.Slots.Add(new(FFXIVClientStructs.FFXIV.Client.Game.InventoryType.ArmoryWrist, 1, 10061));
            // Gearset 0's wrist entry is set to a 400 bracelet, so the new 610 bracelet counts as
            // an upgrade for Paladin.
            game.Gearsets[0].Items[10] = 10033;
        });

        var kept = CleanPlanner.Plan(new Configuration()).Single(p => p.Item.ItemId == 10061);
        Assert.Equal(DecisionReason.Kept_Upgrade, kept.Reason);
        // The bracelet is kept as an upgrade by default and moved only when MoveAllClassesGear is
        // on, because its job category lets any combat job wear it.
        var moved = CleanPlanner.Plan(new Configuration { MoveAllClassesGear = true }).Single(p => p.Item.ItemId == 10061);
        Assert.Equal(DecisionReason.Moved_AllClasses, moved.Reason);
        Assert.Equal("ilvl 610 beats Paladin's 400, but any combat job can wear it", moved.WhyText);
    }

    [Fact]
    public void DiscardWithholdsProtectedGearAndSparesWhatIsReferenced()
    {
        using var s = new Session(game =>
        {
            game.Items.Add(new Item
            {
                RowId = 10062, Name = "Relic Blade", LevelItem = new(640), Rarity = 4, IsUnique = true, IsUntradable = true,
                EquipSlotCategory = new(1), ClassJobCategory = new RowRef<ClassJobCategory>(2),
            });
            // A unique, untradable weapon is added to the second bag to produce the third withheld
            // reason.
            game.Slots.Add(new(FFXIVClientStructs.FFXIV.Client.Game.InventoryType.Inventory2, 0, 10062));
        });

        // Allowlisting 10041 removes it from the candidates, leaving three discardable where the
        // discard window's default count is four.
        var candidates = DiscardPlanner.Build(new Configuration { AllowlistItemIds = [10041] });
        Assert.Equal(["Ultimate raid weapon", "the game does not allow discarding this", "unique untradable weapon"],
            candidates.Withheld.Select(w => w.Reason));
        Assert.Equal(["Hempen Gloves", "Rusted Greaves", "Ironworks Boots"], candidates.Discardable.Select(i => i.Name));
    }
}
