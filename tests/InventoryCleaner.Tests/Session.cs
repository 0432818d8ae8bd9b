using Host;
using StandIn;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace InventoryCleaner.Tests;

/// <summary>The sample game with the plug-in loaded by the example host, in a config folder of its own.</summary>
internal sealed class Session : IDisposable
{
    public Session(Action<GameState>? changeGame = null, Action<string>? beforeLoad = null)
    {
        ConfigFolder = Directory.CreateTempSubdirectory("inventorycleaner-tests").FullName;
        Game = GameState.Read(Path.Combine(AppContext.BaseDirectory, "sample-game.json"));
        changeGame?.Invoke(Game);
        Game.Start();
        beforeLoad?.Invoke(ConfigFolder);
        Host = new PluginHost(typeof(Plugin).Assembly, ConfigFolder);
    }

    public GameState Game { get; }
    public PluginHost Host { get; }
    public Plugin Plugin => (Plugin)Host.Plugin;
    public string ConfigFolder { get; }
    public string ConfigFile => File.ReadAllText(Path.Combine(ConfigFolder, "InventoryCleaner.json"));
    public string ThemeFile => File.ReadAllText(Path.Combine(ConfigFolder, "hub-theme.json"));

    /// <summary>Runs the lines in order and returns what the last one printed.</summary>
    public string Run(params string[] lines) => lines.Select(Host.Run).ToList()[^1];

    /// <summary>Fills every empty slot of the container with the item, leaving the last few free.</summary>
    public void Fill(FFXIVClientStructs.FFXIV.Client.Game.InventoryType type, int size, uint itemId, int leaveFree = 0)
    {
        for (var i = 0; i < size - leaveFree; i++)
            if (Game.ItemAt(type, i) == 0) Game.Place(type, i, itemId);
    }

    public void Dispose()
    {
        Host.Dispose();
        Directory.Delete(ConfigFolder, recursive: true);
    }
}
