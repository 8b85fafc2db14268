/*
 * Turns module definitions written in YAML or JSON into SnmpModule objects. The YAML path reads a
 * document with a modules map and copies each map key into that module's Name. The JSON path reads
 * a top-level object of modules keyed by name and returns its values.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Serialization;
using Agent.Plugins.Snmp.Models;
using YamlDotNet.Serialization;
using YamlDotNet.Serialization.NamingConventions;

namespace Agent.Plugins.Snmp.Services.Implementation;

public class SnmpModuleConfigParser : ISnmpModuleConfigParser
{
    /// <summary>
    /// Shared static options, so enum-typed module fields are read from their string names rather
    /// than numbers.
    /// </summary>
    private static readonly JsonSerializerOptions _jsonSerializerOptions = new()
    {
        Converters = { new JsonStringEnumConverter() }
    };

    public SnmpModuleConfigParser() { }

    public IEnumerable<SnmpModule> ParseYaml(string yamlSource)
    {
        // Keys with no matching property are skipped instead of failing, and a new deserializer is
        // built on each call.
        var deserializer = new DeserializerBuilder()
            .WithNamingConvention(CamelCaseNamingConvention.Instance)
            .WithNamingConvention(UnderscoredNamingConvention.Instance)
            .IgnoreUnmatchedProperties().Build();

        return deserializer.Deserialize<ModulesConfig>(yamlSource).Modules
            .Select(kvp =>
            {
                var module = kvp.Value;
                // The name comes from the module's key under modules and overwrites any Name read
                // from the module body.
                module.Name = kvp.Key;
                return module;
            })
            .ToList();
    }

    public IEnumerable<SnmpModule> ParseJson(string jsonSource)
    {
        // A JSON literal null deserializes to null and falls back to an empty dictionary, so the
        // result is an empty sequence.
        var modules = JsonSerializer.Deserialize<Dictionary<string, SnmpModule>>(jsonSource, _jsonSerializerOptions) ?? new Dictionary<string, SnmpModule>();

        return modules.Values;
    }

    private class ModulesConfig
    {
        // Выделено в отдельную секцию и не используется 
        public Dictionary<string, AuthConfig> Auths { get; set; }

        // Все секции Modules
        public Dictionary<string, SnmpModule> Modules { get; set; }
    }

    private class AuthConfig
    {
        public string Community { get; set; }
        public int Version { get; set; }
    }
}
