namespace Agent.Plugins.Snmp.Models;

/// <summary>
/// SNMP protocol version of a task.
/// </summary>
public enum SnmpVersions
{
    V1 = 1,
    V2c = 2,
    V3 = 3
}
