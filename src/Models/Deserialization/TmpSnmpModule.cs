namespace Agent.Plugins.Snmp.Models.Deserialization;

/// <summary>
/// A custom module as TmpConfig reads it: only its metrics.
/// </summary>
public class TmpSnmpModule
{
    public IEnumerable<TmpSnmpMetric> Metrics { get; set; } = [];
}
