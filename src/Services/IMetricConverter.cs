using Agent.Plugins.Snmp.Models;

namespace Agent.Plugins.Snmp.Services;

/// <summary>
/// Writes metrics as Prometheus text lines.
/// </summary>
public interface IMetricConverter
{
    IEnumerable<string> ConvertToStrings(IEnumerable<PrometheusMetric> metrics);
}
