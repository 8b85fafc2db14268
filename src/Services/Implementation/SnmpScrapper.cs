/*
 * Collects SNMP data from one device for a set of modules and turns it into Prometheus metrics.
 * Request runs modules in parallel, up to the configured concurrency. For each module it loads
 * walk OIDs first, then get OIDs, then lookup tables not already covered by those two. The merged
 * values per module go to the named-object and metric managers in the order of the input list. An
 * up metric, per-module duration metrics and a shared timestamp are added at the end.
 */
using System.Collections.Concurrent;
using Agent.Plugins.Snmp.Extensions;
using Agent.Plugins.Snmp.Models;
using Microsoft.Extensions.Logging;
using System.Net;
using System.Diagnostics;

namespace Agent.Plugins.Snmp.Services.Implementation;

/// <summary>
/// Роль, выполняющая выгрузку SNMP-данных с устройств в формате Prometheus метрик.
/// </summary>
public class SnmpScrapper : ISnmpScrapper
{
	private readonly INamedObjectManager _namedObjectManager;
	private readonly ISnmpLoader _snmpLoader;
	private readonly IMetricManager _metricManager;
	private readonly ILogger<SnmpScrapper> _logger;

	/// <summary>
	/// Инициализирует новый экземпляр роли.
	/// </summary>
	/// <param name="namedObjectManager">Именованных объектов менеджер.</param>
	/// <param name="snmpLoader">SNMP данных загрузчик.</param>
	/// <param name="metricManager">Метрик менеджер.</param>
	/// <param name="loggerFactory">Factory для создания логгеров.</param>
	public SnmpScrapper(INamedObjectManager namedObjectManager, ISnmpLoader snmpLoader, IMetricManager metricManager, ILoggerFactory loggerFactory)
	{
		_logger = loggerFactory.CreateLogger<SnmpScrapper>();
		_snmpLoader = snmpLoader;
		_namedObjectManager = namedObjectManager;
		_metricManager = metricManager;
	}

	/// <inheritdoc />
	public async Task<IEnumerable<PrometheusMetric>> Request(IEnumerable<SnmpModule> moduleRequests,
		IPEndPoint endpoint,
		Dictionary<string, string> customLabels,
		long configItemId,
		bool setModuleLabel,
		int concurrency,
		CancellationToken cancellationToken)
	{
		// The token is passed to the loop, so cancelling it stops new modules from being scheduled
		// and surfaces here as OperationCanceledException.
		var parallelOptions = new ParallelOptions { MaxDegreeOfParallelism = concurrency, CancellationToken = cancellationToken };
		// Both maps are concurrent because the loop body runs on several threads at once. They are
		// keyed by module name, so if two modules share a name, TryAdd keeps whichever finished
		// first.
		var durationMap = new ConcurrentDictionary<string, TimeSpan>();
		var rawData = new ConcurrentDictionary<string, Dictionary<string, SnmpValue>>();

		try
		{
			await Parallel.ForEachAsync(moduleRequests, parallelOptions, async (moduleRequest, itemCancellationToken) =>
			{
				var sw = Stopwatch.StartNew();
				var walkResults = await LoadWalk(moduleRequest, endpoint, itemCancellationToken);
				var getResults = await LoadGet(moduleRequest, walkResults.Select(r => r.Oid), endpoint, itemCancellationToken);
				// Lookups depend on the OIDs from walk and get, so the three loads must stay in
				// this order.
				var lookupResults = await LoadLookupIndexes(moduleRequest, walkResults.Select(r => r.Oid).Concat(getResults.Select(r => r.Oid)), endpoint, itemCancellationToken);
				sw.Stop();
				// DistinctBy keeps the first occurrence, so for a repeated OID the walk value wins
				// over get, and get wins over lookup. Without it, ToDictionary would throw on a
				// duplicate key.
				var moduleDictionary = walkResults.Concat(getResults).Concat(lookupResults).DistinctBy(x => x.Oid).ToDictionary(x => x.Oid, x => x.Value);
				// Data is stored only after all three loads finish, so a module interrupted by
				// cancellation contributes nothing.
				rawData.TryAdd(moduleRequest.Name, moduleDictionary);
				durationMap.TryAdd(moduleRequest.Name, sw.Elapsed);
			});
		}
		catch (OperationCanceledException)
		{
			// Cancellation does not abort the scrape: modules that already finished still produce
			// metrics below.
			_logger.LogError("Loading SNMP-data was terminated: сonnection timeout.");
		}

		var result = new List<PrometheusMetric>();

		// Modules are handled in input order, not completion order, and any module missing from
		// rawData is skipped.
		foreach (var moduleRequest in moduleRequests)
		{
			if (rawData.TryGetValue(moduleRequest.Name, out var moduleData) && moduleData != null)
			{
				var namedObjects = _namedObjectManager.FormNamedObjects(moduleRequest, moduleData);
				var formed = _metricManager.FormForModule(namedObjects, moduleRequest, endpoint.Address.ToString(), configItemId, customLabels, setModuleLabel);

				foreach (var metric in formed)
				{
					result.Add(metric);
				}
			}
		}

		// This is computed before the up and duration metrics are added. It is true only if at
		// least one module produced a metric; for example, if every module returned no data, up is
		// reported as false.
		var isUp = result.Count > 0;

		if (!isUp)
			_logger.LogWarning("The device is unavailable.");

		var upMetric = _metricManager.FormUp(isUp, endpoint.Address.ToString(), configItemId, customLabels);
		var durationMetrics = _metricManager.FormDurationForModules(durationMap, endpoint.Address.ToString(), configItemId, customLabels);

		result.Add(upMetric);
		result.AddRange(durationMetrics);

		// moment of witness
		var now = DateTimeOffset.UtcNow;
		// Every metric gets one timestamp, taken after all metrics have been formed.
		result.ForEach(m => m.TimeStamp = now);

		return result;
	}

