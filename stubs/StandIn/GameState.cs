// Stand-in game: the one state behind every stand-in in this folder. It holds the data sheets' rows, the
// containers and their slots, the saved gearsets and the open confirmation dialogs, keeps the structs that the
// plug-in reads through pointers in native memory, and loads from a JSON file (stubs/sample-game.json) or is
// built in code by a test.
using System.Runtime.InteropServices;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;
using FFXIVClientStructs.FFXIV.Client.Game;
using FFXIVClientStructs.FFXIV.Client.UI.Agent;
using FFXIVClientStructs.FFXIV.Client.UI.Misc;
using FFXIVClientStructs.FFXIV.Component.GUI;
using Lumina.Excel.Sheets;

namespace StandIn;

/// <summary>One filled slot as the game file lists it; Spiritbond is in percent.</summary>
public sealed record SlotData(InventoryType Container, int Slot, uint ItemId, bool Hq = false, int Spiritbond = 0);

/// <summary>One saved gearset: 14 item ids in equip-slot order (0 = unset; HQ ids carry the 1,000,000 offset).</summary>
public sealed record GearsetData(byte Id, string Name, byte ClassJob, uint[] Items);

public sealed unsafe class GameState
{
    private static readonly JsonSerializerOptions Json = new()
    {
        PropertyNameCaseInsensitive = true,
        IncludeFields = true,
        Converters = { new JsonStringEnumConverter() },
    };

    public static GameState? Current { get; private set; }

    public List<Item> Items { get; set; } = [];
    public List<ClassJob> ClassJobs { get; set; } = [];
    public List<ClassJobCategory> ClassJobCategories { get; set; } = [];
    public List<UIColor> UIColors { get; set; } = [];
    /// <summary>Each container that exists, with its number of slots.</summary>
    public Dictionary<InventoryType, int> Containers { get; set; } = [];
    public List<SlotData> Slots { get; set; } = [];
    public List<GearsetData> Gearsets { get; set; } = [];

    private readonly Dictionary<Type, Dictionary<uint, object>> rows = [];
    private readonly Dictionary<InventoryType, nint> containers = [];
    private readonly List<(nint Addon, InventoryType Type, int Slot, uint ItemId)> dialogs = [];
    private int nextAddonId;

    internal InventoryManager* Manager { get; private set; }
    internal AgentInventoryContext* Agent { get; private set; }
    internal RaptureGearsetModule* GearsetModule { get; private set; }

    public static GameState Load(string path) => Read(path).Start();

    /// <summary>Reads a game file without starting it, so a test can change it first.</summary>
    public static GameState Read(string path) => JsonSerializer.Deserialize<GameState>(File.ReadAllText(path), Json)!;

    /// <summary>Lays the data out in native memory and makes this the running game.</summary>
    public GameState Start()
    {
        rows[typeof(Item)] = Items.ToDictionary(r => r.RowId, r => (object)r);
        rows[typeof(ClassJob)] = ClassJobs.ToDictionary(r => r.RowId, r => (object)r);
        rows[typeof(ClassJobCategory)] = ClassJobCategories.ToDictionary(r => r.RowId, r => (object)r);
        rows[typeof(UIColor)] = UIColors.ToDictionary(r => r.RowId, r => (object)r);

        Manager = (InventoryManager*)NativeMemory.AllocZeroed((nuint)sizeof(InventoryManager));
        Agent = (AgentInventoryContext*)NativeMemory.AllocZeroed((nuint)sizeof(AgentInventoryContext));
        GearsetModule = (RaptureGearsetModule*)NativeMemory.AllocZeroed((nuint)sizeof(RaptureGearsetModule));

        foreach (var (type, size) in Containers)
        {
            var c = (InventoryContainer*)NativeMemory.AllocZeroed((nuint)sizeof(InventoryContainer));
            c->Items = (FFXIVClientStructs.FFXIV.Client.Game.InventoryItem*)NativeMemory.AllocZeroed(
                (nuint)(size * sizeof(FFXIVClientStructs.FFXIV.Client.Game.InventoryItem)));
            c->Size = size;
            for (var i = 0; i < size; i++) (c->Items[i].Container, c->Items[i].Slot) = (type, (short)i);
            containers[type] = (nint)c;
        }
        foreach (var s in Slots) Place(s.Container, s.Slot, s.ItemId, s.Hq, s.Spiritbond);

        foreach (var g in Gearsets)
        {
            ref var entry = ref GearsetModule->Entries[g.Id];
            entry.Id = g.Id;
            entry.ClassJob = g.ClassJob;
            entry.Flags = RaptureGearsetModule.GearsetFlag.Exists;
            entry.NameString = g.Name;
            for (var i = 0; i < g.Items.Length && i < entry.Items.Length; i++) entry.Items[i].ItemId = g.Items[i];
        }

        Current = this;
        return this;
    }

