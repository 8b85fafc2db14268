/*
 * One value under a named object, keyed by index and OID; SnmpValue may be null.
 */
namespace Agent.Plugins.Snmp.Models;

public class NamedObjectItemValue
{
    public required string Index { get; set; }
    public required string Oid { get; set; }
    public SnmpValue? SnmpValue { get; set; }
}
