namespace Agent.Plugins.Snmp.Models;

/// <summary>
/// SNMPv3 security level; None is the unset default.
/// </summary>
public enum SnmpV3SecurityLevels
{
    None,
    NoAuthNoPriv,
    AuthNoPriv,
    AuthPriv
}