    public T? Row<T>(uint rowId) where T : struct
        => rows.TryGetValue(typeof(T), out var table) && table.TryGetValue(rowId, out var row) ? (T)row : null;

    public string ItemName(uint itemId) => Row<Item>(itemId % 1_000_000u)?.Name ?? $"item {itemId}";

    internal InventoryContainer* Container(InventoryType type)
        => containers.TryGetValue(type, out var c) ? (InventoryContainer*)c : null;

    /// <summary>Puts an item in a slot (item 0 empties it). Spiritbond is in percent.</summary>
    public void Place(InventoryType type, int slot, uint itemId, bool hq = false, int spiritbond = 0)
    {
        var c = Container(type);
        if (c == null || slot < 0 || slot >= c->Size) throw new ArgumentException($"{type} has no slot {slot}");
        var item = c->Items + slot;
        item->ItemId = itemId;
        item->HighQuality = itemId != 0 && hq;
        item->SpiritbondOrCollectability = (ushort)(itemId == 0 ? 0 : spiritbond * 100);
    }

    public uint ItemAt(InventoryType type, int slot)
    {
        var c = Container(type);
        return c == null || slot < 0 || slot >= c->Size ? 0 : c->Items[slot].ItemId;
    }

    /// <summary>Whether the slot's item is high quality.</summary>
    public bool HqAt(InventoryType type, int slot) => ItemAt(type, slot) != 0 && Container(type)->Items[slot].HighQuality;

    internal void OpenDiscardDialog(InventoryType type, int slot)
    {
        var itemId = ItemAt(type, slot);
        if (itemId == 0) return;
        var addon = (AtkUnitBase*)NativeMemory.AllocZeroed((nuint)sizeof(AtkUnitBase));
        addon->Id = ++nextAddonId;
        addon->IsVisible = true;
        dialogs.Add(((nint)addon, type, slot, itemId));
    }

    /// <summary>The index-th open instance (from 1) of the named addon, or 0.</summary>
    internal nint Addon(string name, int index)
        => name == "SelectYesno" && index >= 1 && index <= dialogs.Count ? dialogs[index - 1].Addon : 0;

    internal string DialogText(AtkUnitBase* addon)
    {
        var d = dialogs.Find(x => x.Addon == (nint)addon);
        return d.Addon == 0 ? string.Empty : $"Discard {ItemName(d.ItemId)}?";
    }

    /// <summary>Answers a dialog and closes it; Yes discards the item the dialog names.</summary>
    internal void Answer(AtkUnitBase* addon, bool yes)
    {
        var i = dialogs.FindIndex(x => x.Addon == (nint)addon);
        if (i < 0) return;
        var d = dialogs[i];
        dialogs.RemoveAt(i);
        if (yes && ItemAt(d.Type, d.Slot) == d.ItemId) Place(d.Type, d.Slot, 0);
        NativeMemory.Free(addon);
    }

    /// <summary>The inventory, container by container, one filled slot a line.</summary>
    public string Describe()
    {
        var sb = new StringBuilder();
        foreach (var (type, c) in containers.OrderBy(kv => kv.Key))
        {
            var inv = (InventoryContainer*)c;
            var used = 0;
            var lines = new StringBuilder();
            for (var i = 0; i < inv->Size; i++)
            {
                var it = inv->Items[i];
                if (it.ItemId == 0) continue;
                used++;
                lines.Append($"  {i}: {it.ItemId} {ItemName(it.ItemId)}{(it.HighQuality ? " HQ" : "")}")
                    .AppendLine(it.SpiritbondOrCollectability > 0 ? $" spiritbond {it.SpiritbondOrCollectability / 100}%" : "");
            }
            sb.AppendLine($"{type}: {used}/{inv->Size}").Append(lines);
        }
        foreach (var d in dialogs) sb.AppendLine($"open dialog: Discard {ItemName(d.ItemId)}?");
        return sb.ToString();
    }
}
