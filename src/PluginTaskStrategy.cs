/*
 * Runs one SNMP scrape task. It reads and validates the config from the task variables, then
 * rebuilds the shared module repository from an embedded JSON resource plus the config's custom
 * modules. It then resolves the target to an address and hands the selected modules to a scrapper
 * built on a version-specific loader. The collected metrics get their label values escaped and are
 * converted to text lines, which are returned under a single key. Missing modules only produce a
 * warning unless none are found at all, and a target that cannot be resolved becomes a
 * configuration exception.
 */
using Agent.Plugins.Snmp.Models;
using Agent.Plugins.Snmp.Models.Deserialization;
using Agent.Plugins.Snmp.Services;
using Agent.Plugins.Snmp.Services.Implementation;
using Monq.Plugins.Abstractions;
using Monq.Plugins.Abstractions.Exceptions;
using Monq.Plugins.Abstractions.Extensions;
using Microsoft.Extensions.Logging;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Reflection;

namespace Agent.Plugins.Snmp;

public class PluginTaskStrategy : IPluginTaskStrategy
{
    private readonly IModuleRepository _moduleRepository;
    private readonly ILogger<PluginTaskStrategy> _logger;
    private readonly IMetricConverter _metricConverter;
    private readonly ISnmpModuleConfigParser _snmpModuleConfigParser;
    private readonly ILoggerFactory _loggerFactory;
    private readonly INamedObjectManager _namedObjectManager;
    private readonly IMetricManager _metricManager;
    private readonly IValidationService _validationService;

    private const string ReturnResultName = "result";
    private const string EmbeddedModulesResourceName = "embedded_modules.json";

    public PluginTaskStrategy(
        INamedObjectManager namedObjectManager,
        IMetricManager metricManager,
        IMetricConverter metricConverter,
        ISnmpModuleConfigParser snmpModuleConfigParser,
        IModuleRepository moduleRepository,
        IValidationService validationService,
        ILoggerFactory loggerFactory)
    {
        _logger = loggerFactory.CreateLogger<PluginTaskStrategy>();
        _loggerFactory = loggerFactory;
        _moduleRepository = moduleRepository;
        _metricConverter = metricConverter;
        _snmpModuleConfigParser = snmpModuleConfigParser;
        _namedObjectManager = namedObjectManager;
        _metricManager = metricManager;
        _validationService = validationService;
    }

    public async Task<IDictionary<string, object>> Run(IDictionary<string, object> variables,
        IEnumerable<string>? securedVariables,
        CancellationToken cancellationToken)
    {
        var config = variables.ToConfig<Config>();
        _validationService.ValidateAndThrow(config);
        // Patches enum values into the custom modules before they are saved below, so the saved
        // modules carry them.
        FixCustomModules(config, variables);

        // This call must come before the custom-module loop, because it clears the repository
        // before reloading the embedded modules.
        EmbeddedModulesInit();

        // custom modules save to repository
        foreach (var customModule in config.CustomModules)
        {
            var module = customModule.Value!;
            // The dictionary key overrides whatever name the module value carries, and it is the
            // name matched against config.Modules below.
            module.Name = customModule.Key;
            _moduleRepository.Upsert(module);
        }

        var modules = _moduleRepository.GetByNames(config.Modules);
        // Collects the requested names that the repository did not return; for example, Modules
        // ["if_mib","foo"] with only if_mib known leaves ["foo"], which is logged but does not
        // stop the run.
        var nfModules = config.Modules.Except(modules.Select(m => m.Name)).ToList();
        if (nfModules.Count > 0)
        {
            _logger.LogWarning("Modules not found: \n{ModuleNames}.", string.Join(",", nfModules));
        }

        if (!modules.Any())
        {
            throw new PluginNotConfiguredException($"Modules not found.");
        }
       
        // A null from GetIpAddress, whether from a failed lookup or from no usable address, is
        // turned into a configuration error that names the bad Target.
        var ip = await GetIpAddress(config.Target, cancellationToken)
                 ?? throw new PluginNotConfiguredException($"Invalid {nameof(config.Target)} value: '{config.Target}'.");
        
        var endpoint = new IPEndPoint(ip, config.Port);

        var snmpLoader = GetSnmpLoader(config);
        var snmpScrapper = GetSnmpScrapper(snmpLoader);
        // Limits the whole scrape to ScrapeTimeout seconds; this token is separate from the
        // caller's cancellationToken, which here only reaches the DNS lookup.
        using var cts = new CancellationTokenSource(TimeSpan.FromSeconds(config.ScrapeTimeout));
        var metrics = await snmpScrapper.Request(modules, endpoint,
            config.Labels, config.ConfigItemId, config.SetModuleLabel,
            config.Concurrency, cts.Token);
        
        EscapeLabelValues(metrics);
        var strings = _metricConverter.ConvertToStrings(metrics).ToArray();

        return new Dictionary<string, object>
        {
            [ReturnResultName] = strings
        };
    }

