/*
 * Serves a fixed, in-memory list of OID/value pairs through the ISnmpLoader contract, with no
 * network access. Walk ignores every argument, including the target OID, endpoint, bulk and
 * subtree flags and cancellation token, and completes immediately with the whole static array, so
 * each walk returns the same rows in the same order. Get is not supported and throws on every
 * call. The rows span four OID prefixes and use three value kinds (IP, octet string and integer),
 * so code consuming a walk receives several tables mixed together in one result.
 */
using System.Net;
using Agent.Plugins.Snmp.Models;
using Lextm.SharpSnmpLib;

namespace Agent.Plugins.Snmp.Services.Implementation.Fake;

/// <summary>
/// Holds no instance state, so every instance behaves the same and shares the one static array. The
/// array is readonly, but its SnmpObject elements have settable properties, and each call hands out
/// those same objects: assigning a new Value to an entry from one walk changes what every later
/// walk returns, on any instance in the process.
/// </summary>
public class FakeSnmpLoader : ISnmpLoader
{
    /// <summary>
    /// Entries keep their written order, which is not sorted by OID: the ...11.1.1.8.x rows come
    /// before ...11.1.1.4.x and ...11.1.1.5.x, so nothing reading this list may assume
    /// lexicographic order. Under ...11.1.1, parts 2, 3 and 8 end in 1, 3, 4, 6, 17, 22 and 23,
    /// while parts 4 and 5 end in 1, 3, 4, 6, 17, 22 and 24; grouping those rows by last component
    /// gives ending 23 with no part 4 or 5 value and ending 24 with only those two. Every
    /// octet-string entry passes an empty collection as its second constructor argument.
    /// </summary>
    private static readonly SnmpObject[] _neighborWalkData =
    [
        new SnmpObject
        {
            // Each entry is a full dotted OID with one value, and within a run only the trailing
            // component changes: this entry and the six after it share
            // 1.3.6.1.4.1.14988.1.1.11.1.1.2 and end in 1, 3, 4, 6, 17, 22 and 23. Later runs have
            // the same shape: 1.3.6.1.2.1.31.1.1.1.1 with endings 1 to 5, 24, 31 and 34 to 51;
            // 1.3.6.1.4.1.14988.1.1.15.1.1.N.5 for N from 1 to 6, where the next-to-last component
            // varies and every ending is 5; and 1.3.6.1.4.1.14988.1.1.2.1.1.2 with non-contiguous
            // endings from 52 to 1872.
            Oid = "1.3.6.1.4.1.14988.1.1.11.1.1.2.1",
            Value = new SnmpValue.IpValue("10.8.8.1"),
        },
        new SnmpObject
        {
            Oid = "1.3.6.1.4.1.14988.1.1.11.1.1.2.3",
            Value = new SnmpValue.IpValue("10.8.11.6"),
        },
        new SnmpObject
        {
            Oid = "1.3.6.1.4.1.14988.1.1.11.1.1.2.4",
            Value = new SnmpValue.IpValue("0.0.0.0"),
        },
        new SnmpObject
        {
            Oid = "1.3.6.1.4.1.14988.1.1.11.1.1.2.6",
            Value = new SnmpValue.IpValue("0.0.0.0"),
        },
        new SnmpObject
        {
            Oid = "1.3.6.1.4.1.14988.1.1.11.1.1.2.17",
            Value = new SnmpValue.IpValue("192.168.253.20"),
        },
        new SnmpObject
        {
            Oid = "1.3.6.1.4.1.14988.1.1.11.1.1.2.22",
            Value = new SnmpValue.IpValue("192.168.121.1"),
        },
        new SnmpObject
        {
            Oid = "1.3.6.1.4.1.14988.1.1.11.1.1.2.23",
            Value = new SnmpValue.IpValue("192.168.253.30"),
        },
        new SnmpObject
        {
            Oid = "1.3.6.1.4.1.14988.1.1.11.1.1.3.1",
            Value = new SnmpValue.OctetStringValue("00:00:00:00:00:00", []),
        },
        new SnmpObject
        {
            Oid = "1.3.6.1.4.1.14988.1.1.11.1.1.3.3",
            Value = new SnmpValue.OctetStringValue("00:00:00:00:00:00", []),
        },
        new SnmpObject
        {
            Oid = "1.3.6.1.4.1.14988.1.1.11.1.1.3.4",
            Value = new SnmpValue.OctetStringValue("C0-A0-BB-3F-21-01", []),
        },
        new SnmpObject
        {
            Oid = "1.3.6.1.4.1.14988.1.1.11.1.1.3.6",
            Value = new SnmpValue.OctetStringValue("F0-9F-C2-59-8D-1A", []),
        },
        new SnmpObject
        {
            Oid = "1.3.6.1.4.1.14988.1.1.11.1.1.3.17",
            Value = new SnmpValue.OctetStringValue("F0-9F-C2-58-8D-1A", []),
        },
        new SnmpObject
        {
            Oid = "1.3.6.1.4.1.14988.1.1.11.1.1.3.22",
            Value = new SnmpValue.OctetStringValue("00:00:00:00:00:00", []),
        },
        new SnmpObject
        {
            Oid = "1.3.6.1.4.1.14988.1.1.11.1.1.3.23",
            Value = new SnmpValue.OctetStringValue("00-27-22-DC-E1-28", []),
        },
        new SnmpObject
        {
            Oid = "1.3.6.1.4.1.14988.1.1.11.1.1.8.1",
            Value = new SnmpValue.Int32Value(48),
        },
        new SnmpObject
        {
            Oid = "1.3.6.1.4.1.14988.1.1.11.1.1.8.3",
            Value = new SnmpValue.Int32Value(51),
        },
        new SnmpObject
        {
            Oid = "1.3.6.1.4.1.14988.1.1.11.1.1.8.4",
            Value = new SnmpValue.Int32Value(1),
        },
        new SnmpObject
        {
            Oid = "1.3.6.1.4.1.14988.1.1.11.1.1.8.6",
            Value = new SnmpValue.Int32Value(2),
        },
        new SnmpObject
        {
            Oid = "1.3.6.1.4.1.14988.1.1.11.1.1.8.17",
            Value = new SnmpValue.Int32Value(2),
        },
        new SnmpObject
        {
            Oid = "1.3.6.1.4.1.14988.1.1.11.1.1.8.22",
            Value = new SnmpValue.Int32Value(47),
        },
        new SnmpObject
        {
            Oid = "1.3.6.1.4.1.14988.1.1.11.1.1.8.23",
            Value = new SnmpValue.Int32Value(2),
        },
        new SnmpObject
        {
            Oid = "1.3.6.1.4.1.14988.1.1.11.1.1.4.1",
            Value = new SnmpValue.OctetStringValue("6.47.6 (stable)", []),
        },
        new SnmpObject
        {
            Oid = "1.3.6.1.4.1.14988.1.1.11.1.1.4.3",
            Value = new SnmpValue.OctetStringValue("6.49.13 (stable)", []),
        },
        new SnmpObject
        {
            Oid = "1.3.6.1.4.1.14988.1.1.11.1.1.4.4",
            Value = new SnmpValue.OctetStringValue("", []),
        },
        new SnmpObject
        {
            Oid = "1.3.6.1.4.1.14988.1.1.11.1.1.4.6",
            Value = new SnmpValue.OctetStringValue("", []),
        },
        new SnmpObject
        {
            Oid = "1.3.6.1.4.1.14988.1.1.11.1.1.4.17",
            Value = new SnmpValue.OctetStringValue("XW.v6.3.2", []),
        },
        new SnmpObject
        {
            Oid = "1.3.6.1.4.1.14988.1.1.11.1.1.4.22",
            Value = new SnmpValue.OctetStringValue("6.47.6 (stable)", []),
        },
        new SnmpObject
        {
            Oid = "1.3.6.1.4.1.14988.1.1.11.1.1.4.24",
            Value = new SnmpValue.OctetStringValue("XM.v6.3.11", []),
        },
        new SnmpObject
        {
            Oid = "1.3.6.1.4.1.14988.1.1.11.1.1.5.1",
            Value = new SnmpValue.OctetStringValue("MikroTik", []),
        },
        new SnmpObject
        {
            Oid = "1.3.6.1.4.1.14988.1.1.11.1.1.5.3",
            Value = new SnmpValue.OctetStringValue("MikroTik", []),
        },
        new SnmpObject
        {
            Oid = "1.3.6.1.4.1.14988.1.1.11.1.1.5.4",
            Value = new SnmpValue.OctetStringValue("", []),
        },
        new SnmpObject
        {
            Oid = "1.3.6.1.4.1.14988.1.1.11.1.1.5.6",
            Value = new SnmpValue.OctetStringValue("", []),
        },
        new SnmpObject
        {
            Oid = "1.3.6.1.4.1.14988.1.1.11.1.1.5.17",
            Value = new SnmpValue.OctetStringValue("LiteBeam M5", []),
        },
        new SnmpObject
        {
            Oid = "1.3.6.1.4.1.14988.1.1.11.1.1.5.22",
            Value = new SnmpValue.OctetStringValue("MikroTik", []),
        },
        new SnmpObject
        {
            Oid = "1.3.6.1.4.1.14988.1.1.11.1.1.5.24",
            Value = new SnmpValue.OctetStringValue("NanoStation loco M5", []),
        },
        new SnmpObject
        {
            Oid = "1.3.6.1.2.1.31.1.1.1.1.1",
            Value = new SnmpValue.OctetStringValue("eth1", []),
        },
        new SnmpObject
        {
            Oid = "1.3.6.1.2.1.31.1.1.1.1.2",
            Value = new SnmpValue.OctetStringValue("eth2", []),
        },
        new SnmpObject
        {
            Oid = "1.3.6.1.2.1.31.1.1.1.1.3",
            Value = new SnmpValue.OctetStringValue("eth3", []),
        },
        new SnmpObject
        {
            Oid = "1.3.6.1.2.1.31.1.1.1.1.4",
            Value = new SnmpValue.OctetStringValue("eth4", []),
        },
        new SnmpObject
        {
            Oid = "1.3.6.1.2.1.31.1.1.1.1.5",
            Value = new SnmpValue.OctetStringValue("eteth5h3", []),
        },
        new SnmpObject
        {
            Oid = "1.3.6.1.2.1.31.1.1.1.1.24",
            Value = new SnmpValue.OctetStringValue("delta_link", []),
        },
        new SnmpObject
        {
            Oid = "1.3.6.1.2.1.31.1.1.1.1.31",
            Value = new SnmpValue.OctetStringValue("pptp-home", []),
        },
        new SnmpObject
        {
            Oid = "1.3.6.1.2.1.31.1.1.1.1.34",
            Value = new SnmpValue.OctetStringValue("ipip---gorlovka-alpha---spb", []),
        },
        new SnmpObject
        {
            Oid = "1.3.6.1.2.1.31.1.1.1.1.35",
            Value = new SnmpValue.OctetStringValue("ipip---gorlovka-beta---gamma-ut", []),
        },
        new SnmpObject
        {
            Oid = "1.3.6.1.2.1.31.1.1.1.1.36",
            Value = new SnmpValue.OctetStringValue("br_vlan10", []),
        },
        new SnmpObject
        {
            Oid = "1.3.6.1.2.1.31.1.1.1.1.37",
            Value = new SnmpValue.OctetStringValue("vlan10", []),
        },
        new SnmpObject
        {
            Oid = "1.3.6.1.2.1.31.1.1.1.1.38",
            Value = new SnmpValue.OctetStringValue("vlan99", []),
        },
        new SnmpObject
        {
            Oid = "1.3.6.1.2.1.31.1.1.1.1.39",
            Value = new SnmpValue.OctetStringValue("vlan20", []),
        },
        new SnmpObject
        {
            Oid = "1.3.6.1.2.1.31.1.1.1.1.40",
            Value = new SnmpValue.OctetStringValue("br_wifi-vlan20", []),
        },
        new SnmpObject
        {
            Oid = "1.3.6.1.2.1.31.1.1.1.1.41",
            Value = new SnmpValue.OctetStringValue("wlan3_free_wifi_ta", []),
        },
        new SnmpObject
        {
            Oid = "1.3.6.1.2.1.31.1.1.1.1.42",
            Value = new SnmpValue.OctetStringValue("wlan2", []),
        },
        new SnmpObject
        {
            Oid = "1.3.6.1.2.1.31.1.1.1.1.43",
            Value = new SnmpValue.OctetStringValue("pptp-in-delta", []),
        },
        new SnmpObject
        {
            Oid = "1.3.6.1.2.1.31.1.1.1.1.44",
            Value = new SnmpValue.OctetStringValue("pptp-home-l2tp", []),
        },
        new SnmpObject
        {
            Oid = "1.3.6.1.2.1.31.1.1.1.1.45",
            Value = new SnmpValue.OctetStringValue("vlan562-alpha", []),
        },
        new SnmpObject
        {
            Oid = "1.3.6.1.2.1.31.1.1.1.1.46",
            Value = new SnmpValue.OctetStringValue("ipip---gorlovka-omega-beta---delta-spectr", []),
        },
        new SnmpObject
        {
            Oid = "1.3.6.1.2.1.31.1.1.1.1.47",
            Value = new SnmpValue.OctetStringValue("l2tp---omega-gorlovka---selectel", []),
        },
        new SnmpObject
        {
            Oid = "1.3.6.1.2.1.31.1.1.1.1.48",
            Value = new SnmpValue.OctetStringValue("ipip---gorlovka-beta---spb", []),
        },
        new SnmpObject
        {
            Oid = "1.3.6.1.2.1.31.1.1.1.1.49",
            Value = new SnmpValue.OctetStringValue("l2tp---omega-gorlovka---home54", []),
        },
        new SnmpObject
        {
            Oid = "1.3.6.1.2.1.31.1.1.1.1.50",
            Value = new SnmpValue.OctetStringValue("l2tp---omega-gorlovka---delta", []),
        },
        new SnmpObject
        {
            Oid = "1.3.6.1.2.1.31.1.1.1.1.51",
            Value = new SnmpValue.OctetStringValue("l2tp---omega-gorlovka---home34", []),
        },
        new SnmpObject
        {
            Oid = "1.3.6.1.4.1.14988.1.1.15.1.1.1.5",
            Value = new SnmpValue.Int32Value(5),
        },
        new SnmpObject
        {
            Oid = "1.3.6.1.4.1.14988.1.1.15.1.1.2.5",
            Value = new SnmpValue.OctetStringValue("eth5", []),
        },
        new SnmpObject
        {
            Oid = "1.3.6.1.4.1.14988.1.1.15.1.1.3.5",
            Value = new SnmpValue.Int32Value(1),
        },
        new SnmpObject
        {
            Oid = "1.3.6.1.4.1.14988.1.1.15.1.1.4.5",
            Value = new SnmpValue.Int32Value(0),
        },
        new SnmpObject
        {
            Oid = "1.3.6.1.4.1.14988.1.1.15.1.1.5.5",
            Value = new SnmpValue.Int32Value(0),
        },
        new SnmpObject
        {
            Oid = "1.3.6.1.4.1.14988.1.1.15.1.1.6.5",
            Value = new SnmpValue.Int32Value(0),
        },
        new SnmpObject
        {
            Oid = "1.3.6.1.4.1.14988.1.1.2.1.1.2.52",
            Value = new SnmpValue.OctetStringValue("FTP", []),
        },
        new SnmpObject
        {
            Oid = "1.3.6.1.4.1.14988.1.1.2.1.1.2.609",
            Value = new SnmpValue.OctetStringValue("9net", []),
        },
        new SnmpObject
        {
            Oid = "1.3.6.1.4.1.14988.1.1.2.1.1.2.627",
            Value = new SnmpValue.OctetStringValue("5net", []),
        },
        new SnmpObject
        {
            Oid = "1.3.6.1.4.1.14988.1.1.2.1.1.2.628",
            Value = new SnmpValue.OctetStringValue("10net", []),
        },
        new SnmpObject
        {
            Oid = "1.3.6.1.4.1.14988.1.1.2.1.1.2.1777",
            Value = new SnmpValue.OctetStringValue("00_ROOT", []),
        },
        new SnmpObject
        {
            Oid = "1.3.6.1.4.1.14988.1.1.2.1.1.2.1778",
            Value = new SnmpValue.OctetStringValue("4net", []),
        },
        new SnmpObject
        {
            Oid = "1.3.6.1.4.1.14988.1.1.2.1.1.2.1780",
            Value = new SnmpValue.OctetStringValue("03_ALPHA", []),
        },
        new SnmpObject
        {
            Oid = "1.3.6.1.4.1.14988.1.1.2.1.1.2.1785",
            Value = new SnmpValue.OctetStringValue("01_CITRIX", []),
        },
        new SnmpObject
        {
            Oid = "1.3.6.1.4.1.14988.1.1.2.1.1.2.1787",
            Value = new SnmpValue.OctetStringValue("02_BETA", []),
        },
        new SnmpObject
        {
            Oid = "1.3.6.1.4.1.14988.1.1.2.1.1.2.1794",
            Value = new SnmpValue.OctetStringValue("02_CITRIX", []),
        },
        new SnmpObject
        {
            Oid = "1.3.6.1.4.1.14988.1.1.2.1.1.2.1802",
            Value = new SnmpValue.OctetStringValue("10", []),
        },
        new SnmpObject
        {
            Oid = "1.3.6.1.4.1.14988.1.1.2.1.1.2.1804",
            Value = new SnmpValue.OctetStringValue("queue2", []),
        },
        new SnmpObject
        {
            Oid = "1.3.6.1.4.1.14988.1.1.2.1.1.2.1806",
            Value = new SnmpValue.OctetStringValue("queue4", []),
        },
        new SnmpObject
        {
            Oid = "1.3.6.1.4.1.14988.1.1.2.1.1.2.1850",
            Value = new SnmpValue.OctetStringValue("queue1", []),
        },
        new SnmpObject
        {
            Oid = "1.3.6.1.4.1.14988.1.1.2.1.1.2.1851",
            Value = new SnmpValue.OctetStringValue("queue3", []),
        },
        new SnmpObject
        {
            Oid = "1.3.6.1.4.1.14988.1.1.2.1.1.2.1852",
            Value = new SnmpValue.OctetStringValue("queue5", []),
        },
        new SnmpObject
        {
            Oid = "1.3.6.1.4.1.14988.1.1.2.1.1.2.1864",
            Value = new SnmpValue.OctetStringValue("dhcp-ds<04:D9:F5:CF:AB:C7>", []),
        },
        new SnmpObject
        {
            Oid = "1.3.6.1.4.1.14988.1.1.2.1.1.2.1869",
            Value = new SnmpValue.OctetStringValue("dhcp-ds<2C:FD:A1:BF:8A:63>", []),
        },
        new SnmpObject
        {
            Oid = "1.3.6.1.4.1.14988.1.1.2.1.1.2.1870",
            Value = new SnmpValue.OctetStringValue("dhcp-ds<90:2B:34:43:7A:E3>", []),
        },
        new SnmpObject
        {
            Oid = "1.3.6.1.4.1.14988.1.1.2.1.1.2.1871",
            Value = new SnmpValue.OctetStringValue("dhcp-ds<1C:1B:0D:8F:26:A8>", []),
        },
        new SnmpObject
        {
            Oid = "1.3.6.1.4.1.14988.1.1.2.1.1.2.1872",
            Value = new SnmpValue.OctetStringValue("dhcp-ds<4C:CC:6A:CF:38:1C>", []),
        }
    ];
    
