namespace Agent.Plugins.Snmp.Models;

/// <summary>
/// How a metric's value is turned into samples.
/// </summary>
public enum SnmpMetricTypes
{
    Gauge,
    Counter,
    DisplayString,
    PhysAddress48,
    DateAndTime,
    InetAddressIPv4,
    OctetString,
    EnumAsStateSet,
    EnumAsInfo
}
