using System.Net;
using Agent.Plugins.Snmp.Models;

namespace Agent.Plugins.Snmp.Services;

/// <summary>
/// Polls a device for its modules and shapes the results as Prometheus metrics.
/// </summary>
public interface ISnmpScrapper
{
    Task<IEnumerable<PrometheusMetric>> Request(IEnumerable<SnmpModule> moduleRequests,
        IPEndPoint endpoint,
        Dictionary<string, string> customLabels,
        long configItemId,
        bool setModuleLabel,
        int concurrency,
        CancellationToken cancellationToken);
}