    private static void EscapeLabelValues(IEnumerable<PrometheusMetric> metrics)
    {
        foreach (var m in metrics)
        {
            foreach (var l in m.Labels)
            {
                // Null labels and null values are skipped and left as they are.
                if (l?.Value == null)
                {
                    continue;
                }
                
                // Backslashes are doubled before quotes are escaped; the reverse order would
                // double the backslash added for each quote, so a"b\ correctly becomes a\"b\\.
                l.Value = l.Value.Replace("\\", @"\\")
                    .Replace("\"", @"\""");
            }
        }
    }

    /// <summary>
    /// Returns Target itself when it parses as an address. Otherwise it resolves Target through
    /// DNS, prefers the first IPv4 entry and falls back to the first IPv6 one. It returns null when
    /// neither exists or when resolution throws.
    /// </summary>
    private async Task<IPAddress?> GetIpAddress(string target, CancellationToken cancellationToken)
    {
        // В конфиге задаётся произвольный Target.
        if (IPAddress.TryParse(target, out var ipAddress) && ipAddress is not null)
        {
            // Если определили адрес - возвращаем его.
            return ipAddress;
        }
        // Если target нельзя преобразовать в ip-адрес - резолвим и ищем IPv4 или IPv6.
        try
        {
            var ipHostEntry = await Dns.GetHostEntryAsync(target, cancellationToken);
            if (ipHostEntry is null)
            {
                return null;
            }

            var ipv4 = ipHostEntry.AddressList.FirstOrDefault(addr =>
                addr.AddressFamily == AddressFamily.InterNetwork);
            if (ipv4 is not null)
            {
                return ipv4;
            }

            var ipv6 = ipHostEntry.AddressList.FirstOrDefault(addr =>
                addr.AddressFamily == AddressFamily.InterNetworkV6);
            return ipv6;
        }
        catch (Exception ex)
        {
            // Any exception, including cancellation of the lookup, is logged as a warning and
            // reported as null, so Run raises the configuration error.
            _logger.LogWarning("DNS-resolve failure; host: '{Host}'; details: {Error}", target, ex.Message);
            return null;
        }
    }

    private SnmpScrapper GetSnmpScrapper(ISnmpLoader snmpLoader)
    {
        return new SnmpScrapper(_namedObjectManager, snmpLoader, _metricManager, _loggerFactory);
    }

    /// <summary>
    /// Picks the loader implementation from the configured SNMP version; any other version value
    /// throws NotSupportedException.
    /// </summary>
    private ISnmpLoader GetSnmpLoader(Config config)
    {
        return config.Version switch
        {
            SnmpVersions.V1 => new SnmpLoaderV1(config, _loggerFactory),
            SnmpVersions.V2c => new SnmpLoaderV2(config, _loggerFactory),
            SnmpVersions.V3 => new SnmpLoaderV3(config, _loggerFactory),
            _ => throw new NotSupportedException($"{nameof(config.Version)}: {config.Version}.")
        };
    }

    private void EmbeddedModulesInit()
    {
        _moduleRepository.Clear();
        
        // watch times the whole load including parsing, while readModuleWatch stops once the
        // resource text has been read.
        var watch = Stopwatch.StartNew();
        var readModuleWatch = Stopwatch.StartNew();
        var assembly = Assembly.GetExecutingAssembly();
        // Uses the first manifest resource whose name ends with the file name.
        var resourceName = assembly.GetManifestResourceNames()
            .FirstOrDefault(name => name.EndsWith(EmbeddedModulesResourceName));
        if (resourceName == null)
        {
            // Load failures are logged rather than thrown, so the run continues with only the
            // custom modules in the repository.
            _logger.LogError("Embedded modules was not loaded: resource '{File}' not exists.", EmbeddedModulesResourceName);
            return;
        }

        using var stream = assembly.GetManifestResourceStream(resourceName);
        if (stream == null)
        {
            _logger.LogError("Embedded modules was not loaded: read content failure.");
            return;
        }
        
        using var reader = new StreamReader(stream);
        var result = reader.ReadToEnd();
        readModuleWatch.Stop();
        try
        {
            var modules = _snmpModuleConfigParser.ParseJson(result);
            _moduleRepository.Add(modules);
            watch.Stop();
            _logger.LogInformation("Embedded modules was loaded in {Elapsed}ms. count={Count}; read: {ReadElapsed}ms.",
                watch.ElapsedMilliseconds, modules.Count(), readModuleWatch.ElapsedMilliseconds);
        }
        catch (Exception)
        {
            _logger.LogError("Embedded modules was not loaded: deserialize failure.");
        }
        
    }
    /// <summary>
    /// Re-reads the variables as TmpConfig and copies enum values whose keys parse as integers into
    /// the same-named metric of the matching custom module in config. Modules or metrics missing
    /// from config are skipped, as are non-integer keys, and TryAdd keeps any value already present
    /// for a key. For example, key "2" with value "down" adds 2 → "down", while key "x" is ignored.
    /// </summary>
    private static void FixCustomModules(Config config, IDictionary<string, object> variables)
    {
        var tmpConfig = variables.ToConfig<TmpConfig>();
        foreach (var tmpSnmpModule in tmpConfig.CustomModules)
        {
            if (!config.CustomModules.TryGetValue(tmpSnmpModule.Key, out var module) || module == null)
            {
                continue;
            }
            
            foreach (var metric in tmpSnmpModule.Value.Metrics)
            {
                if (metric.EnumValues.Count == 0)
                {
                    continue;
                }

                // Only the first metric with this name receives the values.
                var saveModuleMetric = module.Metrics.FirstOrDefault(m => m.Name == metric.Name);
                if (saveModuleMetric == null)
                {
                    continue;
                }
                
                foreach (var enumValue in metric.EnumValues)
                {
                    if (!int.TryParse(enumValue.Key, out var intKey))
                    {
                        continue;
                    }

                    saveModuleMetric.EnumValues.TryAdd(intKey, enumValue.Value);
                }
            }
        }
    }
}
