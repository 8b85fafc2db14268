using System.Net;
using Agent.Plugins.Snmp.Models;

namespace Agent.Plugins.Snmp.Services;

/// <summary>
/// Reads SNMP data from a device with one protocol version.
/// </summary>
public interface ISnmpLoader
{
    Task<IEnumerable<SnmpObject>> Walk(string targetOid, IPEndPoint endpoint, bool bulk, bool onlySubtree, CancellationToken cancellationToken);

    Task<IEnumerable<SnmpObject>> Get(string targetOid, IPEndPoint endpoint, CancellationToken cancellationToken);
}
