// The example host: does the plug-in loader's part and no more. It loads the plug-in as the loader does (finds its
// IDalamudPlugin, injects the services into its [PluginService] properties, constructs it) and runs the typed
// commands that the README lists against it and the stand-in game.
using System.Reflection;
using Dalamud.Game.Gui.ContextMenu;
using Dalamud.IoC;
using Dalamud.Plugin;
using FFXIVClientStructs.FFXIV.Client.Game;
using StandIn;

namespace Host;

public sealed class PluginHost : IDisposable
{
    private readonly CommandManager commands = new();
    private readonly ContextMenu contextMenu = new();
    private readonly Framework framework = new();
    private readonly IDalamudPlugin plugin;
    private List<MenuItem> menu = [];

    public PluginHost(Assembly pluginAssembly, string configFolder)
    {
        Interface = new PluginInterface(pluginAssembly, configFolder);
        object[] services = [Interface, Chat, new GameGui(), new DataManager(), new TextureProvider(), contextMenu, commands, framework];
        var type = pluginAssembly.GetTypes().Single(t => typeof(IDalamudPlugin).IsAssignableFrom(t) && !t.IsAbstract);
        var injected = type.GetProperties(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic)
            .Where(p => p.IsDefined(typeof(PluginServiceAttribute)));
        foreach (var property in injected)
            property.SetValue(null, services.First(property.PropertyType.IsInstanceOfType));
        plugin = (IDalamudPlugin)Activator.CreateInstance(type, nonPublic: true)!;
    }

    public PluginInterface Interface { get; }

    public IDalamudPlugin Plugin => plugin;

    /// <summary>Chat and log lines, as the plug-in wrote them.</summary>
    public ChatGui Chat { get; } = new();

    /// <summary>Runs one typed line and returns what the host prints for it.</summary>
    public string Run(string line)
    {
        var words = line.Trim().Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
        if (words.Length == 0) return string.Empty;
        var rest = words.Length > 1 ? words[1].Trim() : string.Empty;
        switch (words[0])
        {
            case var command when command.StartsWith('/'):
                return commands.Dispatch(line) ? News() : $"unknown command {command}";
            case "frame":
                var count = rest.Length > 0 ? int.Parse(rest) : 1;
                for (var i = 0; i < count; i++) Frame();
                return string.Join("\n", Renderer.LastFrame.Select(w => w.Text).Append(News()).Where(s => s.Length > 0));
            case "click" or "hover":
                return Renderer.Aim(words[0], rest) ? string.Empty : $"nothing answers to '{rest}' in the last frame";
            case "set":
                var at = rest.LastIndexOf(' ');
                return at > 0 && Renderer.Aim("set", rest[..at], rest[(at + 1)..])
                    ? string.Empty : $"nothing answers to '{(at > 0 ? rest[..at] : rest)}' in the last frame";
            case "menu":
                var where = rest.Split(' ', StringSplitOptions.RemoveEmptyEntries);
                if (where.Length != 2 || !Enum.TryParse<InventoryType>(where[0], true, out var container) || !int.TryParse(where[1], out var slot))
                    return "usage: menu CONTAINER SLOT";
                menu = contextMenu.Open(container, slot);
                return menu.Count == 0 ? "(no entries)" : string.Join("\n", menu.Select(m => m.Name));
            case "pick":
                var entry = menu.Find(m => m.Name == rest);
                if (entry == null) return $"no menu entry '{rest}'";
                menu = [];
                ContextMenu.Click(entry);
                return News();
            case "state":
                return GameState.Current!.Describe().TrimEnd();
            default:
                return $"unknown: {words[0]} (commands: /inventorycleaner, frame, click, hover, set, menu, pick, state, quit)";
        }
    }

    /// <summary>One frame, about 16 ms after the last: the framework update, then the UI draw.</summary>
    public void Frame()
    {
        Thread.Sleep(16);
        framework.Tick();
        Renderer.NewFrame();
        Interface.Builder.RaiseDraw();
        Renderer.EndFrame();
    }

    public void Dispose() => plugin.Dispose();

    private string News() => string.Join("\n", Chat.TakeNew());
}
