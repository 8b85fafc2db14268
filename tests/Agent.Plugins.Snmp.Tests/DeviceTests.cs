/*
 * Scrapes a running snmpd through the whole plug-in and checks the text lines it returns. Each
 * test writes a task as JSON, runs it with Plugin, and reads single lines by their exact start
 * with Sample; the shared Snmpd fixture supplies the port. The tests cover SNMP v1, v2c and v3
 * with each pair of authentication and privacy protocols, a wrong v3 password, and custom modules
 * that reshape values and escape label text.
 */
using System.Diagnostics;
using System.Globalization;

namespace Agent.Plugins.Snmp.Tests;

/// <summary>
/// Joining the snmpd collection means every test here talks to the one daemon the fixture starts,
/// and no test in that collection runs alongside another.
/// </summary>
[Collection("snmpd")]
public class DeviceTests(Snmpd snmpd)
{
    /// <summary>
    /// The tests expect snmpd to report this machine's name as sysName, both in the sysName label
    /// and in the gotName value.
    /// </summary>
    private static readonly string Host = Environment.MachineName;

    /// <summary>
    /// Finds the one line that starts with start and reads its second-last space-separated field,
    /// since the value is followed by one more field. Single throws on no match or several matches,
    /// so each call also checks that the prefix is unique. The invariant culture keeps the dot as
    /// the decimal point.
    /// </summary>
    private static double Sample(string[] lines, string start) =>
        double.Parse(lines.Single(l => l.StartsWith(start)).Split(' ')[^2], CultureInfo.InvariantCulture);

    [Fact]
    public async Task V2c_task_scrapes_system_and_if_mib_and_logs_unknown_modules()
    {
        var plugin = new Plugin();
        var lines = await plugin.Run($$"""
            {"target": "127.0.0.1", "port": {{snmpd.Port}}, "version": "V2c", "community": "public",
             "modules": ["system", "if_mib", "nosuch"], "labels": {"site": "lab"}, "configItemId": 42, "setModuleLabel": true}
            """);

        // Labels on metric lines are expected in name order, mixing the task's labels, the module
        // label from setModuleLabel and the target; sysName is a sample of 1 that carries the text
        // in a label.
        Assert.Equal(1, Sample(lines, $"sysName{{configItemId=\"42\",module=\"system\",site=\"lab\",sysName=\"{Host}\",target=\"127.0.0.1\"}} "));
        Assert.True(Sample(lines, "sysUpTime{configItemId=\"42\",module=\"system\",site=\"lab\",target=\"127.0.0.1\"} ") >= 0);
        const string lo = "configItemId=\"42\",ifDescr=\"lo\",ifIndex=\"1\"";
        // ifOperStatus is a state set: one line per enum state, 1 for the interface's current
        // state and 0 for each other state, with ifDescr looked up for index 1.
        Assert.Equal(1, Sample(lines, $"ifOperStatus{{{lo},ifOperStatus=\"up\",module=\"if_mib\",site=\"lab\",target=\"127.0.0.1\"}} "));
        Assert.Equal(0, Sample(lines, $"ifOperStatus{{{lo},ifOperStatus=\"down\","));
        Assert.Equal(1, Sample(lines, $"ifType_info{{{lo},ifType=\"softwareLoopback\","));
        // The loopback interface has an empty physical address, so the label is present but empty.
        Assert.Equal(1, Sample(lines, $"ifPhysAddress{{{lo},ifPhysAddress=\"\","));
        Assert.True(Sample(lines, $"ifInOctets{{{lo},") > 0);
        // up lists the task's labels in the order the task gives them and carries no module label,
        // unlike the metric lines.
        Assert.Equal(1, Sample(lines, "up{site=\"lab\",configItemId=\"42\",target=\"127.0.0.1\"} "));
        Assert.Contains(lines, l => l.StartsWith("snmp_scrape_duration_seconds{site=\"lab\",module=\"if_mib\","));
        // An unknown module next to known ones is only logged; RuleTests expects a task whose only
        // module is unknown to stop with an error.
        Assert.Contains(plugin.Logs, m => m.StartsWith("Modules not found: \nnosuch"));
    }

