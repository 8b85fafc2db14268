/*
 * Holds one SNMP target's settings as mutable properties, defaulting to port 161, version V2c,
 * community "public", concurrency 1 and timeout 30; collections start empty.
 */
using System.Text.Json.Serialization;

namespace Agent.Plugins.Snmp.Models;

public class Config
{
    public string Target { get; set; } = string.Empty;
    public int Port { get; set; } = 161;
    public SnmpVersions Version { get; set; } = SnmpVersions.V2c;
    public string Community { get; set; } = "public";
    public IEnumerable<string> Modules { get; set; } = [];
    /// <summary>
    /// Null by default: a new Config carries no SNMPv3 credentials.
    /// </summary>
    public SnmpV3Auth? Auth { get; set; }
    public int Concurrency { get; set; } = 1;
    public int ScrapeTimeout { get; set; } = 30;
    public bool SetModuleLabel { get; set; } = false;
    public Dictionary<string, SnmpModule> CustomModules { get; set; } = [];
    public Dictionary<string, string> Labels { get; set; } = [];
    public long ConfigItemId { get; set; }
}
