// Stand-in for Dalamud, the plug-in host: the plug-in interface and the services it injects, windowing, textures,
// the context menu and the text helpers the plug-in calls. The service classes at the bottom (namespace StandIn)
// are the host's side of them, driven by stubs/Host and the stand-in game; there is no game client and no renderer.
using System.Numerics;
using System.Reflection;
using System.Text.Json;
using Dalamud.Bindings.ImGui;
using Dalamud.Configuration;
using Dalamud.Game.Command;
using Dalamud.Game.Gui.ContextMenu;
using Dalamud.Game.Inventory;
using Dalamud.Interface;
using Dalamud.Interface.Textures;
using Dalamud.Interface.Textures.TextureWraps;
using Dalamud.Plugin;
using Dalamud.Plugin.Services;
using FFXIVClientStructs.FFXIV.Client.Game;
using Lumina.Excel;
using Lumina.Excel.Sheets;
using StandIn;

namespace Dalamud.Plugin
{
    public interface IDalamudPlugin : IDisposable;

    public interface IDalamudPluginInterface
    {
        IUiBuilder UiBuilder { get; }
        /// <summary>The plug-in's own config file, in the host's plug-in config folder.</summary>
        FileInfo ConfigFile { get; }
        IPluginConfiguration? GetPluginConfig();
        void SavePluginConfig(IPluginConfiguration? config);
    }
}

namespace Dalamud.Configuration
{
    public interface IPluginConfiguration
    {
        int Version { get; set; }
    }
}

namespace Dalamud.IoC
{
    /// <summary>Marks a property the host fills with its service of that type.</summary>
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class PluginServiceAttribute : Attribute;
}

namespace Dalamud.Game.Command
{
    public sealed class CommandInfo(CommandInfo.HandlerDelegate handler)
    {
        public delegate void HandlerDelegate(string command, string arguments);

        public HandlerDelegate Handler => handler;
        public string HelpMessage { get; init; } = string.Empty;
    }
}

namespace Dalamud.Game.Inventory
{
    /// <summary>An inventory slot's item; ItemId carries the 1,000,000 offset when the item is high quality.</summary>
    public readonly record struct GameInventoryItem(uint ItemId);
}

namespace Dalamud.Game.Gui.ContextMenu
{
    public enum ContextMenuType { Default, Inventory }

    public abstract class MenuTarget;

    public sealed class MenuTargetInventory : MenuTarget
    {
        public GameInventoryItem? TargetItem { get; init; }
    }

    public interface IMenuItemClickedArgs;

    public interface IMenuOpenedArgs
    {
        ContextMenuType MenuType { get; }
        MenuTarget Target { get; }
        void AddMenuItem(MenuItem item);
    }

    public sealed class MenuItem
    {
        public string Name { get; set; } = string.Empty;
        public char? PrefixChar { get; set; }
        public ushort PrefixColor { get; set; }
        public Action<IMenuItemClickedArgs>? OnClicked { get; set; }
    }
}

namespace Dalamud.Game.Text
{
    public enum SeIconChar { HighQuality = 0xE03C }

    public static class SeIconCharExtensions
    {
        public static string ToIconString(this SeIconChar icon) => ((char)icon).ToString();
    }
}

namespace Dalamud.Utility
{
    public static class ItemUtil
    {
        /// <summary>The UIColor row of an item's rarity: row 2 × rarity for the fill colour, the next row for the edge.</summary>
        public static uint GetItemRarityColorType(uint itemId, bool isEdgeColor = false)
            => 2u * (GameState.Current?.Row<Item>(itemId % 1_000_000u)?.Rarity ?? 1) + (isEdgeColor ? 1u : 0u);
    }
}

namespace Dalamud.Interface
{
    /// <summary>The icons the plug-in draws; with no icon font here each is drawn as its name in angle brackets.</summary>
    public enum FontAwesomeIcon { Archive, Boxes, Check, Cog, Search, Stop, SyncAlt, Times, TrashAlt, Undo }

    public static class FontAwesomeExtensions
    {
        public static string ToIconString(this FontAwesomeIcon icon) => $"<{icon}>";
    }

