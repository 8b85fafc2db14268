using Agent.Plugins.Snmp.Models;

namespace Agent.Plugins.Snmp.Services;

/// <summary>
/// Groups a module's raw results into named objects.
/// </summary>
public interface INamedObjectManager
{
    IDictionary<string, NamedObject> FormNamedObjects(SnmpModule moduleRequest, IDictionary<string, SnmpValue> rawSnmpData);
}
