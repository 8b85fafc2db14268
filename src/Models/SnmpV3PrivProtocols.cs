namespace Agent.Plugins.Snmp.Models;

/// <summary>
/// SNMPv3 privacy protocol; Unknown is the unset default.
/// </summary>
public enum SnmpV3PrivProtocols
{
    Unknown,
    DES,
    AES
}