    [Fact]
    public async Task V1_task_reads_a_v1_only_community_that_v2c_can_not()
    {
        // The community v1only is expected to be accepted by the daemon only over SNMP v1; the
        // one-second scrapeTimeout keeps the failing v2c run short.
        string Task(string version) => $$"""
            {"target": "localhost", "port": {{snmpd.Port}}, "version": "{{version}}", "community": "v1only",
             "modules": ["system", "if_mib"], "scrapeTimeout": 1}
            """;

        var v1 = await new Plugin().Run(Task("V1"));
        Assert.Equal(1, Sample(v1, $"sysName{{sysName=\"{Host}\",target=\"127.0.0.1\"}} "));
        Assert.Equal(1, Sample(v1, "ifOperStatus{ifDescr=\"lo\",ifIndex=\"1\",ifOperStatus=\"up\",target=\"127.0.0.1\"} "));
        Assert.Equal(1, Sample(v1, "up{"));

        var v2c = await new Plugin().Run(Task("V2c"));
        // Over v2c the same community gets no answers, so up is 0.
        Assert.Equal(0, Sample(v2c, "up{"));
    }

    /// <summary>
    /// The rows cover no security and each pair of authentication and privacy protocols; for
    /// NoAuthNoPriv the protocols are Unknown and the passwords are empty.
    /// </summary>
    [Theory]
    [InlineData("noauthuser", "NoAuthNoPriv", "Unknown", "", "Unknown", "")]
    [InlineData("shaaesuser", "AuthPriv", "SHA", "shaaes-auth", "AES", "shaaes-priv")]
    [InlineData("md5desuser", "AuthPriv", "MD5", "md5des-auth", "DES", "md5des-priv")]
    [InlineData("sha256aesuser", "AuthPriv", "SHA256", "sha256aes-auth", "AES", "sha256aes-priv")]
    public async Task V3_task_walks_and_gets_with_user_based_security(string user, string level, string auth,
        string authPassword, string priv, string privPassword)
    {
        // by_get reads sysName.0 with a plain get, while its metric names the column OID without
        // the trailing instance; gotName is then expected as a sample of 1 carrying the text as a
        // label.
        var lines = await new Plugin().Run($$"""
            {"target": "127.0.0.1", "port": {{snmpd.Port}}, "version": "V3", "modules": ["system", "if_mib", "by_get"],
             "auth": {"username": "{{user}}", "security_level": "{{level}}", "auth_protocol": "{{auth}}",
                      "auth_password": "{{authPassword}}", "priv_protocol": "{{priv}}", "priv_password": "{{privPassword}}"},
             "customModules": {"by_get": {"get": ["1.3.6.1.2.1.1.5.0"],
                 "metrics": [{"name": "gotName", "oid": "1.3.6.1.2.1.1.5", "type": "DisplayString"}]} } }
            """);

        Assert.Equal(1, Sample(lines, $"sysName{{sysName=\"{Host}\",target=\"127.0.0.1\"}} "));
        Assert.Equal(1, Sample(lines, "ifOperStatus{ifDescr=\"lo\",ifIndex=\"1\",ifOperStatus=\"up\",target=\"127.0.0.1\"} "));
        Assert.Equal(1, Sample(lines, $"gotName{{gotName=\"{Host}\",target=\"127.0.0.1\"}} "));
        Assert.Equal(1, Sample(lines, "up{"));
    }

    [Fact]
    public async Task V3_task_with_a_wrong_password_is_down_at_once()
    {
        var plugin = new Plugin();
        var watch = Stopwatch.StartNew();
        var lines = await plugin.Run($$"""
            {"target": "127.0.0.1", "port": {{snmpd.Port}}, "version": "V3", "modules": ["system"], "scrapeTimeout": 10,
             "auth": {"username": "shaaesuser", "security_level": "AuthPriv", "auth_protocol": "SHA",
                      "auth_password": "not-the-password", "priv_protocol": "AES", "priv_password": "shaaes-priv"} }
            """);

        // The run has a scrapeTimeout of 10 seconds but must end in under 5, so a failed
        // authentication has to end the scrape instead of waiting out the timeout.
        Assert.True(watch.Elapsed < TimeSpan.FromSeconds(5), $"took {watch.Elapsed}");
        Assert.Equal(0, Sample(lines, "up{"));
        Assert.DoesNotContain(lines, l => l.StartsWith("sys"));
        // The failure is expected in the log for the bulk walk of the system subtree, in the exact
        // wording the plug-in writes.
        Assert.Contains(plugin.Logs, m => m.StartsWith("Walk-bulk [subtree] for OID=1.3.6.1.2.1.1 failured"));
    }

