/*
 * Holds the plugin's settings, which Dalamud serializes. Initialize must run before Save, because
 * Save uses the interface that Initialize stores.
 */
using System;
using System.Collections.Generic;
using Dalamud.Configuration;
using Dalamud.Plugin;

namespace InventoryCleaner;

[Serializable]
public class Configuration : IPluginConfiguration
{
    /// <summary>
    /// NonSerialized keeps the interface reference out of the saved settings.
    /// </summary>
    [NonSerialized] private IDalamudPluginInterface? pluginInterface;

    public int Version { get; set; } = 1;

    public bool KeepEquipped { get; set; } = true;

    public bool KeepGearsetRef { get; set; } = true;

    public bool KeepUpgrade { get; set; } = true;

    public bool MoveNoGearsetRef { get; set; } = true;

    public int UpgradeMarginIlvl { get; set; }

    public bool MoveAllClassesGear { get; set; }

    public List<uint> AllowlistItemIds { get; set; } = new();

    public float DiscardCellScale { get; set; } = 3.5f;

    /// <summary>
    /// Hold time a confirm button needs before it accepts a click, in milliseconds.
    /// </summary>
    public int DiscardConfirmDelayMs { get; set; } = 500;

    /// <summary>
    /// Job ids (ClassJob rows) with upgrades turned off.
    /// </summary>
    public List<uint> DisabledUpgradeJobs { get; set; } = new();

    public void Initialize(IDalamudPluginInterface pluginInterface)
    {
        this.pluginInterface = pluginInterface;

        // If loaded data set these lists to null, they are replaced with empty ones so callers
        // never meet null.
        AllowlistItemIds ??= new List<uint>();
        DisabledUpgradeJobs ??= new List<uint>();
    }

    public void Save()
    {
        // The null-forgiving access throws if Initialize was never called.
        pluginInterface!.SavePluginConfig(this);
    }
}
