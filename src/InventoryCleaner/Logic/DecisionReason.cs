namespace InventoryCleaner.Logic;

/// <summary>Why an item was given its MovePlan target ("Kept because..." / "Moved because...").</summary>
internal enum DecisionReason
{
    /// <summary>Exempt — auto-managed by an action or an action-less profile.</summary>
    Kept_Allowlist,
    /// <summary>Kept, equipped — equipped on some job ≥ item's ilvl, so it stays.</summary>
    Kept_Equipped,
    /// <summary>Kept, GearsetRef — part of a complete gearset kit selected for the armoury, so it stays.</summary>
    Kept_GearsetRef,
    /// <summary>Kept, Upgrade — the here-equipped item doesn't strictly win, so it stays equipped (no swap).</summary>
    Kept_Upgrade,

    /// <summary>Moved, NoGearsetRef — equippable but kit capacity went to other sets.</summary>
    Moved_NoGearsetRef,
    /// <summary>Moved, Duplicate — lower ilvl than the already-equipped item.</summary>
    Moved_Duplicate,
    /// <summary>Moved, AllClasses — fits every job and is already on another job.</summary>
    Moved_AllClasses,
    /// <summary>Moved, LowerIlvl — off-job gear an enabled job wears at a higher ilvl.</summary>
    Moved_LowerIlvl,
    /// <summary>Moved, ReverseGearsetRef — armoury surplus past capacity; lowest-priority set goes back to balance.</summary>
    Moved_ReverseGearsetRef,
}
