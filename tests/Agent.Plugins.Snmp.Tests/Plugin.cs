/*
 * Acts as the host side of a run for RuleTests and DeviceTests. The same object is both the logger
 * provider and the logger for every category, so messages from all services go into one queue that
 * tests read after Run returns.
 */
using System.Collections.Concurrent;
using System.Text.Json;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Monq.Plugins.Abstractions;

namespace Agent.Plugins.Snmp.Tests;

/// <summary>
/// Runs a task as the host does: the bootstrap registers the services, the strategy type is
/// resolved and run with the task's variables; log messages are kept.
/// </summary>
public sealed class Plugin : ILoggerProvider, ILogger
{
    public ConcurrentQueue<string> Logs { get; } = new();

    public async Task<string[]> Run(string taskJson)
    {
        var services = new ServiceCollection().AddLogging(logging => logging.AddProvider(this));
        var bootstrap = new PluginTaskBootstrap();
        bootstrap.RegisterServiceProvider(services, new ConfigurationBuilder().Build());
        await using var provider = services.BuildServiceProvider();
        using var scope = provider.CreateScope();
        var strategy = (IPluginTaskStrategy)scope.ServiceProvider.GetRequiredService(bootstrap.PluginTask.StrategyType);
        // With object as the value type, System.Text.Json returns each value as a JsonElement.
        var variables = JsonSerializer.Deserialize<Dictionary<string, object>>(taskJson)!;
        var output = await strategy.Run(variables, null, CancellationToken.None);
        // The result entry is expected to be a string array of exposition lines; any other type
        // throws here.
        return (string[])output["result"];
    }

    public ILogger CreateLogger(string categoryName) => this;

    public IDisposable? BeginScope<TState>(TState state) where TState : notnull => null;

    public bool IsEnabled(LogLevel logLevel) => true;

    public void Log<TState>(LogLevel logLevel, EventId eventId, TState state, Exception? exception,
        Func<TState, Exception?, string> formatter) => Logs.Enqueue(formatter(state, exception));

    /// <summary>
    /// Dispose does nothing, so Logs stays readable after the service provider is disposed.
    /// </summary>
    public void Dispose()
    {
    }
}
