/*
 * Defines one metric by required name and OID plus type, help, offset, scale, index and lookup
 * lists, regex rules and a text map; two properties use snake_case JSON names.
 */
using System.Text.Json.Serialization;

namespace Agent.Plugins.Snmp.Models;

public class SnmpMetric
{
    public required string Name { get; set; }
    
    public required string Oid { get; set; }

    public SnmpMetricTypes Type { get; set; }

    public string? Help { get; set; }

    public double Offset { get; set; } = 0;
    /// <summary>
    /// No initializer, so Scale is 0 unless set.
    /// </summary>
    public double Scale { get; set; }
    public IEnumerable<SnmpIndex> Indexes { get; set; } = [];
    public IEnumerable<Lookup> Lookups { get; set; } = [];

    [JsonPropertyName(name: "regex_extracts")]
    public Dictionary<string, List<RegexpExtract>> RegexExtracts { get; set; } = [];

    public string DatetimePattern { get; set; } = "";

    [JsonPropertyName(name: "enum_values")]
    public Dictionary<int, string> EnumValues { get; set; } = [];
}
