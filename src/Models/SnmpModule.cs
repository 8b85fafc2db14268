/*
 * A named module: walk and get string lists plus metric definitions, empty by default.
 */
namespace Agent.Plugins.Snmp.Models;

public class SnmpModule
{
    public string Name { get; set; } = "";
    public IEnumerable<string> Walk { get; set; } = [];
    public IEnumerable<string> Get { get; set; } = [];
    public IEnumerable<SnmpMetric> Metrics { get; set; } = [];
}
