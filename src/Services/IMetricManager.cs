using Agent.Plugins.Snmp.Models;

namespace Agent.Plugins.Snmp.Services;

/// <summary>
/// Forms Prometheus metrics from named objects.
/// </summary>
public interface IMetricManager
{
    /// <summary>
    /// The samples of one module's metrics.
    /// </summary>
    IEnumerable<PrometheusMetric> FormForModule(IDictionary<string, NamedObject> namedObjects, SnmpModule moduleRequest,
        string target, long configItemId, Dictionary<string, string> customLabels, bool setModuleLabel);

    /// <summary>
    /// The up sample: 1 when the device answered, else 0.
    /// </summary>
    PrometheusMetric FormUp(bool available, string target, long configItemId, Dictionary<string, string> customLabels);

    /// <summary>
    /// One scrape duration sample per module, in seconds.
    /// </summary>
    IEnumerable<PrometheusMetric> FormDurationForModules(IDictionary<string, TimeSpan> durationMap, string target,
        long configItemId, Dictionary<string, string> customLabels);
}
