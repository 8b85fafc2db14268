// Stand-in for the plugin host's contract (not served by any registry here): what the host runs
// for a task.
namespace Monq.Plugins.Abstractions;

public interface IPluginTaskStrategy
{
    Task<IDictionary<string, object>> Run(IDictionary<string, object> variables,
        IEnumerable<string>? securedVariables,
        CancellationToken cancellationToken);
}
