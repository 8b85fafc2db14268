/*
 * Describes the plugin to the host as a name, command and strategy type, and registers the
 * strategy and the services it uses; the module repository is registered as a singleton, so every
 * strategy resolved from the same provider shares its stored modules.
 */
using Agent.Plugins.Snmp.Services;
using Agent.Plugins.Snmp.Services.Implementation;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Monq.Plugins.Abstractions;
using Monq.Plugins.Abstractions.Models;

namespace Agent.Plugins.Snmp;

public class PluginTaskBootstrap : IPluginTaskBootstrap
{
    private const string Name = "Snmp";
    private const string Command = "snmp";

    /// <summary>
    /// Builds a new descriptor on each read, which points the host at the strategy type registered
    /// below.
    /// </summary>
    public PluginTask PluginTask => new ( Name, Command, typeof(PluginTaskStrategy) );
    

    public void RegisterServiceProvider(IServiceCollection services, IConfiguration configuration)
    {
        services.AddTransient<PluginTaskStrategy>();
        services.AddTransient<INamedObjectManager, NamedObjectManager>();
        services.AddTransient<IMetricManager, MetricManager>();
        services.AddTransient<ISnmpModuleConfigParser, SnmpModuleConfigParser>();
        services.AddTransient<IValidationService, ValidationService>();
        services.AddScoped<IMetricConverter, MetricConverter>();
        services.AddSingleton<IModuleRepository, ModuleRepository>();
    }
}
