namespace Agent.Plugins.Snmp.Models;

/// <summary>
/// Represents an item of the tree as a MIB
/// </summary>
public class NamedObject
{
    /// <summary>
    /// MIB node name paired with its OID; Values holds one entry per table row.
    /// </summary>
    public required string Name { get; set; }
    public ICollection<NamedObjectItemValue> Values { get; set; } = [];
    public required string Oid { get; set; }
    public SnmpMetricTypes Type { get; set; }
}
