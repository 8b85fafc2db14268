/*
 * Reads SNMP data over SNMP v2c through the SharpSnmpLib Messenger, with the same shape as the v1
 * loader but with real bulk support, error-level logging and one more value type. Walk uses either
 * GetBulk via BulkWalkAsync or plain GetNext via WalkAsync. Both append into one variable list,
 * which is then mapped to SnmpObject records, while Get fetches a single OID. Every failure is
 * logged and rethrown, with separate messages for library errors (with the response's error
 * status), cancellation and anything else. A static constructor changes a process-wide Messenger
 * option before the type is first used.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net;
using System.Threading.Tasks;
using Agent.Plugins.Snmp.Models;
using Microsoft.Extensions.Logging;
using Lextm.SharpSnmpLib;
using Lextm.SharpSnmpLib.Messaging;
using Lextm.SharpSnmpLib.Security;
using System.Linq;
using System.Threading;

namespace Agent.Plugins.Snmp.Services.Implementation;

public class SnmpLoaderV2 : ISnmpLoader
{
    private readonly ILogger<SnmpLoaderV2> _logger;
    /// <summary>
    /// The community string is read once in the constructor and used for every request, bulk or
    /// not.
    /// </summary>
    private readonly string _community;

    public SnmpLoaderV2(Config config, ILoggerFactory loggerFactory)
    {
        _community = config.Community;
        _logger = loggerFactory.CreateLogger<SnmpLoaderV2>();
    }
    
    /// <summary>
    /// Runs once, before the first instance is created or any static member is used.
    /// Messenger.UseFullRange is static, so from then on the setting applies to Messenger calls
    /// anywhere in the process, including those made by other loaders.
    /// </summary>
    static SnmpLoaderV2()
    {
        Messenger.UseFullRange = false;
    }

    /// <summary>
    /// Загрузить SNMP-данные, относящиеся к Oid. GetNextRequestMessage-запросы.
    /// </summary>
    /// <param name="targetOid">Целевой Oid.</param>
    /// <param name="endpoint">Точка подключения.</param>
    /// <param name="bulk">Использовать пакетный запрос. Будут сделаны GetBulkRequestMessage-запросы.</param>
    /// <param name="onlySubtree">Запрашивать данные только из поддерева переданного OID.</param>
    /// <returns></returns>
    public async Task<IEnumerable<SnmpObject>> Walk(string targetOid, IPEndPoint endpoint, bool bulk, bool onlySubtree, CancellationToken cancellationToken)
    {
        var results = new List<SnmpObject>();
        var resultList = new List<Variable>();
        var objectIdentifier = new ObjectIdentifier(targetOid);

        // This message is passed only to BulkWalkAsync, and the non-bulk path does not use it.
        var responseMessage = new ResponseMessage(
            Messenger.NextRequestId,
            VersionCode.V2,
            new OctetString(_community),
            ErrorCode.NoError,
            1,
            new List<Variable>());

        var sw = Stopwatch.StartNew();
        try
        {
            // When bulk is false, the walk falls back to one GetNext request per variable.
            if (bulk)
            {
                // The empty context name and DefaultPrivacyProvider.DefaultPair add no v3
                // security, so only the community string identifies the request. With
                // maxRepetitions at 10, each response holds at most ten variables, so a 35-entry
                // subtree needs at least four round trips.
                await Messenger.BulkWalkAsync(VersionCode.V2, endpoint, new OctetString(_community),
                    new OctetString(string.Empty), objectIdentifier, resultList,
                    10, // maxRepetitions
                    onlySubtree
                        ? WalkMode.WithinSubtree
                        : WalkMode.Default,
                    DefaultPrivacyProvider.DefaultPair, responseMessage,
                    cancellationToken);
            }
            else
            {
                await Messenger.WalkAsync(VersionCode.V2, endpoint, new OctetString(_community), objectIdentifier,
                    resultList,
                    onlySubtree
                        ? WalkMode.WithinSubtree
                        : WalkMode.Default,
                    cancellationToken);
            }
        }
        catch (ErrorException e)
        {
            // This stays empty when the exception body is not a ResponseMessage, and the error
            // status in the log is then blank.
            var errorInfo = string.Empty;
            if (e.Body is ResponseMessage message)
            {
                errorInfo = message.ErrorStatus.ToString();
            }

            _logger.LogError("Walk{Bulk} [{Mode}] for OID={Oid} failured; errorStatus={ErrorStatus};",
                bulk ? "-bulk" : string.Empty, onlySubtree
                    ? "subtree"
                    : "full", targetOid, errorInfo);
            throw;
        }
        catch (OperationCanceledException)
        {
            _logger.LogError("Walk{Bulk} [{Mode}] for OID={Oid} failured: сonnection timeout;",
                bulk ? "-bulk" : string.Empty, onlySubtree
                    ? "subtree"
                    : "full", targetOid);
            throw;
        }
        catch (Exception)
        {
            _logger.LogError("Walk{Bulk} [{Mode}] for OID={Oid} failured;",
                bulk ? "-bulk" : string.Empty, onlySubtree
                    ? "subtree"
                    : "full", targetOid);
            throw;
        }

        // The stopwatch is read only on the success path, for the debug log.
        sw.Stop();

        _logger.LogDebug("Walk{Bulk} [{Mode}] for OID={Oid} succeeded; count={Count}, elapsed={Elapsed}ms.",
            bulk ? "-bulk" : string.Empty, onlySubtree
                ? "subtree"
                : "full", targetOid, resultList.Count, sw.ElapsedMilliseconds);

        // Results keep the order in which the walk returned the variables.
        results.AddRange(resultList.Select(x => new SnmpObject
        {
            Oid = x.Id.ToString(),
            Value = GetSnmpValue(x.Data)
        }));
        
        return results;
    }

    /// <summary>
    /// Загрузить SNMP-данные, относящиеся к Oid. GetRequestMessage-запросы.
    /// </summary>
    /// <param name="targetOid">Целевой Oid.</param>
    /// <param name="endpoint">Точка подключения.</param>
    /// <returns></returns>
    public async Task<IEnumerable<SnmpObject>> Get(string targetOid, IPEndPoint endpoint, CancellationToken cancellationToken)
    {
        try
        {
            // The request carries one variable with null data for the target OID, and the agent's
            // reply fills in the value.
            var variables = new List<Variable>(1)
            {
                new(new ObjectIdentifier(targetOid), null)
            };

            var result = await Messenger.GetAsync(VersionCode.V2, endpoint, new OctetString(_community), variables,
                cancellationToken);

            return result.Select(x => new SnmpObject
            {
                Oid = x.Id.ToString(),
                Value = GetSnmpValue(x.Data)
            }).ToList();
        }
        catch (ErrorException e)
        {
            var errorInfo = string.Empty;
            if (e.Body is ResponseMessage message)
            {
                errorInfo = message.ErrorStatus.ToString();
            }

            _logger.LogError("Get for OID={Oid} failured; errorStatus={ErrorStatus};", targetOid, errorInfo);
            throw;
        }
        catch (OperationCanceledException)
        {
            // Cancellation of the token lands here and is reported as a connection timeout before
            // being rethrown.
            _logger.LogError("Get for OID={Oid} failured; сonnection timeout;", targetOid);
            throw;
        }
        catch (Exception)
        {
            // Other failures are logged without exception details and then rethrown unchanged.
            _logger.LogError("Get for OID={Oid} failured;", targetOid);
            throw;
        }
    }
    
    /// <summary>
    /// Unlike the v1 mapping, ObjectIdentifier data becomes SnmpValue.Oid rather than Unsupported.
    /// Null data still yields null, and unlisted types still become Unsupported.
    /// </summary>
    private SnmpValue GetSnmpValue(ISnmpData? snmpData)
    {
        return snmpData switch
        {
            null                => null!,
            Counter32 counter32 => new SnmpValue.Counter32Value(counter32.ToUInt32()),
            Counter64 counter64 => new SnmpValue.Counter64Value(counter64.ToUInt64()),
            Gauge32   gauge32   => new SnmpValue.Gauge32Value(gauge32.ToUInt32()),
            Integer32 integer32 => new SnmpValue.Int32Value(integer32.ToInt32()),
            TimeTicks ticks     => new SnmpValue.TimeTicksValue(ticks.ToUInt32()),
            OctetString octets  => new SnmpValue.OctetStringValue(octets.ToString(), octets.GetRaw()),
            IP ip               => new SnmpValue.IpValue(ip.ToString()),
            ObjectIdentifier oid => new SnmpValue.Oid(oid.ToString()),
            _                   => new SnmpValue.Unsupported()
        };
    }
}
