/*
 * Starts InventoryCleaner: it loads or creates its configuration, hands the game's Item sheet,
 * chat and log to the shared BelnoNex statics, loads and builds the hub theme, and then registers
 * its two windows, its chat command and its update and draw handlers. Each framework update ticks
 * the move queue and the discard queue, and each draw wraps every window in the hub style. Dispose
 * removes the registrations and aborts both queues.
 */
using System.Collections.Generic;
using BelnoNex.Inventory;
using BelnoNex.UI;
using Dalamud.Game.Command;
using Dalamud.Interface.Windowing;
using Dalamud.IoC;
using Dalamud.Plugin;
using Dalamud.Plugin.Services;
using InventoryCleaner.Execution;
using InventoryCleaner.Game;
using InventoryCleaner.Logic;
using InventoryCleaner.Windows;
using Lumina.Excel.Sheets;

namespace InventoryCleaner;

public sealed class Plugin : IDalamudPlugin
{
    private const string CommandName = "/inventorycleaner";

    [PluginService] internal static IDalamudPluginInterface PluginInterface { get; private set; } = null!;
    [PluginService] internal static IChatGui ChatGui { get; private set; } = null!;
    [PluginService] internal static IPluginLog Logger { get; private set; } = null!;
    [PluginService] internal static IGameGui GameGui { get; private set; } = null!;
    [PluginService] internal static IDataManager DataManager { get; private set; } = null!;
    [PluginService] internal static ITextureProvider Texture { get; private set; } = null!;
    [PluginService] internal static IContextMenu ContextMenu { get; private set; } = null!;
    [PluginService] internal static ICommandManager CommandManager { get; private set; } = null!;
    [PluginService] internal static IFramework Framework { get; private set; } = null!;

    /// <summary>The saved configuration.</summary>
    internal static Configuration C { get; private set; } = null!;

    /// <summary>The shared hub theme (hub-theme.json).</summary>
    internal static HubThemeConfigService HubTheme { get; private set; } = null!;

    /// <summary>
    /// Named in full because the imported BelnoNex.Inventory has its own MoveQueue; the static Chat
    /// and Log set in the constructor belong to that one, not to this instance.
    /// </summary>
    internal Execution.MoveQueue MoveQueue { get; } = new();
    internal DiscardQueue DiscardQueue { get; } = new();

    /// <summary>The plans the main window is previewing, until they run or are cancelled.</summary>
    internal List<MovePlan>? PendingPreview { get; set; }
    internal bool PendingReverse { get; set; }

    private readonly WindowSystem windowSystem = new("InventoryCleaner");
    private readonly MainWindow mainWindow;
    private readonly ConfigWindow configWindow;
    private readonly AllowlistContextMenu allowlistMenu;

    public Plugin()
    {
        // A saved config of another type, or none saved yet, gives a fresh Configuration.
        C = PluginInterface.GetPluginConfig() as Configuration ?? new Configuration();
        C.Initialize(PluginInterface);

        // Set before any window is built, since ItemSheet gives empty names and zero item levels
        // until it has a sheet.
        ItemSheet.Initialize(DataManager.GetExcelSheet<Item>());
        BelnoNex.Inventory.MoveQueue.Chat = ChatGui;
        BelnoNex.Inventory.MoveQueue.Log = Logger;
        HubTheme = new HubThemeConfigService(PluginInterface);
        // Until Build has run, HubStyle.Push pushes nothing and the windows would draw in ImGui's
        // own style.
        HubStyle.Build(HubTheme);

        mainWindow = new MainWindow(this, C);
        configWindow = new ConfigWindow();
        windowSystem.AddWindow(mainWindow);
        windowSystem.AddWindow(configWindow);

        CommandManager.AddHandler(CommandName, new CommandInfo(OnCommand)
        {
            HelpMessage = "Open or close InventoryCleaner; \"discard\" opens its Discard tab.",
        });
        PluginInterface.UiBuilder.Draw += DrawUi;
        PluginInterface.UiBuilder.OpenMainUi += mainWindow.Toggle;
        PluginInterface.UiBuilder.OpenConfigUi += ToggleConfigUi;
        // From here on both queues advance once per framework update, whether or not a window is
        // open.
        Framework.Update += OnUpdate;

        allowlistMenu = new AllowlistContextMenu(C);
    }

    /// <summary>Only the four Kept_ reasons stay; every other reason is a move.</summary>
    internal static bool IsKept(DecisionReason reason) => reason is DecisionReason.Kept_Allowlist
        or DecisionReason.Kept_Equipped or DecisionReason.Kept_GearsetRef or DecisionReason.Kept_Upgrade;

    internal void ToggleConfigUi() => configWindow.Toggle();

    public void Dispose()
    {
        allowlistMenu.Dispose();
        Framework.Update -= OnUpdate;
        PluginInterface.UiBuilder.Draw -= DrawUi;
        PluginInterface.UiBuilder.OpenMainUi -= mainWindow.Toggle;
        PluginInterface.UiBuilder.OpenConfigUi -= ToggleConfigUi;
        CommandManager.RemoveHandler(CommandName);
        // The update handler is already removed above, so no tick can run after these aborts clear
        // the queues.
        MoveQueue.Abort();
        DiscardQueue.Abort();
        windowSystem.RemoveAllWindows();
        mainWindow.Dispose();
    }

    private void OnCommand(string command, string args)
    {
        // Only the word discard, in any letter case and with surrounding spaces, opens the Discard
        // tab; any other argument, or none, toggles the main window.
        if (args.Trim().Equals("discard", StringComparison.OrdinalIgnoreCase))
            mainWindow.OpenDiscard();
        else
            mainWindow.Toggle();
    }

    private void OnUpdate(IFramework framework)
    {
        // Both queues tick on every update, the move queue first.
        MoveQueue.Tick();
        DiscardQueue.Tick();
    }

    private void DrawUi()
    {
        // The using pops the hub colours and style vars as soon as windowSystem.Draw returns, so
        // they apply only to these windows.
        using (HubStyle.Push())
            windowSystem.Draw();
    }
}
