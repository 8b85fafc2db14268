/*
 * Groups a label name, a type, an integer-keyed text map, a fixed size and a flag.
 */
namespace Agent.Plugins.Snmp.Models;

public class SnmpIndex
{
    public string Labelname { get; set; } = "";
    public SnmpMetricTypes Type { get; set; }
    public Dictionary<int, string> EnumValues { get; set; } = [];
    public int FixedSize { get; set; }
    public bool Implied { get; set; }
}
