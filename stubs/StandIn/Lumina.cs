// Stand-in for Lumina, the game's data sheets: the rows come from the stand-in game's data (StandIn.GameState).
using StandIn;

namespace Lumina.Excel
{
    public sealed class ExcelSheet<T> where T : struct
    {
        public T? GetRowOrDefault(uint rowId) => GameState.Current?.Row<T>(rowId);
    }

    /// <summary>A reference to a row of another sheet, by its id.</summary>
    public readonly record struct RowRef(uint RowId);

    public readonly record struct RowRef<T>(uint RowId) where T : struct
    {
        public T? ValueNullable => GameState.Current?.Row<T>(RowId);
    }
}

namespace Lumina.Excel.Sheets
{
    public struct Item
    {
        public uint RowId { get; init; }
        public string Name { get; init; }
        public ushort Icon { get; init; }
        public RowRef LevelItem { get; init; }
        public byte LevelEquip { get; init; }
        public byte Rarity { get; init; }
        public RowRef EquipSlotCategory { get; init; }
        public RowRef<ClassJobCategory> ClassJobCategory { get; init; }
        public bool IsIndisposable { get; init; }
        public bool IsUnique { get; init; }
        public bool IsUntradable { get; init; }
    }

    public struct UIColor
    {
        public uint RowId { get; init; }
        /// <summary>The dark-theme colour, 0xRRGGBBAA.</summary>
        public uint Dark { get; init; }
    }

    public struct ClassJob
    {
        public uint RowId { get; init; }
        public string Abbreviation { get; init; }
        public string Name { get; init; }
    }

    /// <summary>One flag a job: whether the category lets that job wear the item.</summary>
    public struct ClassJobCategory
    {
        public uint RowId;
        public bool GLA, PGL, MRD, LNC, ARC, CNJ, THM, CRP, BSM, ARM, GSM, LTW, WVR, ALC, CUL, MIN, BTN, FSH,
            PLD, MNK, WAR, DRG, BRD, WHM, BLM, ACN, SMN, SCH, ROG, NIN, MCH, DRK, AST, SAM, RDM, BLU,
            GNB, DNC, RPR, SGE, VPR, PCT;
    }
}
