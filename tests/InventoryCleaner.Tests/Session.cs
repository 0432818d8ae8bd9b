using Host;
using StandIn;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace InventoryCleaner.Tests;

/// <summary>The sample game with the plug-in loaded by the example host, in a config folder of its own.</summary>
internal sealed class Session : IDisposable
{
    public Session(Action<string>? beforeLoad = null)
    {
        ConfigFolder = Directory.CreateTempSubdirectory("inventorycleaner-tests").FullName;
        Game = GameState.Load(Path.Combine(AppContext.BaseDirectory, "sample-game.json"));
        beforeLoad?.Invoke(ConfigFolder);
        Host = new PluginHost(typeof(Plugin).Assembly, ConfigFolder);
    }

    public GameState Game { get; }
    public PluginHost Host { get; }
    public string ConfigFolder { get; }
    public string ConfigFile => File.ReadAllText(Path.Combine(ConfigFolder, "InventoryCleaner.json"));

    /// <summary>Runs the lines in order and returns what the last one printed.</summary>
    public string Run(params string[] lines) => lines.Select(Host.Run).ToList()[^1];

    public void Dispose()
    {
        Host.Dispose();
        Directory.Delete(ConfigFolder, recursive: true);
    }
}
