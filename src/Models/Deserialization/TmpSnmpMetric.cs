using System.Text.Json.Serialization;

namespace Agent.Plugins.Snmp.Models.Deserialization;

/// <summary>
/// A custom metric as TmpConfig reads it: its name and enum values keyed by string.
/// </summary>
public class TmpSnmpMetric
{
    public string Name { get; set; } = "";

    [JsonPropertyName(name: "enum_values")]
    public Dictionary<string, string> EnumValues { get; set; } = [];
}
