/*
 * Reads SNMPv3 data from a device. Walk fetches the variables under or after a root OID, using
 * GETNEXT walking or GETBULK. Get reads a single OID. Both build an authentication provider from
 * the configured security level, wrap it in a privacy provider, run engine discovery against the
 * endpoint, and pass the user name, providers and discovery report to the library's Messenger.
 * Returned variables become SnmpObject items through GetSnmpValue, and failures are logged with
 * the OID and mode, then rethrown.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using Agent.Plugins.Snmp.Models;
using Lextm.SharpSnmpLib;
using Lextm.SharpSnmpLib.Messaging;
using Lextm.SharpSnmpLib.Security;
using Microsoft.Extensions.Logging;

namespace Agent.Plugins.Snmp.Services.Implementation;

public class SnmpLoaderV3 : ISnmpLoader
{
    private readonly ILogger<SnmpLoaderV3> _logger;
    /// <summary>
    /// Only the Auth section of Config is kept, and every request reads the user name, protocols
    /// and passwords from it.
    /// </summary>
    private readonly SnmpV3Auth _authConfig;

    static SnmpLoaderV3()
    {
        // Messenger.UseFullRange is a static, process-wide library setting. The static constructor
        // sets it once before the first instance exists, so it also applies to any other code in
        // the process that uses Messenger.
        Messenger.UseFullRange = false;
    }

    public SnmpLoaderV3(Config config, ILoggerFactory loggerFactory)
    {
        _logger = loggerFactory.CreateLogger<SnmpLoaderV3>();
        _authConfig = config.Auth;
    }

    public async Task<IEnumerable<SnmpObject>> Walk(string targetOid, IPEndPoint endpoint, bool bulk, bool onlySubtree,
        CancellationToken cancellationToken)
    {
        List<SnmpObject> results = new();
        IList<Variable> resultList = new List<Variable>();
        var rootOid = new ObjectIdentifier(targetOid);
        var auth = GetAuth(_authConfig);
        var priv = GetPrivacyProvider(_authConfig, auth);
        // Discovery runs before the try block with a 5000 ms timeout and without the cancellation
        // token, so a failure here propagates without any of the walk log messages below.
        var report = Messenger.GetNextDiscovery(SnmpType.GetBulkRequestPdu).GetResponse(5000, endpoint);
        var sw = Stopwatch.StartNew();
        // The empty OctetString passed only to BulkWalkAsync is the context name, so the bulk walk
        // uses the default context.
        try
        {
            // Bulk mode asks for up to 10 rows per request; both paths pass the user's name, the
            // privacy provider and the discovery report.
            var count = bulk
                ? await Messenger.BulkWalkAsync(VersionCode.V3, endpoint, new OctetString(_authConfig.Username),
                    new OctetString(string.Empty), rootOid, resultList, 10,
                    onlySubtree ? WalkMode.WithinSubtree : WalkMode.Default, priv, report,
                    cancellationToken)
                : await Messenger.WalkAsync(VersionCode.V3, endpoint, new OctetString(_authConfig.Username), rootOid,
                    resultList, onlySubtree ? WalkMode.WithinSubtree : WalkMode.Default, priv, report,
                    cancellationToken);
        }
        catch (ErrorException ex)
        {
            // The agent's error status is available only when the exception body is a
            // ResponseMessage. For any other body the status is logged as an empty string.
            var status = string.Empty;
            if (ex.Body is ResponseMessage respMessage)
            {
                status = respMessage.ErrorStatus.ToString();
            }

            _logger.LogError(
                "Walk{Bulk} [{Mode}] for OID={Oid} failured; errorStatus={ErrorStatus};", bulk ? "-bulk" : string.Empty,
                onlySubtree ? "subtree" : "full",
                targetOid, status);
            throw;
        }
        catch (OperationCanceledException)
        {
            // Cancellation through the token is logged as a connection timeout, and the exception
            // still reaches the caller.
            _logger.LogError(
                "Walk{Bulk} [{Mode}] for OID={Oid} failured: сonnection timeout;", bulk ? "-bulk" : string.Empty,
                onlySubtree ? "subtree" : "full",
                targetOid);
            throw;
        }
        catch (Exception)
        {
            // The catch-all logs only mode and OID, and the bare throw keeps the original stack
            // trace for the caller.
            _logger.LogError(
                "Walk{Bulk} [{Mode}] for OID={Oid} failured;", bulk ? "-bulk" : string.Empty, onlySubtree ? "subtree" : "full",
                targetOid);
            throw;
        }

        finally
        {
            // Stopping in finally makes the elapsed time cover only the network walk and not the
            // mapping below.
            sw.Stop();
        }

        _logger.LogDebug("Walk{Bulk} [{Mode}] for OID={Oid} succeeded; count={Count}, elapsed={Elapsed}ms.",
            bulk ? "-bulk" : string.Empty, onlySubtree ? "subtree" : "full", targetOid, resultList.Count,
            sw.ElapsedMilliseconds);

        // Each collected variable becomes one SnmpObject in the order the library added it, so a
        // walk that collects nothing returns an empty list.
        results.AddRange(resultList.Select(x =>
            new SnmpObject { Oid = x.Id.ToString(), Value = GetSnmpValue(x.Data) }));

        return results;
    }


    public async Task<IEnumerable<SnmpObject>> Get(string targetOid, IPEndPoint endpoint,
        CancellationToken cancellationToken)
    {
        // The request carries one variable with null data, the usual form of a GET binding whose
        // value the agent fills in.
        IList<Variable> list = new List<Variable>(1)
        {
            new(new ObjectIdentifier(targetOid), null)
        };
        // The privacy provider wraps the authentication provider, so GetAuth must run first. Both
        // are rebuilt on every call.
        var priv = GetPrivacyProvider(_authConfig, GetAuth(_authConfig));
        var report = Messenger.GetNextDiscovery(SnmpType.GetRequestPdu).GetResponse(5000, endpoint);

        try
        {
            // Every variable in the response, normally just the requested one, is mapped and
            // materialized into a list before returning.
            return (await Messenger.GetAsync(VersionCode.V3, endpoint, new OctetString(_authConfig.Username), list,
                    priv, report, cancellationToken))
                .Select(x =>
                    new SnmpObject { Oid = x.Id.ToString(), Value = GetSnmpValue(x.Data) })
                .ToList();
        }
        catch (ErrorException ex)
        {
            var status = string.Empty;
            if (ex.Body is ResponseMessage respMessage)
            {
                status = respMessage.ErrorStatus.ToString();
            }

            _logger.LogError(
                "Get for OID={Oid} failured; errorStatus={ErrorStatus};", targetOid, status);
            throw;
        }
        catch (OperationCanceledException)
        {
            _logger.LogError(
                "Get for OID={Oid} failured; сonnection timeout;", targetOid);
            throw;
        }
        catch (Exception)
        {
            _logger.LogError(
                "Get for OID={Oid} failured;", targetOid);
            throw;
        }
    }

    /// <summary>
    /// NoAuthNoPriv always gets the library's default provider, whatever AuthProtocol says. SHA and
    /// SHA1 both map to the SHA-1 provider. Any other protocol value throws NotSupportedException
    /// naming it, which surfaces from Walk or Get before discovery or any request is sent.
    /// </summary>
    private IAuthenticationProvider GetAuth(SnmpV3Auth authConfig)
    {
        if (_authConfig.SecurityLevel == SnmpV3SecurityLevels.NoAuthNoPriv)
        {
            return DefaultAuthenticationProvider.Instance;
        }

        return _authConfig.AuthProtocol switch
        {
            SnmpV3AuthProtocols.MD5 => new MD5AuthenticationProvider(new OctetString(_authConfig.AuthPassword)),
            SnmpV3AuthProtocols.SHA => new SHA1AuthenticationProvider(new OctetString(_authConfig.AuthPassword)),
            SnmpV3AuthProtocols.SHA1 => new SHA1AuthenticationProvider(new OctetString(_authConfig.AuthPassword)),
            SnmpV3AuthProtocols.SHA256 =>
                new SHA256AuthenticationProvider(new OctetString(_authConfig.AuthPassword)),
            _ => throw new NotSupportedException($"{nameof(authConfig.AuthProtocol)}: {_authConfig.AuthProtocol}")
        };
    }

    /// <summary>
    /// Only levels other than NoAuthNoPriv and AuthNoPriv get encryption: AES or DES keyed by
    /// PrivPassword and bound to the given authentication provider. The two lower levels get a
    /// DefaultPrivacyProvider that only carries auth. An unknown PrivProtocol throws
    /// NotSupportedException.
    /// </summary>
    private IPrivacyProvider GetPrivacyProvider(SnmpV3Auth authConfig, IAuthenticationProvider auth)
    {
        if (authConfig.SecurityLevel == SnmpV3SecurityLevels.NoAuthNoPriv ||
            authConfig.SecurityLevel == SnmpV3SecurityLevels.AuthNoPriv)
        {
            return new DefaultPrivacyProvider(auth);
        }

        return authConfig.PrivProtocol switch
        {
            SnmpV3PrivProtocols.AES => new AESPrivacyProvider(new OctetString(_authConfig.PrivPassword), auth),
            SnmpV3PrivProtocols.DES => new DESPrivacyProvider(new OctetString(_authConfig.PrivPassword), auth),
            _ => throw new NotSupportedException($"{nameof(authConfig.PrivProtocol)}: {_authConfig.PrivProtocol}")
        };
    }

    /// <summary>
    /// Null stays null. Counters, gauges, integers and time ticks keep their numeric value. Octet
    /// strings keep both their text and raw bytes, and IP addresses become their string form. Any
    /// other data type, such as an ObjectIdentifier value, becomes Unsupported.
    /// </summary>
    private SnmpValue? GetSnmpValue(ISnmpData? snmpData)
    {
        return snmpData switch
        {
            null => null,
            Counter32 counter32 => new SnmpValue.Counter32Value(counter32.ToUInt32()),
            Counter64 counter64 => new SnmpValue.Counter64Value(counter64.ToUInt64()),
            Gauge32 gauge32 => new SnmpValue.Gauge32Value(gauge32.ToUInt32()),
            Integer32 integer32 => new SnmpValue.Int32Value(integer32.ToInt32()),
            TimeTicks timeTicks => new SnmpValue.TimeTicksValue(timeTicks.ToUInt32()),
            OctetString octetString => new SnmpValue.OctetStringValue(octetString.ToString(), octetString.GetRaw()),
            IP ip => new SnmpValue.IpValue(ip.ToString()),
            _ => new SnmpValue.Unsupported()
        };
    }
}