	/// <summary>
	/// Walks each configured OID in turn. Failed walks are counted and skipped, and cancellation
	/// propagates to Request.
	/// </summary>
	private async Task<IEnumerable<SnmpObject>> LoadWalk(SnmpModule moduleRequest, IPEndPoint endpoint, CancellationToken cancellationToken)
	{
		var walkTasks = new List<Task<IEnumerable<SnmpObject>>>();

		var failureCount = 0;
		var sw = Stopwatch.StartNew();

		foreach (var walkOid in moduleRequest.Walk)
		{
			try
			{
				// Each walk is awaited before the next one starts, so walks run one at a time. A
				// walk that throws is counted as a failure and is not added to walkTasks; a
				// cancellation ends the module, so it stores no partial data.
				var walkTask = _snmpLoader.Walk(walkOid, endpoint, true, true, cancellationToken);
				await walkTask;
				walkTasks.Add(walkTask);
			}
			catch (Exception ex) when (ex is not OperationCanceledException)
			{
				failureCount++;
			}
		}
		// Every task in walkTasks has already completed, so this only rethrows nothing, and
		// t.Result below does not block.
		await Task.WhenAll(walkTasks);
		sw.Stop();

		var results = walkTasks.SelectMany(t => t.Result).ToList();
		
		_logger.LogInformation("Load walk for module '{Module}' finished; successfulCount={Count}, failuredCount={FailureCount} elapsed={Elapsed}ms.", 
			moduleRequest.Name, results.Count, failureCount, sw.ElapsedMilliseconds);
		
		return results;
	}

	/// <summary>
	/// Requests each Get OID in turn. A failing OID is counted and skipped, and totalCount counts
	/// returned objects rather than OIDs. With no Get OIDs it returns at once without logging.
	/// </summary>
	private async Task<IEnumerable<SnmpObject>> LoadGet(SnmpModule module, IEnumerable<string> excludeOids, IPEndPoint endpoint, CancellationToken cancellationToken)
	{
		if (!module.Get.Any())
		{
			return Array.Empty<SnmpObject>();
		}
		var results = new List<SnmpObject>();

		var swTotal = Stopwatch.StartNew();
		var totalCount = 0;
		var failureCount = 0;
		foreach (var oid in module.Get)
		{
			try
			{
				var value = await _snmpLoader.Get(oid, endpoint, cancellationToken);
				results.AddRange(value);

				totalCount += value.Count();
			}
			catch (Exception ex) when (ex is not OperationCanceledException)
			{
				failureCount++;
			}
		}
		swTotal.Stop();

		_logger.LogInformation("Load get for module '{Module}' finished; successfulCount={Count}, failuredCount={FailureCount} elapsed={Elapsed}ms.",
			module.Name, totalCount, failureCount, swTotal.ElapsedMilliseconds);

		return results;
	}

	private async Task<IEnumerable<SnmpObject>> LoadLookupIndexes(SnmpModule moduleRequest, IEnumerable<string> excludeOids, IPEndPoint endpoint, CancellationToken cancellationToken)
	{
		// Collects the distinct, non-empty lookup OIDs across all metrics. It drops any OID for
		// which SnmpExtensions.CheckOidSubitem matches an OID already loaded by walk or get, so a
		// lookup table is walked only when it is not already present.
		var lookupTables = moduleRequest.Metrics
			.SelectMany(m => m.Lookups)
			.Where(l => !string.IsNullOrEmpty(l.Oid))
			.DistinctBy(l => l.Oid)
			.ToList()
			.Select(l => l.Oid)
			.ToList()
			.Where(l => !excludeOids.Any(e => SnmpExtensions.CheckOidSubitem(e, l, 0, out _)))
			.ToList();

		// When nothing is left to load, it returns without logging.
		if (lookupTables.Count == 0)
		{
			return Array.Empty<SnmpObject>();
		}
		var results = new List<SnmpObject>();

		var swTotal = Stopwatch.StartNew();
		var totalCount = 0;
		var failureCount = 0;
		foreach (var oid in lookupTables)
		{
			try
			{
				// Lookup tables are walked one OID at a time; a failure in one does not stop the
				// others.
				var value = await _snmpLoader.Walk(oid, endpoint, true, true, cancellationToken);
				results.AddRange(value);

				totalCount += value.Count();
			}
			catch (Exception ex) when (ex is not OperationCanceledException)
			{
				failureCount++;
			}
		}
		swTotal.Stop();

		_logger.LogInformation("Load lookups for module '{Module}' finished; successfulCount={Count}, failuredCount={FailureCount} elapsed={Elapsed}ms.",
			moduleRequest.Name, totalCount, failureCount, swTotal.ElapsedMilliseconds);

		return results;
	}
}
