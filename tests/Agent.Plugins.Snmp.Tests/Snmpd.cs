/*
 * Starts snmpd once for the snmpd test collection, stops it afterwards, and exposes the UDP port
 * it listens on. The constructor picks a free port, finds snmpd.conf by walking up from the test
 * binaries, starts the daemon in the foreground and waits for its start-up line. Dispose kills the
 * daemon and removes its temporary state directory.
 */
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;

namespace Agent.Plugins.Snmp.Tests;

/// <summary>
/// The device: net-snmp's snmpd with the repo's snmpd.conf on 127.0.0.1 at a free high port.
/// </summary>
public sealed class Snmpd : IDisposable
{
    private readonly Process _process;
    /// <summary>
    /// Passed to snmpd as SNMP_PERSISTENT_DIR, so the daemon keeps its persistent files here and
    /// not in a system location.
    /// </summary>
    private readonly DirectoryInfo _persistentDir = Directory.CreateTempSubdirectory("snmpd");

    public Snmpd()
    {
        using (var probe = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
        {
            Port = ((IPEndPoint)probe.Client.LocalEndPoint!).Port;
        }

        var root = new DirectoryInfo(AppContext.BaseDirectory);
        // Walks up from the output directory until it finds a folder that holds snmpd.conf.
        while (!File.Exists(Path.Combine(root.FullName, "snmpd.conf")))
        {
            root = root.Parent!;
        }

        // -f keeps snmpd in the foreground, -Lo sends its log to stdout, where readiness is read,
        // -C skips the default config files and -c names the one to use.
        var start = new ProcessStartInfo("snmpd",
            ["-f", "-Lo", "-C", "-c", Path.Combine(root.FullName, "snmpd.conf"), $"udp:127.0.0.1:{Port}"])
        {
            RedirectStandardOutput = true,
            RedirectStandardError = true,
            Environment = { ["SNMP_PERSISTENT_DIR"] = _persistentDir.FullName }
        };
        var ready = new TaskCompletionSource();
        _process = new Process { StartInfo = start };
        _process.OutputDataReceived += (_, e) =>
        {
            if (e.Data?.StartsWith("NET-SNMP version") == true)
            {
                ready.TrySetResult();
            }
        };
        _process.Start();
        _process.BeginOutputReadLine();
        // Standard error is read too, so that neither redirected pipe fills up and blocks the
        // daemon.
        _process.BeginErrorReadLine();
        // Waits up to 30 seconds for the NET-SNMP version line that marks start-up.
        ready.Task.Wait(TimeSpan.FromSeconds(30));
    }

    public int Port { get; }

    public void Dispose()
    {
        _process.Kill();
        _process.WaitForExit();
        _persistentDir.Delete(true);
    }
}

[CollectionDefinition("snmpd")]
public class SnmpdCollection : ICollectionFixture<Snmpd>;
