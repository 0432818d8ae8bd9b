/*
 * Draws the plugin's main window with three tabs: Clean and Restock plan gear moves between the
 * Armoury Chest and the bags, and Discard destroys chosen leftover gear. Clean and Restock share
 * one state machine (Idle, Previewing, Running, Done). A planner's output is parked on the plugin
 * as the pending preview, the non-kept plans go to the plugin's MoveQueue, and each frame polls
 * that queue to move on to Done. Discard keeps its own state: a candidate list from
 * DiscardPlanner, marks keyed by container and slot, a two-click arm and confirm, and a summary
 * read off the DiscardQueue once it stops. All of it is redrawn every frame from fields that
 * persist between frames.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;
using Dalamud.Bindings.ImGui;
using Dalamud.Game.Text;
using Dalamud.Interface;
using Dalamud.Interface.Utility.Raii;
using Dalamud.Interface.Windowing;
using FFXIVClientStructs.FFXIV.Client.Game;
using InventoryCleaner.Execution;
using InventoryCleaner.Game;
using InventoryCleaner.Logic;
using InventoryCleaner.Models;
using BelnoNex.Inventory;
using BelnoNex.UI;
using InventoryItem = InventoryCleaner.Models.InventoryItem;

namespace InventoryCleaner.Windows;

/// <summary>
/// Everything here runs inside Draw, once per frame, so any state the screens need between frames
/// lives in the fields below rather than in locals.
/// </summary>
public class MainWindow : Window, IDisposable
{
    // Ordinals track the tab order below.
    private enum Mode { Clean, Reverse, Discard }
    /// <summary>
    /// Only Clean and Restock use this; switching tabs never resets it, so leaving during a run and
    /// coming back shows the run or its result.
    /// </summary>
    private enum UiState { Idle, Previewing, Running, Done }

    private readonly Plugin plugin;
    private readonly Configuration cfg;

    /// <summary>
    /// modeIndex is only ever assigned from Mode values, so the cast stays inside the enum.
    /// </summary>
    private Mode CurrentMode => (Mode)modeIndex;

    // Icon width tracks the text size.
    private static float RowIconSize => ImGui.GetTextLineHeight() * 1.6f;

    // Everything below a table's ScrollY, so the rows above always get a
    // definite height to scroll within.
    private static float FooterHeight => ImGui.GetFrameHeightWithSpacing() + Theme.Unit * 3f;
    /// <summary>
    /// Moves to Previewing in BuildPreview, to Running on confirm, and to Done when Draw sees the
    /// MoveQueue stop.
    /// </summary>
    private UiState state = UiState.Idle;

    /// <summary>
    /// Defaults to 0, so the window first opens on the Clean tab.
    /// </summary>
    private int modeIndex;

    // Result of the last enqueued run.
    private int lastRunMoved;
    /// <summary>
    /// Copied from the queue in TransitionToDone, so the Done screen keeps its numbers even after
    /// the queue moves on.
    /// </summary>
    private int lastRunFailed;
    /// <summary>
    /// Set at confirm time from the preview, since kept plans are never handed to the queue and it
    /// cannot count them.
    /// </summary>
    private int lastRunKept;

    // Preview-only per container (used, total). A move lands in a different
    // container than it leaves, so the live bags cannot stand in for it.
    private Dictionary<InventoryType, (int Used, int Total)> previewUsage = new();

    /// <summary>
    /// Replaced wholesale by RefreshDiscardCandidates; the picker, grid and StartDiscard all read
    /// from this list.
    /// </summary>
    private List<InventoryItem> discardCandidates = new();
    private List<ProtectedItem> discardWithheld = new();
    /// <summary>
    /// Marks are slot positions rather than item ids, so two copies of the same item can be marked
    /// separately; StartDiscard matches them back against the current candidates.
    /// </summary>
    private readonly HashSet<(InventoryType, int)> discardSelection = new();
    /// <summary>
    /// Clamped to zero or more in the picker; starting at 0, Mark only catches items at ilvl 0
    /// until the player raises it.
    /// </summary>
    private int discardIlvlCutoff;

    // A destroy applies on the first click, so it asks once before committing.
    private bool discardArmed;
    /// <summary>
    /// Set by StartDiscard and cleared on the first frame DrawDiscard sees the queue idle, so the
    /// summary is captured once per run rather than on every idle frame.
    /// </summary>
    private bool discardRunActive;
    /// <summary>
    /// Null shows the picker, a value shows the result screen.
    /// </summary>
    private (int Done, int Failed, int Skipped)? discardSummary;

    /// <summary>
    /// Text after ### is the ImGui window ID, so the visible title can change without losing the
    /// window's saved position and size.
    /// </summary>
    public MainWindow(Plugin plugin, Configuration configuration)
        : base("InventoryCleaner###InventoryCleanerMain")
    {
        this.plugin = plugin;
        cfg = configuration;
        SizeConstraints = new WindowSizeConstraints
        {
            MinimumSize = new Vector2(460, 380),
            MaximumSize = new Vector2(1100, 1400),
        };
    }

    public void Dispose() { }

    /// <summary>
    /// Rescans before showing, so the list reflects the bags as they are now, including space freed
    /// by a move run that just ended.
    /// </summary>
    public void OpenDiscard()
    {
        modeIndex = (int)Mode.Discard;
        RefreshDiscardCandidates();
        IsOpen = true;
    }

    /// <summary>
    /// Title bar and tabs draw first on every tab, and Discard returns before the move-state poll,
    /// so a move run that ends while Discard is shown is only marked Done once a move tab is drawn
    /// again.
    /// </summary>
    public override void Draw()
    {
        DrawTitleBar();
        DrawTabs();

        if (CurrentMode == Mode.Discard)
        {
            DrawDiscard();
            return;
        }

        // Checked before the switch, so the frame on which the queue stops already draws the Done
        // screen rather than one more Running frame.
        if (state == UiState.Running && !plugin.MoveQueue.IsRunning)
            TransitionToDone();

        switch (state)
        {
            case UiState.Idle: DrawIdle(); break;
            case UiState.Previewing: DrawPreviewing(); break;
            case UiState.Running: DrawRunning(); break;
            case UiState.Done: DrawDone(); break;
        }
    }

    private void DrawTitleBar()
    {
        Theme.Icon(FontAwesomeIcon.Archive);
        ImGui.SameLine();
        ImGui.TextUnformatted("Armoury");
        ImGui.SameLine();
        ImGui.TextColored(HubStyle.Muted, "· keep what you use");

        // The chip turns to the warning colour at zero free slots.
        var free = InventoryReader.FreeMainInventorySlots();
        var caption = $"{free} bag slots free";
        var w = ImGui.CalcTextSize(caption).X + Theme.Unit * 2;
        // SameLine takes an offset from the window's left edge; this right-aligns the chip, and
        // the Max keeps it from overlapping the title in a narrow window, for example width 600,
        // chip 140 and padding 8 gives 452, but if the title already ends at 480 it starts at 480.
        ImGui.SameLine(MathF.Max(ImGui.GetCursorPosX(), ImGui.GetWindowWidth() - w - ImGui.GetStyle().WindowPadding.X));
        Theme.Chip(caption, free > 0 ? HubStyle.Muted : HubStyle.Warn);

        ImGui.SameLine();
        if (Theme.IconButton(FontAwesomeIcon.Cog, "Settings"))
            plugin.ToggleConfigUi();

        ImGui.Separator();
        Theme.Gap(0.5f);
    }

    // A segmented row rather than a radio list, so the window reads as
    // jobs you pick between rather than a form of half-selected options.
    private void DrawTabs()
    {
        var style = ImGui.GetStyle();
        var gap = style.ItemSpacing.X;
        // Three equal tabs share the row after its two spacing gaps, so 450 px available with 8 px
        // spacing gives (450 - 16) / 3, about 144.7 px each.
        var w = (ImGui.GetContentRegionAvail().X - gap * 2) / 3;

        if (Theme.Tab("Clean", CurrentMode == Mode.Clean, HubStyle.Accent, w)) SwitchMode(Mode.Clean);
        ImGui.SameLine();
        if (Theme.Tab("Restock", CurrentMode == Mode.Reverse, Theme.Keep, w)) SwitchMode(Mode.Reverse);
        ImGui.SameLine();
        if (Theme.Tab("Discard", CurrentMode == Mode.Discard, Theme.Danger, w)) SwitchMode(Mode.Discard);

        Theme.Gap(0.5f);
        ImGui.TextColored(HubStyle.Muted, CurrentMode switch
        {
            Mode.Clean => "Move gear no gearset needs out of the Armoury Chest and into your bags.",
            Mode.Reverse => "Pull gear your gearsets reference back out of your bags into the Armoury Chest.",
            _ => "Destroy leftover gear for good. Nothing here is recoverable.",
        });
        Theme.Gap(0.5f);
    }

    /// <summary>
    /// Only Discard rescans on entry; Clean and Restock share the preview, which keeps its own
    /// direction in plugin.PendingReverse whichever of the two tabs is shown.
    /// </summary>
    private void SwitchMode(Mode mode)
    {
        modeIndex = (int)mode;
        if (mode == Mode.Discard) RefreshDiscardCandidates();
    }

    private void DrawIdle()
    {
        var reverse = CurrentMode == Mode.Reverse;

        var free = InventoryReader.FreeMainInventorySlots();
        // Only Clean needs bag room, because Restock moves gear out of the bags into the Armoury
        // Chest.
        var noRoom = !reverse && free <= 0;
        if (noRoom)
        {
            ImGui.TextColored(HubStyle.Warn,
                "Your bags are full, so there is nowhere to move gear to.");
        }

        DrawArmouryOverview();
        Theme.Gap(0.5f);

        if (Theme.ActionButton(FontAwesomeIcon.Search,
                reverse ? "Plan restock" : "Plan clean",
                HubStyle.Accent, enabled: !noRoom))
        {
            // The planner is chosen by tab, and the same flag is stored with the preview so the
            // confirm button and the full-bag checks know the direction.
            BuildPreview(reverse
                ? ReversePlanner.Plan(cfg)
                : CleanPlanner.Plan(cfg), reverse);
        }
    }

    // The fullest racks first.
    private void DrawArmouryOverview()
    {
        // Fullest racks sort first by used over total, and racks with equal fill keep a stable
        // order by container value.
        var racks = InventoryReader.ArmouryUsage()
            .OrderByDescending(kv => (float)kv.Value.Used / kv.Value.Total)
            .ThenBy(kv => kv.Key)
            .ToList();

        var used = racks.Sum(r => r.Value.Used);
        var total = racks.Sum(r => r.Value.Total);
        // Counts every gearset the reader returns, shown only as context next to slot usage.
        var gearsets = GearsetReader.All().Count();

        Theme.Chip($"{used} of {total} armoury slots used", used >= total ? HubStyle.Warn : HubStyle.Muted);
        ImGui.SameLine();
        Theme.Chip($"{gearsets} gearsets", Theme.Keep);

        Theme.Gap(0.5f);

        // A negative height reserves FooterHeight below the table so the action button stays on
        // screen; the using ends the table when the method returns.
        using var table = ImRaii.Table("###InventoryCleanerRacks", 3,
            ImGuiTableFlags.RowBg | ImGuiTableFlags.SizingStretchProp | ImGuiTableFlags.ScrollY,
            new Vector2(-1, -FooterHeight));
        // The table can report not visible, in which case no rows may be submitted.
        if (!table) return;

        // Fixed columns are sized from sample text so the widest rack name and a two-digit count
        // fit.
        ImGui.TableSetupColumn("Rack", ImGuiTableColumnFlags.WidthFixed,
            ImGui.CalcTextSize("Soul Crystals").X + Theme.Unit);
        ImGui.TableSetupColumn("Slots", ImGuiTableColumnFlags.WidthFixed,
            ImGui.CalcTextSize("00/00").X + Theme.Unit);
        ImGui.TableSetupColumn("Fill", ImGuiTableColumnFlags.WidthStretch, 1f);

        foreach (var (container, usage) in racks)
        {
            // Per-rack fill, e.g. 32 of 35 used gives about 0.914, which crosses the 0.9 threshold
            // and draws the bar in the warning colour.
            var frac = (float)usage.Used / usage.Total;

            ImGui.TableNextRow();
            ImGui.TableSetColumnIndex(0);
            ImGui.TextUnformatted(container.ContainerName());

            ImGui.TableSetColumnIndex(1);
            ImGui.TextColored(HubStyle.Muted, $"{usage.Used}/{usage.Total}");

            ImGui.TableSetColumnIndex(2);
            // Nudges the bar down so it sits mid-row beside the text in the other columns.
            ImGui.SetCursorPosY(ImGui.GetCursorPosY() + ImGui.GetTextLineHeight() * 0.3f);
            Theme.FillBar(frac,
                new Vector2(MathF.Max(24, ImGui.GetContentRegionAvail().X - Theme.Unit), Theme.Unit * 0.9f),
                frac >= 0.9f ? HubStyle.Warn : HubStyle.Accent);
        }
    }

    /// <summary>
    /// The plans live on the plugin rather than the window, so other code can clear them;
    /// DrawPreviewing guards against that.
    /// </summary>
    private void BuildPreview(List<MovePlan> plans, bool reverse)
    {
        plugin.PendingPreview = plans;
        plugin.PendingReverse = reverse;
        // Distinct is needed because ToDictionary throws on a repeated key, and several plans
        // usually share a container.
        previewUsage = plans
            .Select(p => p.Item.Container)
            .Distinct()
            .ToDictionary(c => c, c => InventoryScan.ContainerUsage(c));
        state = UiState.Previewing;
    }

    private void DrawPreviewing()
    {
        var plans = plugin.PendingPreview;
        if (plans is null)
        {
            // Stale from a previous open; fall back rather than render an empty grid.
            state = UiState.Idle;
            DrawIdle();
            return;
        }

        // Kept plans stay in the list only for display, so e.g. 20 plans with 5 kept shows 15 to
        // move and 5 staying.
        var moved = plans.Count(p => !Plugin.IsKept(p.Reason));
        var kept = plans.Count - moved;

        Theme.Chip($"{moved} to move", Theme.Move);
        if (kept > 0)
        {
            ImGui.SameLine();
            Theme.Chip($"{kept} staying", Theme.Keep);
        }

        // The engine stops at a full bag rather than failing, so this is the
        // overflow that will not fit at all.
        if (!plugin.PendingReverse)
        {
            // For example 15 to move with 9 free slots shows 6 will not fit.
            var room = InventoryReader.FreeMainInventorySlots();
            if (moved > room)
            {
                ImGui.SameLine();
                Theme.Chip($"{moved - room} will not fit", HubStyle.Warn);
                ImGui.TextColored(HubStyle.Muted,
                    "The run stops when your bags fill. Fullest racks go first, so the space you get back is where it was tightest.");
            }
        }

        Theme.Gap(1);
        DrawPlanTable(plans);
        Theme.Gap(1);

        if (Theme.ActionButton(FontAwesomeIcon.Check,
                plugin.PendingReverse ? "Restock" : "Clean",
                HubStyle.Accent, enabled: !plugin.MoveQueue.IsRunning))
        {
            // Bag space can change between building the preview and clicking, so it is checked
            // again; with no room the preview is dropped and Idle shows the full-bags warning.
            if (!plugin.PendingReverse && InventoryReader.FreeMainInventorySlots() <= 0)
            {
                plugin.PendingPreview = null;
                state = UiState.Idle;
                return;
            }

            // Only plans that actually move are queued, in preview order, which is why the kept
            // count is saved here.
            plugin.MoveQueue.Enqueue(plans.Where(p => !Plugin.IsKept(p.Reason)).ToList(), plugin.PendingReverse);
            lastRunKept = kept;
            plugin.PendingPreview = null;
            state = UiState.Running;
        }
        ImGui.SameLine();
        if (Theme.ActionButton(FontAwesomeIcon.Times, "Cancel", HubStyle.Muted))
        {
            // Drops the shared preview as well, so a later open does not show stale plans.
            plugin.PendingPreview = null;
            state = UiState.Idle;
        }
    }

    // Fill reaches 100% exactly as the queue goes idle, because the idle check
    // runs before this frame draws. TransitionToDone handles that.
    private void DrawRunning()
    {
        var q = plugin.MoveQueue;
        // Total counts every plan the queue has seen, pending and failed included; with nothing
        // queued the bar shows 0 instead of dividing by zero.
        var total = q.Done + q.Pending + q.Failed;

        Theme.FillBar(total > 0 ? (float)q.Done / total : 0f,
            new Vector2(ImGui.GetContentRegionAvail().X, Theme.Unit), HubStyle.Accent);
        Theme.Gap(1);

        // Only while an item is still in hand. Once Current is null the queue
        // is winding down and there is nothing left to name.
        if (q.Current is { } cur)
        {
            Theme.ItemIcon(cur.Item.ItemId, cur.Item.IsHq, RowIconSize);
            ImGui.SameLine();
            Theme.AlignToIcon(RowIconSize);
            ImGui.TextUnformatted(ItemLabel(cur.Item));
        }
        else
        {
            ImGui.TextColored(HubStyle.Muted, "Finishing up");
        }

        ImGui.TextColored(HubStyle.Muted, $"{q.Done} of {total} moved");

        Theme.Gap(1);
        // Only asks the queue to stop; the state stays Running until Draw sees IsRunning clear and
        // moves on to Done.
        if (Theme.ActionButton(FontAwesomeIcon.Stop, "Stop", Theme.Danger))
            plugin.MoveQueue.Abort();
    }

    private void DrawDone()
    {
        Theme.Chip($"{lastRunMoved} moved", Theme.Move);
        if (lastRunKept > 0) { ImGui.SameLine(); Theme.Chip($"{lastRunKept} stayed", Theme.Keep); }
        if (lastRunFailed > 0) { ImGui.SameLine(); Theme.Chip($"{lastRunFailed} failed", HubStyle.Bad); }

        Theme.Gap(1);
        if (Theme.ActionButton(FontAwesomeIcon.Undo, "Back", HubStyle.Muted))
            state = UiState.Idle;

        // Straight out of the run that just freed the space. Only offered when
        // something actually came out, because with nothing moved there is
        // nothing here worth destroying.
        if (lastRunMoved > 0)
        {
            ImGui.SameLine();
            if (Theme.ActionButton(FontAwesomeIcon.TrashAlt, "Discard leftovers", Theme.Danger))
            {
                // Resetting to Idle first means coming back to Clean starts from a fresh plan
                // rather than this result.
                state = UiState.Idle;
                OpenDiscard();
            }
        }
    }

    /// <summary>
    /// Called from Draw once the queue has stopped, so Done and Failed are final for that run.
    /// </summary>
    private void TransitionToDone()
    {
        var q = plugin.MoveQueue;
        lastRunMoved = q.Done;
        lastRunFailed = q.Failed;
        state = UiState.Done;
    }

    private void DrawPlanTable(IReadOnlyList<MovePlan> plans)
    {
        var icon = RowIconSize;

        // Scrolling, so every move fits rather than being capped at what a
        // window this size can show. Works because FooterHeight leaves the
        // rows above ScrollY a definite height to scroll within.
        using var table = ImRaii.Table("###InventoryCleanerPreview", 4,
            ImGuiTableFlags.RowBg | ImGuiTableFlags.SizingStretchProp | ImGuiTableFlags.ScrollY,
            new Vector2(-1, -FooterHeight));
        if (!table) return;

        ImGui.TableSetupColumn("##icon", ImGuiTableColumnFlags.WidthFixed, icon);
        ImGui.TableSetupColumn("Item", ImGuiTableColumnFlags.WidthStretch, 4);
        ImGui.TableSetupColumn("ilvl", ImGuiTableColumnFlags.WidthFixed, ImGui.CalcTextSize("0000").X);
        ImGui.TableSetupColumn("Why", ImGuiTableColumnFlags.WidthStretch, 5);

        // A header row is written whenever the container differs from the previous row's, so plans
        // must arrive grouped by container or the same rack header would repeat.
        InventoryType? lastContainer = null;
        foreach (var plan in plans)
        {
            if (lastContainer != plan.Item.Container)
            {
                lastContainer = plan.Item.Container;
                DrawRackHeader(lastContainer.Value);
            }

            DrawPlanRow(plan, icon);
        }
    }

    private void DrawRackHeader(InventoryType container)
    {
        // A container missing from the snapshot gives (0, 0), and the zero total hides both the
        // count and the bar instead of dividing by zero.
        previewUsage.TryGetValue(container, out var usage);
        var frac = usage.Total > 0 ? (float)usage.Used / usage.Total : 0f;

        ImGui.TableNextRow();
        // Tints the header row with the accent colour at 10% alpha so it reads as a group break.
        ImGui.TableSetBgColor(ImGuiTableBgTarget.RowBg0,
            ImGui.GetColorU32(HubStyle.Accent with { W = 0.10f }));

        ImGui.TableSetColumnIndex(0);
        Theme.Icon(FontAwesomeIcon.Boxes);

        ImGui.TableSetColumnIndex(1);
        ImGui.TextColored(HubStyle.Accent, container.ContainerName());

        ImGui.TableSetColumnIndex(2);
        if (usage.Total > 0)
            ImGui.TextColored(HubStyle.Muted, $"{usage.Used}/{usage.Total}");

        ImGui.TableSetColumnIndex(3);
        if (usage.Total > 0)
        {
            ImGui.SetCursorPosY(ImGui.GetCursorPosY() + ImGui.GetTextLineHeight() * 0.35f);
            Theme.FillBar(frac,
                new Vector2(MathF.Max(24, ImGui.GetContentRegionAvail().X - Theme.Unit), Theme.Unit * 0.8f),
                frac >= 0.9f ? HubStyle.Warn : HubStyle.Accent);
        }
    }

    // 60% dim for kept rows: keeps context without implying the row is absent.
    private static void DrawPlanRow(MovePlan plan, float icon)
    {
        var kept = Plugin.IsKept(plan.Reason);
        // The alpha push is conditional and disposed at the method's end, so it dims the whole
        // kept row and nothing after it.
        using var dim = ImRaii.PushStyle(ImGuiStyleVar.Alpha, 0.6f, kept);

        ImGui.TableNextRow();

        ImGui.TableSetColumnIndex(0);
        Theme.ItemIcon(plan.Item.ItemId, plan.Item.IsHq, icon);

        ImGui.TableSetColumnIndex(1);
        Theme.AlignToIcon(icon);
        // Only the name takes the rarity colour; the push ends with that one line.
        using (ImRaii.PushColor(ImGuiCol.Text, Sheets.RarityColorU32(plan.Item.ItemId)))
            ImGui.TextUnformatted(ItemLabel(plan.Item));

        ImGui.TableSetColumnIndex(2);
        Theme.AlignToIcon(icon);
        ImGui.TextUnformatted(plan.Item.Ilvl.ToString());

        ImGui.TableSetColumnIndex(3);
        Theme.AlignToIcon(icon);
        ImGui.TextColored(ReasonColor(plan.Reason), plan.WhyText);
    }

    // ---------------------------------------------------------------
    // Discard
    // ---------------------------------------------------------------

    private void RefreshDiscardCandidates()
    {
        // Marks are cleared because slot positions may now hold different items; disarming and
        // clearing the summary return the tab to the picker.
        var c = DiscardPlanner.Build(cfg);
        discardCandidates = c.Discardable;
        discardWithheld = c.Withheld;
        discardSelection.Clear();
        discardArmed = false;
        discardSummary = null;
    }

    private void DrawDiscard()
    {
        var q = plugin.DiscardQueue;

        // The flag turns the first idle frame after our own run into a summary exactly once.
        if (discardRunActive && !q.IsRunning)
        {
            discardSummary = (q.Done, q.Failed, q.Skipped);
            discardRunActive = false;
        }

        // Running takes priority over a summary, and a summary over the picker.
        if (q.IsRunning) { DrawDiscardRunning(); return; }
        if (discardSummary is not null) { DrawDiscardDone(); return; }
        DrawDiscardPicker();
    }

    private void DrawDiscardPicker()
    {
        // Counts only marks that are still candidates, so stale slot keys do not inflate the seal
        // warning.
        var markedSeals = discardCandidates.Count(i =>
            i.CanTradeForSeals && discardSelection.Contains((i.Container, i.SlotIndex)));

        Theme.Chip($"{discardCandidates.Count} eligible", HubStyle.Muted);
        if (discardSelection.Count > 0)
        {
            ImGui.SameLine();
            Theme.Chip($"{discardSelection.Count} marked", Theme.Danger);
        }
        if (discardWithheld.Count > 0)
        {
            // Withheld rather than eligible: held back because there is no way
            // to win it back.
            ImGui.SameLine();
            Theme.Chip($"{discardWithheld.Count} withheld", HubStyle.Accent);
            if (ImGui.IsItemHovered()) DrawWithheldTooltip();
        }

        ImGui.SameLine();
        if (Theme.ActionButton(FontAwesomeIcon.SyncAlt, "Rescan", HubStyle.Muted))
            RefreshDiscardCandidates();

        // Counts every candidate, marked or not.
        var sealCount = discardCandidates.Count(i => i.CanTradeForSeals);
        if (sealCount > 0)
        {
            ImGui.SameLine();
            Theme.Chip($"{sealCount} worth seals", Theme.Seals);
            if (ImGui.IsItemHovered())
                ImGui.SetTooltip("Green and blue gear can go to your Grand Company for Expert Delivery seals. White cannot.");
        }

        ImGui.TextColored(HubStyle.Muted,
            "Equipped gear, anything a gearset uses, and your allowlist are never listed here.");

        Theme.Gap(1);

        ImGui.TextUnformatted("Mark everything up to ilvl");
        ImGui.SameLine();
        ImGui.SetNextItemWidth(ImGui.CalcTextSize("00000").X + Theme.Unit * 6);
        // A step of 0 hides ImGui's plus and minus buttons, leaving a plain number box; negatives
        // are clamped back to 0 straight after.
        ImGui.InputInt("###InventoryCleanerIlvlCutoff", ref discardIlvlCutoff, 0, 0);
        if (discardIlvlCutoff < 0) discardIlvlCutoff = 0;

        ImGui.SameLine();
        // Marks are only added, never removed, and the set ignores repeats; with cutoff 500 an
        // ilvl 480 item at 40% spiritbond is marked, while one at 100% is not.
        if (ImGui.Button("Mark"))
        {
            // never marks anything at 100% spiritbond
            foreach (var m in discardCandidates)
                if (m.Ilvl <= discardIlvlCutoff && m.Spiritbond < 100)
                    discardSelection.Add((m.Container, m.SlotIndex));
        }
        if (ImGui.IsItemHovered())
            ImGui.SetTooltip("Skips items at 100% spiritbond.");

        ImGui.SameLine();
        // Marks set by earlier clicks are left in place; this only adds the non-seal items under
        // the cutoff.
        if (ImGui.Button("Only white"))
        {
            // White only: the ones that cannot be traded for seals.
            foreach (var m in discardCandidates)
                if (m.Ilvl <= discardIlvlCutoff && m.Spiritbond < 100 && !m.CanTradeForSeals)
                    discardSelection.Add((m.Container, m.SlotIndex));
        }
        if (ImGui.IsItemHovered())
            ImGui.SetTooltip("Same as Mark, but skips anything a Grand Company would pay seals for.");

        ImGui.SameLine();
        if (ImGui.Button("Clear marks"))
            discardSelection.Clear();

        Theme.Gap(1);

        // FooterHeight reserved so the scrollable grid above the footer
        // does not fight the button rows below it.
        DiscardGrid.Draw(discardCandidates, discardSelection, cfg.DiscardCellScale,
            new Vector2(-1, -DiscardFooterHeight(markedSeals)));

        Theme.Gap(1);

        // The first click only arms; items are destroyed only by the second button, and Keep them
        // disarms without touching the marks.
        if (!discardArmed)
        {
            if (Theme.ActionButton(FontAwesomeIcon.TrashAlt,
                    $"Discard {discardSelection.Count}", Theme.Danger,
                    enabled: discardSelection.Count > 0))
            {
                discardArmed = true;
            }
        }
        else
        {
            ImGui.TextColored(Theme.Danger,
                $"Destroy {discardSelection.Count} items. This cannot be undone.");
            if (markedSeals > 0)
                ImGui.TextColored(Theme.Seals,
                    $"{markedSeals} of them would earn Grand Company seals through Expert Delivery.");

            Theme.Gap(0.5f);
            if (Theme.ActionButton(FontAwesomeIcon.TrashAlt, "Destroy them", Theme.Danger))
                StartDiscard();
            ImGui.SameLine();
            if (Theme.ActionButton(FontAwesomeIcon.Times, "Keep them", HubStyle.Muted))
                discardArmed = false;
        }
    }

    // Hover list of the withheld gear rather than just the count, so the player
    // can see what is being protected instead of having to trust the number.
    private void DrawWithheldTooltip()
    {
        using var _ = ImRaii.Tooltip();
        ImGui.TextColored(HubStyle.Accent, "Held back as unrecoverable");
        ImGui.Separator();
        // At most 12 names are listed, with the rest summed on one line, e.g. 15 withheld shows 12
        // names and 3 more.
        for (var i = 0; i < discardWithheld.Count && i < 12; i++)
        {
            var w = discardWithheld[i];
            using (ImRaii.PushColor(ImGuiCol.Text, Sheets.RarityColorU32(w.Item.ItemId)))
                ImGui.TextUnformatted(ItemLabel(w.Item));
            ImGui.SameLine();
            ImGui.TextColored(HubStyle.Muted, $"· {w.Reason}");
        }
        if (discardWithheld.Count > 12)
            ImGui.TextColored(HubStyle.Muted, $"and {discardWithheld.Count - 12} more");
    }

    // Room for the arming prompt on top of the triggering button. Two lines once
    // seal gear is involved, since that changes what confirming actually does.
    private float DiscardFooterHeight(int markedSeals)
    {
        // For example, armed with seal gear marked adds two text lines plus one Unit on top of the
        // base footer.
        if (!discardArmed) return FooterHeight;

        var lines = markedSeals > 0 ? 2.0f : 1.0f;
        return FooterHeight + ImGui.GetTextLineHeightWithSpacing() * lines + Theme.Unit;
    }

    private void StartDiscard()
    {
        // Builds the run from candidates, not from the marks, so only slots still in the current
        // list are queued; with none left it just disarms.
        var targets = discardCandidates.Where(i => discardSelection.Contains((i.Container, i.SlotIndex))).ToList();
        if (targets.Count == 0) { discardArmed = false; return; }
        plugin.DiscardQueue.Enqueue(targets);
        // Lets DrawDiscard notice the end of this run and capture its summary.
        discardRunActive = true;
        discardArmed = false;
        discardSummary = null;
    }

    private void DrawDiscardRunning()
    {
        var q = plugin.DiscardQueue;
        // Skipped and failed count as handled, so e.g. 5 done, 1 failed, 2 skipped and 4 pending
        // reads 8 of 12.
        var done = q.Done + q.Failed + q.Skipped;
        var total = done + q.Pending;

        Theme.FillBar(total > 0 ? (float)done / total : 0f,
            new Vector2(ImGui.GetContentRegionAvail().X, Theme.Unit), Theme.Danger);
        Theme.Gap(1);

        if (q.Current is { } cur)
        {
            Theme.ItemIcon(cur.ItemId, cur.IsHq, RowIconSize);
            ImGui.SameLine();
            Theme.AlignToIcon(RowIconSize);
            ImGui.TextColored(Theme.Danger, ItemLabel(cur));
        }
        else
        {
            ImGui.TextColored(HubStyle.Muted, "Finishing up");
        }

        ImGui.TextColored(HubStyle.Muted, $"{done} of {total} handled");

        Theme.Gap(1);
        if (Theme.ActionButton(FontAwesomeIcon.Stop, "Stop", Theme.Danger))
            plugin.DiscardQueue.Abort();
    }

    private void DrawDiscardDone()
    {
        // DrawDiscard only calls this when a summary exists, so the value is present.
        var (d, f, s) = discardSummary!.Value;
        Theme.Chip($"{d} destroyed", Theme.Danger);
        if (f > 0) { ImGui.SameLine(); Theme.Chip($"{f} failed", HubStyle.Bad); }
        if (s > 0) { ImGui.SameLine(); Theme.Chip($"{s} skipped", HubStyle.Muted); }

        Theme.Gap(1);
        // Rescanning also clears the summary, which returns the tab to the picker with fresh
        // candidates.
        if (Theme.ActionButton(FontAwesomeIcon.Undo, "Back", HubStyle.Muted))
            RefreshDiscardCandidates();
    }

    // ---------------------------------------------------------------
    // Shared
    // ---------------------------------------------------------------

    private static string ItemLabel(InventoryItem item)
        => item.IsHq ? item.Name + " " + SeIconChar.HighQuality.ToIconString() : item.Name;

    /// <summary>
    /// Allowlisted items get the accent colour, the other keep reasons and restock gearset moves
    /// get the keep colour, and every other reason gets the move colour.
    /// </summary>
    private static Vector4 ReasonColor(DecisionReason r) => r switch
    {
        DecisionReason.Kept_Allowlist => HubStyle.Accent,
        DecisionReason.Kept_Equipped or DecisionReason.Kept_GearsetRef
            or DecisionReason.Kept_Upgrade or DecisionReason.Moved_ReverseGearsetRef => Theme.Keep,
        _ => Theme.Move,
    };
}
