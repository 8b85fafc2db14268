/*
 * Groups a metric type, a label-name list, one label name and an OID; the strings and list start
 * empty.
 */
using System.Text.Json.Serialization;

namespace Agent.Plugins.Snmp.Models;

public class Lookup
{
    public SnmpMetricTypes Type { get; set; }
    public IEnumerable<string> Labels { get; set; } = [];
    public string Labelname { get; set; } = "";
    public string Oid { get; set; } = "";
}
