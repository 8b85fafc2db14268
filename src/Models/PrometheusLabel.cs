/*
 * A name/value string pair; both are required in the object initializer.
 */
namespace Agent.Plugins.Snmp.Models;

public class PrometheusLabel
{
    public required string Name { get; set; }
    public required string Value { get; set; }
}
