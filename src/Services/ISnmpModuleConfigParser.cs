using Agent.Plugins.Snmp.Models;

namespace Agent.Plugins.Snmp.Services;

/// <summary>
/// Reads module definitions from YAML or JSON.
/// </summary>
public interface ISnmpModuleConfigParser
{
    IEnumerable<SnmpModule> ParseYaml(string yamlSource);

    IEnumerable<SnmpModule> ParseJson(string jsonSource);
}