    public interface IFontHandle
    {
        IDisposable Push();
    }

    public interface IUiBuilder
    {
        event Action Draw;
        event Action OpenMainUi;
        event Action OpenConfigUi;
        IFontHandle IconFontHandle { get; }
    }
}

namespace Dalamud.Interface.Textures.TextureWraps
{
    public interface IDalamudTextureWrap
    {
        ImTextureID Handle { get; }
    }
}

namespace Dalamud.Interface.Textures
{
    public readonly record struct GameIconLookup(uint IconId, bool ItemHq = false);

    public interface ISharedImmediateTexture
    {
        IDalamudTextureWrap GetWrapOrEmpty();
    }
}

namespace Dalamud.Interface.Windowing
{
    public abstract class Window(string name)
    {
        public string WindowName { get; } = name;
        public bool IsOpen { get; set; }
        public WindowSizeConstraints? SizeConstraints { get; set; }

        public abstract void Draw();

        public void Toggle() => IsOpen = !IsOpen;

        public struct WindowSizeConstraints
        {
            public Vector2 MinimumSize { get; set; }
            public Vector2 MaximumSize { get; set; }
        }
    }

    public sealed class WindowSystem
    {
        private readonly List<Window> windows = [];

        /// <summary>The name keeps plug-ins' windows apart in the real host; there is one plug-in here.</summary>
        public WindowSystem(string name) { }

        public void AddWindow(Window window) => windows.Add(window);

        public void RemoveAllWindows() => windows.Clear();

        public void Draw()
        {
            foreach (var window in windows.Where(w => w.IsOpen))
            {
                ImGui.Begin(window.WindowName);
                window.Draw();
                ImGui.End();
            }
        }
    }
}

namespace Dalamud.Plugin.Services
{
    public interface IChatGui
    {
        void Print(string message);
    }

    public interface IPluginLog
    {
        void Debug(string message);
        void Debug(Exception exception, string message);
        void Warning(string message);
    }

    public interface IGameGui
    {
        /// <summary>The index-th open instance (from 1) of the named addon, or null.</summary>
        unsafe T* GetAddonByName<T>(string name, int index = 1) where T : unmanaged;
    }

    public interface IDataManager
    {
        ExcelSheet<T>? GetExcelSheet<T>() where T : struct;
    }

    public interface ITextureProvider
    {
        ISharedImmediateTexture GetFromGameIcon(GameIconLookup lookup);
    }

    public delegate void OnMenuOpenedDelegate(IMenuOpenedArgs args);

    public interface IContextMenu
    {
        event OnMenuOpenedDelegate OnMenuOpened;
    }

    public interface ICommandManager
    {
        bool AddHandler(string command, CommandInfo info);
        bool RemoveHandler(string command);
    }

    public interface IFramework
    {
        event Action<IFramework> Update;
    }
}

namespace StandIn
{
    /// <summary>What the host shows the user: chat lines and warnings, each taken once.</summary>
    public sealed class ChatGui : IChatGui, IPluginLog
    {
        private readonly List<string> lines = [];
        private int shown;

        public void Print(string message) => lines.Add($"chat: {message}");
        public void Debug(string message) => lines.Add($"debug: {message}");
        public void Debug(Exception exception, string message) => lines.Add($"debug: {message}: {exception.Message}");
        public void Warning(string message) => lines.Add($"warning: {message}");

        /// <summary>The chat and warning lines added since the last call.</summary>
        public IEnumerable<string> TakeNew()
        {
            var fresh = lines.Skip(shown).Where(l => !l.StartsWith("debug: ")).ToList();
            shown = lines.Count;
            return fresh;
        }
    }

    public sealed class GameGui : IGameGui
    {
        public unsafe T* GetAddonByName<T>(string name, int index = 1) where T : unmanaged
            => (T*)(GameState.Current?.Addon(name, index) ?? 0);
    }

    public sealed class DataManager : IDataManager
    {
        public ExcelSheet<T>? GetExcelSheet<T>() where T : struct => new();
    }

