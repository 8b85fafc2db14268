// Stand-in for the plugin host's contract (not served by any registry here): a task's name, its
// command and the strategy type the host resolves from the plug-in's services.
namespace Monq.Plugins.Abstractions.Models;

public record PluginTask(string Name, string Command, Type StrategyType);
