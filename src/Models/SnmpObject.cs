/*
 * An OID with its value; Value starts null despite its non-nullable type.
 */
namespace Agent.Plugins.Snmp.Models;

public class SnmpObject
{
    public required string Oid { get; set; }
    public SnmpValue Value { get; set; } = null!;
}
