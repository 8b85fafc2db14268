namespace Agent.Plugins.Snmp.Models;

/// <summary>
/// SNMPv3 authentication protocol; Unknown is the unset default.
/// </summary>
public enum SnmpV3AuthProtocols
{
    Unknown,
    MD5,
    SHA,
    SHA1,
    SHA256
}
