// The host's part, and no more: registers the plug-in's services, resolves its strategy, runs it
// with a task's variables read from the JSON file named on the command line and prints each line
// of "result". Logs go to standard error.
using System.Text.Json;
using Agent.Plugins.Snmp;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Monq.Plugins.Abstractions;

var services = new ServiceCollection()
    .AddLogging(logging => logging.AddConsole(options => options.LogToStandardErrorThreshold = LogLevel.Trace));
var bootstrap = new PluginTaskBootstrap();
bootstrap.RegisterServiceProvider(services, new ConfigurationBuilder().Build());

await using var provider = services.BuildServiceProvider();
using var scope = provider.CreateScope();
var strategy = (IPluginTaskStrategy)scope.ServiceProvider.GetRequiredService(bootstrap.PluginTask.StrategyType);
var variables = JsonSerializer.Deserialize<Dictionary<string, object>>(File.ReadAllText(args[0]))!;
var output = await strategy.Run(variables, null, CancellationToken.None);
foreach (var line in (IEnumerable<string>)output["result"])
{
    Console.WriteLine(line);
}