    [Fact]
    public async Task Custom_modules_shape_device_data_by_type_and_escape_labels()
    {
        // A culture whose decimal separator is a comma must not change the numbers read from text.
        CultureInfo.CurrentCulture = CultureInfo.GetCultureInfo("de-DE");
        // The custom system module replaces the built-in module of that name, so no sysName line
        // is expected; the host module walks hrSystemDate and the ifOperStatus column.
        var lines = await new Plugin().Run($$"""
            {"target": "127.0.0.1", "port": {{snmpd.Port}}, "modules": ["system", "host"],
             "labels": {"q": "a\"b", "s": "c\\d"},
             "customModules": {
               "system": {"walk": ["1.3.6.1.2.1.1"], "metrics": [
                 {"name": "sysDescr", "oid": "1.3.6.1.2.1.1.1", "type": "DisplayString",
                  "regex_extracts": {"": [{"regex": "^Linux \\S+ (\\d+\\.\\d+)", "value": "$1"}],
                                     "kernel": [{"regex": "^Linux \\S+ (\\S+)", "value": "$1"}]} }]},
               "host": {"walk": ["1.3.6.1.2.1.25.1.2", "1.3.6.1.2.1.2.2.1.8"], "metrics": [
                 {"name": "hrSystemDate", "oid": "1.3.6.1.2.1.25.1.2", "type": "DateAndTime"},
                 {"name": "ifOperStatus", "oid": "1.3.6.1.2.1.2.2.1.8", "type": "EnumAsStateSet",
                  "enum_values": {"1": "up", "2": "down"}, "indexes": [{"labelname": "ifIndex"}],
                  "lookups": [{"labels": ["ifIndex"], "labelname": "ifDescr", "oid": "1.3.6.1.2.1.2.2.1.2"}]},
                 {"name": "ifState", "oid": "1.3.6.1.2.1.2.2.1.8", "type": "EnumAsInfo",
                  "enum_values": {"1": "up", "2": "down"}, "indexes": [{"labelname": "ifIndex"}]}]} } }
            """);

        // Label text is escaped as in the Prometheus text format: the quote in a"b and the
        // backslash in c\d each gain a leading backslash.
        const string labels = "q=\"a\\\"b\",s=\"c\\\\d\",target=\"127.0.0.1\"";
        // This is the kernel version as .NET reports it. The test expects one sysDescr line whose
        // kernel label starts with major.minor and a dot, and whose value is the major.minor
        // number taken by the empty-keyed extract.
        var kernel = Environment.OSVersion.Version;
        Assert.DoesNotContain(lines, l => l.StartsWith("sysName"));
        Assert.Equal(double.Parse($"{kernel.Major}.{kernel.Minor}", CultureInfo.InvariantCulture),
            Sample(lines, $"sysDescr{{kernel=\"{kernel.Major}.{kernel.Minor}."));
        // A DateAndTime value becomes Unix seconds, which must lie within a minute of the current
        // time.
        Assert.InRange(Sample(lines, $"hrSystemDate{{{labels}}} "),
            DateTimeOffset.UtcNow.ToUnixTimeSeconds() - 60, DateTimeOffset.UtcNow.ToUnixTimeSeconds() + 60);
        Assert.Equal(1, Sample(lines, $"ifOperStatus{{ifDescr=\"lo\",ifIndex=\"1\",ifOperStatus=\"up\",{labels}}} "));
        Assert.Equal(0, Sample(lines, $"ifOperStatus{{ifDescr=\"lo\",ifIndex=\"1\",ifOperStatus=\"down\",{labels}}} "));
        // EnumAsInfo adds _info to the name and gives one line of value 1 for the current state;
        // this metric has no lookup, so it has no ifDescr label.
        Assert.Equal(1, Sample(lines, $"ifState_info{{ifIndex=\"1\",ifState=\"up\",{labels}}} "));
        Assert.Equal(1, Sample(lines, $"up{{{labels}}} "));
    }
}
