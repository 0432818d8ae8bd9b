/*
 * Draws the settings window from the live Configuration on every frame. Each widget writes
 * straight into Plugin.C and saves at once, so nothing waits for a close or an apply. The job list
 * is built from the jobs of the current gearsets, and the theme section rebuilds HubStyle whenever
 * the editor reports a change.
 */
using System;
using System.Linq;
using System.Numerics;
using Dalamud.Bindings.ImGui;
using Dalamud.Interface.Textures;
using Dalamud.Interface.Windowing;
using InventoryCleaner.Game;
using BelnoNex.UI;

namespace InventoryCleaner.Windows;

/// <summary>
/// Every setting of the configuration, each saved as soon as it changes, and below them the shared hub theme
/// editor.
/// </summary>
public class ConfigWindow : Window
{
    public ConfigWindow()
        : base("InventoryCleaner settings###InventoryCleanerConfig")
    {
        SizeConstraints = new WindowSizeConstraints
        {
            MinimumSize = new Vector2(380, 300),
            MaximumSize = new Vector2(900, 1400),
        };
    }

    public override void Draw()
    {
        var c = Plugin.C;

        ImGui.TextColored(HubStyle.Accent, "Clean");
        Check("Keep equipped gear", c.KeepEquipped, v => c.KeepEquipped = v);
        Check("Keep gear a gearset uses", c.KeepGearsetRef, v => c.KeepGearsetRef = v);
        Check("Keep upgrades over a gearset's item level", c.KeepUpgrade, v => c.KeepUpgrade = v);
        Check("Move gear for slots no gearset uses", c.MoveNoGearsetRef, v => c.MoveNoGearsetRef = v);
        Check("Move upgrades every combat job can wear", c.MoveAllClassesGear, v => c.MoveAllClassesGear = v);

        var margin = c.UpgradeMarginIlvl;
        if (ImGui.InputInt("Upgrade margin (item levels)", ref margin))
        {
            c.UpgradeMarginIlvl = margin;
            c.Save();
        }

        Theme.Gap();
        ImGui.TextColored(HubStyle.Accent, "Upgrades by job");
        ImGui.TextColored(HubStyle.Muted, "A job switched off here never makes an item count as an upgrade.");
        // Lists only jobs that appear in at least one gearset, each once, in ascending job id
        // order; a job without a gearset cannot be switched here.
        foreach (var job in GearsetReader.All().Select(g => g.ClassJob).Distinct().Order())
        {
            var icon = Plugin.Texture.GetFromGameIcon(new GameIconLookup(Sheets.JobIconId(job))).GetWrapOrEmpty();
            // While the icon texture has no handle yet, the image and SameLine are skipped and the
            // checkbox starts its own line.
            if (!icon.Handle.IsNull)
            {
                ImGui.Image(icon.Handle, new Vector2(ImGui.GetFrameHeight()));
                ImGui.SameLine();
            }
            // The ### part gives each checkbox an ID from the job id alone. The box shows ticked
            // when the job is not in DisabledUpgradeJobs, so ticking removes the job and unticking
            // adds it.
            Check($"{Sheets.JobAbbrev(job)} · {Sheets.JobName(job)}###upgradejob{job}", !c.DisabledUpgradeJobs.Contains(job),
                on => { if (on) c.DisabledUpgradeJobs.Remove(job); else c.DisabledUpgradeJobs.Add(job); });
        }

        Theme.Gap();
        ImGui.TextColored(HubStyle.Accent, "Discard");
        var scale = c.DiscardCellScale;
        // The drag steps 0.05 per pixel within 2 to 8 lines, and the config is saved on every
        // frame the drag changes it.
        if (ImGui.DragFloat("Grid cell size (lines)", ref scale, 0.05f, 2f, 8f, "%.1f"))
        {
            c.DiscardCellScale = scale;
            c.Save();
        }
        var delay = c.DiscardConfirmDelayMs;
        if (ImGui.InputInt("Confirm delay (ms)", ref delay))
        {
            c.DiscardConfirmDelayMs = delay;
            c.Save();
        }

        Theme.Gap();
        ImGui.Separator();
        ImGui.TextColored(HubStyle.Accent, "Theme");
        // Draw returns true when the theme changed; rebuilding then makes the next Push use the
        // new values.
        if (HubThemeEditor.Draw(Plugin.HubTheme))
            HubStyle.Build(Plugin.HubTheme);
    }

    private static void Check(string label, bool value, Action<bool> set)
    {
        // ImGui edits only the local copy; set and Save run only on the frame the box is clicked.
        if (!ImGui.Checkbox(label, ref value)) return;
        set(value);
        Plugin.C.Save();
    }
}
