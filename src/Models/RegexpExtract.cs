/*
 * A value string and a regex pattern string, both empty by default.
 */
namespace Agent.Plugins.Snmp.Models;

public class RegexpExtract
{
    public string Value { get; set; } = "";    
    public string Regex { get; set; } = "";
}
