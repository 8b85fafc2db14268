using Agent.Plugins.Snmp.Models;

namespace Agent.Plugins.Snmp.Services;

/// <summary>
/// Holds the modules a task may name.
/// </summary>
public interface IModuleRepository
{
    void Add(IEnumerable<SnmpModule> modules);

    void Upsert(SnmpModule module);

    void Clear();

    SnmpModule? GetByName(string name);

    IEnumerable<SnmpModule> GetByNames(IEnumerable<string>? names);
}
