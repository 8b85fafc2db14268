/*
 * Holds SNMPv3 credentials: user name, security level, auth and privacy protocols and both
 * passwords. Every property except Username is bound to a snake_case JSON name by an attribute.
 */
using System.Text.Json.Serialization;

namespace Agent.Plugins.Snmp.Models;

public class SnmpV3Auth
{
    public string Username { get; set; } = "";

    [JsonPropertyName(name: "security_level")]
    public SnmpV3SecurityLevels SecurityLevel { get; set; }

    [JsonPropertyName(name: "auth_protocol")]
    public SnmpV3AuthProtocols AuthProtocol { get; set; }

    [JsonPropertyName(name: "auth_password")]
    public string AuthPassword { get; set; } = "";

    [JsonPropertyName(name: "priv_protocol")]
    public SnmpV3PrivProtocols PrivProtocol { get; set; }

    [JsonPropertyName(name: "priv_password")]
    public string PrivPassword { get; set; } = "";
}
