/*
 * Keeps SNMP modules in memory keyed by name, where Add rejects unnamed or repeated names, Upsert
 * inserts or replaces, and lookups return null for an unknown name or skip it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Agent.Plugins.Snmp.Models;

namespace Agent.Plugins.Snmp.Services.Implementation;

public class ModuleRepository : IModuleRepository
{
    /// <summary>
    /// The default string comparer is ordinal and case-sensitive, so names that differ only in case
    /// are stored as separate modules.
    /// </summary>
    private readonly Dictionary<string, SnmpModule> _moduleMap = new();

    public void Add(IEnumerable<SnmpModule> modules)
    {
        foreach (var module in modules)
        {
            if(string.IsNullOrEmpty(module.Name))
            {
                throw new ArgumentException("Snmp module must have name.", nameof(modules));
            }
            // Dictionary.Add throws ArgumentException on a repeated name, and modules added
            // earlier in the same call stay in the map.
            _moduleMap.Add(module.Name, module);
        }
    }

    public void Upsert(SnmpModule module)
    {
        // Unlike Add, there is no name check here, so a null name throws ArgumentNullException
        // from the dictionary.
        if(_moduleMap.ContainsKey(module.Name))
        {
            _moduleMap[module.Name] = module;
            return;
        }

        _moduleMap.Add(module.Name, module);
    }

    public void Clear()
    {
        _moduleMap.Clear();
    }

    public SnmpModule? GetByName(string name)
    {
        if (_moduleMap.TryGetValue(name, out var module))
        {
            return module;
        }
        return default;
    }

    public IEnumerable<SnmpModule> GetByNames(IEnumerable<string>? names)
    {
        // Returns only names that exist, in the map's order and not the order requested; unknown
        // names are silently skipped, and null names match none.
        return _moduleMap.Where(kvp => names != null && names.Contains(kvp.Key)).Select(kvp => kvp.Value).ToList();
    }
}
