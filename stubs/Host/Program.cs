// The example host's start: loads the stand-in game from a JSON file and the plug-in, then reads typed lines.
// Usage: Host [GAME.json] [CONFIG-FOLDER]
using System.Reflection;
using Host;
using StandIn;

var gameFile = args.Length > 0 ? args[0] : "stubs/sample-game.json";
var configFolder = args.Length > 1 ? args[1] : Path.Combine(Path.GetTempPath(), "inventorycleaner-host", "pluginConfigs");

GameState.Load(gameFile);
using var host = new PluginHost(Assembly.Load("InventoryCleaner"), configFolder);
Console.WriteLine($"InventoryCleaner loaded with {gameFile}; plug-in configs in {configFolder}. Type 'quit' to leave.");
while (Console.ReadLine() is { } line && line.Trim() != "quit")
{
    var output = host.Run(line);
    if (output.Length > 0) Console.WriteLine(output);
}