    /// <summary>There is no renderer, so every icon is an empty texture.</summary>
    public sealed class TextureProvider : ITextureProvider, ISharedImmediateTexture, IDalamudTextureWrap
    {
        public ImTextureID Handle => default;
        public ISharedImmediateTexture GetFromGameIcon(GameIconLookup lookup) => this;
        public IDalamudTextureWrap GetWrapOrEmpty() => this;
    }

    public sealed class ContextMenu : IContextMenu
    {
        public event OnMenuOpenedDelegate? OnMenuOpened;

        /// <summary>Opens the inventory context menu on a slot and returns the entries the plug-ins added.</summary>
        public List<MenuItem> Open(InventoryType container, int slot)
        {
            var game = GameState.Current!;
            var itemId = game.ItemAt(container, slot);
            var args = new Args(new MenuTargetInventory
            {
                TargetItem = itemId == 0 ? null : new GameInventoryItem(itemId + (game.HqAt(container, slot) ? 1_000_000u : 0u)),
            });
            OnMenuOpened?.Invoke(args);
            return args.Items;
        }

        private sealed class Args(MenuTarget target) : IMenuOpenedArgs, IMenuItemClickedArgs
        {
            public List<MenuItem> Items { get; } = [];
            public ContextMenuType MenuType => ContextMenuType.Inventory;
            public MenuTarget Target => target;
            public void AddMenuItem(MenuItem item) => Items.Add(item);
        }

        public static void Click(MenuItem item) => item.OnClicked?.Invoke(new Args(new MenuTargetInventory()));
    }

    public sealed class CommandManager : ICommandManager
    {
        private readonly Dictionary<string, CommandInfo> handlers = new(StringComparer.OrdinalIgnoreCase);

        public bool AddHandler(string command, CommandInfo info) => handlers.TryAdd(command, info);
        public bool RemoveHandler(string command) => handlers.Remove(command);

        /// <summary>Hands a typed chat command to its handler; false when no plug-in registered it.</summary>
        public bool Dispatch(string line)
        {
            var parts = line.Trim().Split(' ', 2);
            if (!handlers.TryGetValue(parts[0], out var info)) return false;
            info.Handler(parts[0], parts.Length > 1 ? parts[1].Trim() : string.Empty);
            return true;
        }
    }

    public sealed class Framework : IFramework
    {
        public event Action<IFramework>? Update;
        public void Tick() => Update?.Invoke(this);
    }

    public sealed class UiBuilder : IUiBuilder, IFontHandle, IDisposable
    {
        public event Action? Draw;
        public event Action? OpenMainUi;
        public event Action? OpenConfigUi;
        public IFontHandle IconFontHandle => this;
        public IDisposable Push() => this;
        public void Dispose() { }

        public void RaiseDraw() => Draw?.Invoke();
        public void RaiseOpenMainUi() => OpenMainUi?.Invoke();
        public void RaiseOpenConfigUi() => OpenConfigUi?.Invoke();
    }

    /// <summary>Keeps each plug-in's config as JSON in the host's plug-in config folder.</summary>
    public sealed class PluginInterface(Assembly plugin, string configFolder) : IDalamudPluginInterface
    {
        private static readonly JsonSerializerOptions Json = new() { WriteIndented = true };

        public UiBuilder Builder { get; } = new();
        public IUiBuilder UiBuilder => Builder;
        public FileInfo ConfigFile { get; } = new(Path.Combine(configFolder, plugin.GetName().Name + ".json"));

        public IPluginConfiguration? GetPluginConfig()
        {
            if (!ConfigFile.Exists) return null;
            var type = plugin.GetTypes().First(t => typeof(IPluginConfiguration).IsAssignableFrom(t) && !t.IsAbstract);
            return (IPluginConfiguration?)JsonSerializer.Deserialize(File.ReadAllText(ConfigFile.FullName), type);
        }

        public void SavePluginConfig(IPluginConfiguration? config)
        {
            if (config == null) return;
            Directory.CreateDirectory(ConfigFile.DirectoryName!);
            File.WriteAllText(ConfigFile.FullName, JsonSerializer.Serialize(config, config.GetType(), Json));
        }
    }
}
