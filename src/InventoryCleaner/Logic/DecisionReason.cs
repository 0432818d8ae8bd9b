namespace InventoryCleaner.Logic;

/// <summary>Why an item was given its MovePlan target ("Kept because..." / "Moved because...").</summary>
internal enum DecisionReason
{
    /// <summary>Kept, Allowlist — the item is on the allowlist.</summary>
    Kept_Allowlist,
    /// <summary>Kept, Equipped — the item is worn right now.</summary>
    Kept_Equipped,
    /// <summary>Kept, GearsetRef — a gearset uses the item in this slot.</summary>
    Kept_GearsetRef,
    /// <summary>Kept, Upgrade — beats a gearset's item level for the slot by more than the margin.</summary>
    Kept_Upgrade,

    /// <summary>Moved, NoGearsetRef — no gearset uses this slot.</summary>
    Moved_NoGearsetRef,
    /// <summary>Moved, Duplicate — lower ilvl than the already-equipped item.</summary>
    Moved_Duplicate,
    /// <summary>Moved, AllClasses — an upgrade, but every combat job can wear it.</summary>
    Moved_AllClasses,
    /// <summary>Moved, LowerIlvl — a gearset uses the slot, but the item is an upgrade for none of them.</summary>
    Moved_LowerIlvl,
    /// <summary>Moved, ReverseGearsetRef — bag gear a gearset uses, going back to its armoury rack.</summary>
    Moved_ReverseGearsetRef,
}
