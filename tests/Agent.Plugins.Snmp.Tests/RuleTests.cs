/*
 * Checks the plug-in's rules without snmpd. Bad task settings must fail before any datagram is
 * sent, and a port where nothing answers must be reported down within the scrape timeout. Module
 * parsing, scaling and DateAndTime conversion must give the expected values. The configuration
 * tests run whole tasks through Plugin against a silent UDP socket; the last three call
 * SnmpModuleConfigParser, SnmpScrapper and MetricManager directly.
 */
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Text.Json.Nodes;
using Agent.Plugins.Snmp.Models;
using Agent.Plugins.Snmp.Services.Implementation;
using Agent.Plugins.Snmp.Services.Implementation.Fake;
using Microsoft.Extensions.Logging.Abstractions;
using Monq.Plugins.Abstractions.Exceptions;

namespace Agent.Plugins.Snmp.Tests;

public class RuleTests
{
    /// <summary>
    /// An unfinished V3 task with AuthPriv and a user; each row that uses it appends the rest of
    /// the auth object and closes both braces.
    /// </summary>
    private const string V3 = """{"version": "V3", "auth": {"security_level": "AuthPriv", "username": "u", """;

    /// <summary>
    /// Each row's top-level keys replace those of a valid base task, and the test checks both the
    /// error type and the exact message.
    /// </summary>
    [Theory]
    [InlineData("""{"modules": []}""", "Modules is empty.")]
    [InlineData("""{"target": ""}""", "Target is empty.")]
    [InlineData("""{"concurrency": 5}""", "Concurrency must be between 1 and 4.")]
    [InlineData("""{"community": ""}""", "Community is empty.")]
    [InlineData("""{"version": "V3"}""", "Auth is empty.")]
    [InlineData("""{"version": "V3", "auth": {"username": "u"}}""", "Auth.SecurityLevel not specified.")]
    [InlineData("""{"version": "V3", "auth": {"security_level": "NoAuthNoPriv"}}""", "Auth.Username is empty.")]
    [InlineData(V3 + """ "auth_password": "p"}}""", "Auth.AuthProtocol not specified.")]
    [InlineData(V3 + """ "auth_protocol": "SHA"}}""", "Auth.AuthPassword is empty.")]
    [InlineData(V3 + """ "auth_protocol": "SHA", "auth_password": "p", "priv_password": "p"}}""", "Auth.PrivProtocol not specified.")]
    [InlineData(V3 + """ "auth_protocol": "SHA", "auth_password": "p", "priv_protocol": "AES"}}""", "Auth.PrivPassword is empty.")]
    [InlineData("""{"version": 7}""", "Version 7")]
    [InlineData("""{"customModules": {"twice": {"metrics": [{"name": "a", "oid": "1.3"}, {"name": "a", "oid": "1.4"}]}}}""",
        "Module twice has metric duplicates.")]
    [InlineData("""{"modules": ["nosuch"]}""", "Modules not found.")]
    [InlineData("""{"target": "a.invalid"}""", "Invalid Target value: 'a.invalid'.")]
    public async Task Bad_configuration_stops_the_run_before_any_traffic(string change, string message)
    {
        // A socket bound to a free loopback port plays the device; nothing reads from it, so
        // Available shows whether any datagram reached it.
        using var device = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));
        var task = JsonNode.Parse($$"""
            {"target": "127.0.0.1", "port": {{((IPEndPoint)device.Client.LocalEndPoint!).Port}}, "modules": ["system"]}
            """)!.AsObject();
        foreach (var (key, value) in JsonNode.Parse(change)!.AsObject())
        {
            // DeepClone is needed because a JsonNode that already has a parent can not be added to
            // a second one.
            task[key] = value?.DeepClone();
        }

        // Past 255 characters .NET refuses a host name before asking any resolver.
        var json = task.ToJsonString().Replace("a.invalid", new string('a', 256));
        // ThrowsAnyAsync accepts any exception type, and the IsType check below then pins the
        // exact type.
        var error = await Assert.ThrowsAnyAsync<Exception>(() => new Plugin().Run(json));

        // Only an unknown version is expected as NotSupportedException; every other rule is
        // expected as PluginNotConfiguredException.
        Assert.IsType(message == "Version 7" ? typeof(NotSupportedException) : typeof(PluginNotConfiguredException), error);
        Assert.Equal(message.Replace("a.invalid", new string('a', 256)), error.Message);
        // No datagram arrived, which shows that validation ran before any request was sent.
        Assert.Equal(0, device.Available);
    }

    [Fact]
    public async Task A_port_where_nothing_answers_is_down_within_the_scrape_timeout()
    {
        int port;
        // Binding and then releasing a socket finds a port that was free a moment ago, where
        // nothing is expected to answer.
        using (var probe = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
        {
            port = ((IPEndPoint)probe.Client.LocalEndPoint!).Port;
        }

        var watch = Stopwatch.StartNew();
        var lines = await new Plugin().Run($$"""
            {"target": "127.0.0.1", "port": {{port}}, "modules": ["system", "if_mib"], "scrapeTimeout": 2}
            """);

        // With scrapeTimeout 2 the run must finish within 3 seconds and report only up, as 0, and
        // the scrape durations.
        Assert.True(watch.Elapsed < TimeSpan.FromSeconds(3), $"took {watch.Elapsed}");
        Assert.Contains(lines, l => l.StartsWith("up{target=\"127.0.0.1\"} 0 "));
        Assert.All(lines, l => Assert.Matches("^(up|snmp_scrape_duration_seconds)[{]", l));
    }

    [Fact]
    public void ParseYaml_reads_underscored_modules_named_by_their_keys()
    {
        const string yaml = """
            modules:
              ups:
                walk: [1.3.6.1.2.1.33.1.4.4]
                get: [1.3.6.1.2.1.33.1.2.1.0]
                metrics:
                  - name: upsBatteryStatus
                    oid: 1.3.6.1.2.1.33.1.2.1
                    type: EnumAsStateSet
                    enum_values: {1: unknown, 2: batteryNormal}
                  - name: upsOutputVoltage
                    oid: 1.3.6.1.2.1.33.1.4.4.1.2
                    type: Gauge
                    indexes:
                      - labelname: upsOutputLineIndex
                    lookups:
                      - labels: [upsOutputLineIndex]
                        labelname: lineName
                        oid: 1.3.6.1.2.1.33.1.4.4.1.9
                        type: DisplayString
                    regex_extracts:
                      volts: [{regex: '(\d+)', value: '$1'}]
            """;

        // The module takes its name from its YAML key, and underscored keys such as enum_values,
        // regex_extracts and labelname fill the metric's fields.
        var module = Assert.Single(new SnmpModuleConfigParser().ParseYaml(yaml));

        Assert.Equal("ups", module.Name);
        Assert.Equal(["1.3.6.1.2.1.33.1.4.4"], module.Walk);
        Assert.Equal(["1.3.6.1.2.1.33.1.2.1.0"], module.Get);
        var status = module.Metrics.First();
        Assert.Equal(SnmpMetricTypes.EnumAsStateSet, status.Type);
        // The YAML key 2 becomes an integer key of EnumValues.
        Assert.Equal("batteryNormal", status.EnumValues[2]);
        var voltage = module.Metrics.Last();
        Assert.Equal("upsOutputLineIndex", Assert.Single(voltage.Indexes).Labelname);
        var lookup = Assert.Single(voltage.Lookups);
        Assert.Equal(("lineName", "1.3.6.1.2.1.33.1.4.4.1.9", SnmpMetricTypes.DisplayString, "upsOutputLineIndex"),
            (lookup.Labelname, lookup.Oid, lookup.Type, Assert.Single(lookup.Labels)));
        Assert.Equal("(\\d+)", voltage.RegexExtracts["volts"].Single().Regex);
    }

    [Fact]
    public async Task Scale_multiplies_before_offset_adds_and_zero_scale_leaves_the_value()
    {
        const string oid = "1.3.6.1.4.1.14988.1.1.11.1.1.8";
        var module = new SnmpModule
        {
            Name = "neighbors",
            Walk = ["1.3.6.1.4.1.14988.1.1.11.1.1"],
            Metrics =
            [
                new SnmpMetric { Name = "raw", Oid = oid, Type = SnmpMetricTypes.Gauge },
                new SnmpMetric { Name = "scaled", Oid = oid, Type = SnmpMetricTypes.Gauge, Scale = 0.5, Offset = 1 }
            ]
        };
        // The scrapper reads through FakeSnmpLoader here, so the expected raw samples are the
        // values that loader gives for the walked subtree.
        var scrapper = new SnmpScrapper(new NamedObjectManager(), new FakeSnmpLoader(), new MetricManager(),
            NullLoggerFactory.Instance);

        var metrics = (await scrapper.Request([module], new IPEndPoint(IPAddress.Loopback, 161), [], 0, false, 1,
            CancellationToken.None)).ToList();

        var raw = metrics.Where(m => m.Name == "raw").Select(m => m.Sample).ToList();
        Assert.Equal([48, 51, 1, 2, 2, 47, 2], raw);
        // Scale multiplies first and Offset is added after it, so 48 becomes 48 × 0.5 + 1 = 25;
        // raw sets neither and keeps its values.
        Assert.Equal(raw.Select(s => s * 0.5 + 1), metrics.Where(m => m.Name == "scaled").Select(m => m.Sample));
    }

    [Fact]
    public void DateAndTime_counts_seconds_since_the_epoch_with_its_offset_and_skips_other_lengths()
    {
        var metric = new SnmpMetric { Name = "date", Oid = "1.3.6.1.2.1.25.1.2", Type = SnmpMetricTypes.DateAndTime };
        // The values are 11, 8 and 6 bytes long; only the first two are expected to give samples,
        // in that order.
        var values = new Dictionary<string, byte[]>
        {
            ["1"] = [0x07, 0xEA, 12, 13, 10, 0, 0, 0, (byte)'-', 5, 30],
            ["2"] = [0x07, 0xEA, 12, 13, 10, 0, 0, 0],
            ["3"] = [0x07, 0xEA, 12, 13, 10, 0]
        };
        var namedObject = new NamedObject
        {
            Name = "date",
            Oid = metric.Oid,
            Values = values.Select(v => new NamedObjectItemValue
            {
                Index = v.Key, Oid = $"{metric.Oid}.{v.Key}", SnmpValue = new SnmpValue.OctetStringValue("", v.Value)
            }).ToList()
        };

        var samples = new MetricManager().FormForModule(new Dictionary<string, NamedObject> { ["date"] = namedObject },
            new SnmpModule { Name = "m", Metrics = [metric] }, "t", 0, [], false).Select(m => m.Sample);

        var utc = new DateTimeOffset(2026, 12, 13, 10, 0, 0, TimeSpan.Zero);
        // The 11-byte value ends with direction '-', 5 hours and 30 minutes, so its local 10:00
        // falls 330 minutes later in UTC. The 8-byte value has no offset and is read as UTC.
        Assert.Equal([utc.AddMinutes(330).ToUnixTimeSeconds(), utc.ToUnixTimeSeconds()], samples);
    }
}
