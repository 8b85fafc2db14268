// Stand-in for the plugin host's contract (not served by any registry here): a task whose
// configuration can not be run.
namespace Monq.Plugins.Abstractions.Exceptions;

public class PluginNotConfiguredException(string message) : Exception(message);
