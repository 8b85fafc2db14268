namespace Agent.Plugins.Snmp.Models.Deserialization;

/// <summary>
/// A second reading of a task's variables in which enum values keep their string keys.
/// </summary>
public class TmpConfig
{
    public Dictionary<string, TmpSnmpModule> CustomModules { get; set; } = [];
}
