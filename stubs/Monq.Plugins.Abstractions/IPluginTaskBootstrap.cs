// Stand-in for the plugin host's contract (not served by any registry here): the entry point the
// host loads from a plug-in.
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Monq.Plugins.Abstractions.Models;

namespace Monq.Plugins.Abstractions;

public interface IPluginTaskBootstrap
{
    PluginTask PluginTask { get; }

    void RegisterServiceProvider(IServiceCollection services, IConfiguration configuration);
}