    /// <summary>
    /// Returns Task.FromResult over the static array, so the task is already complete: awaiting it
    /// continues synchronously and the cancellation token is never checked, even when already
    /// cancelled. None of targetOid, endpoint, bulk or onlySubtree is read, so a null target or
    /// endpoint is accepted, and a walk of any subtree, with or without bulk mode, yields all rows
    /// from every prefix, not just those under targetOid. The sequence is the array itself rather
    /// than a copy, so its order and contents are exactly those of the static field.
    /// </summary>
    public Task<IEnumerable<SnmpObject>> Walk(
        string targetOid,
        IPEndPoint endpoint,
        bool bulk,
        bool onlySubtree,
        CancellationToken cancellationToken) => Task.FromResult<IEnumerable<SnmpObject>>(_neighborWalkData);

    /// <summary>
    /// Throws NotImplementedException on every call, whatever the arguments. Because the method is
    /// expression-bodied and not async, the exception is raised at the call itself instead of being
    /// stored in a returned task: code that starts Get and awaits later fails on the starting line,
    /// and no Task is ever produced. Any collection path that calls Get against this loader
    /// therefore stops with that exception, while paths that use only Walk keep working.
    /// </summary>
    public Task<IEnumerable<SnmpObject>> Get(
        string targetOid,
        IPEndPoint endpoint,
        CancellationToken cancellationToken) => throw new NotImplementedException();
}
