/*
 * One sample: name, labels (initially empty), a double value and a timestamp.
 */
namespace Agent.Plugins.Snmp.Models;

public class PrometheusMetric
{
    public required string Name { get; set; }
    public ICollection<PrometheusLabel> Labels { get; set; } = [];
    public double Sample { get; set; }
    public DateTimeOffset TimeStamp { get; set; }
}
