/*
 * Reads SNMP data from a device over SNMP v1 through the SharpSnmpLib Messenger, using the
 * community string taken from Config. Walk follows GetNext from the target OID and collects
 * variables into a list, either within the subtree or in the library's Default mode. Get fetches a
 * single OID. Both convert each returned variable through GetSnmpValue into an SnmpObject holding
 * the OID text and a typed value. An ErrorException is logged at debug level with the response's
 * error status and then rethrown, so callers see the original exception.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Net;
using System.Threading.Tasks;
using Agent.Plugins.Snmp.Models;
using Microsoft.Extensions.Logging;
using Lextm.SharpSnmpLib;
using Lextm.SharpSnmpLib.Messaging;
using System.Linq;
using System.Threading;

namespace Agent.Plugins.Snmp.Services.Implementation;

/// <summary>
/// Loader for SNMP v1 requests. It ignores the bulk flag and always walks with GetNext, as v1 has
/// no GetBulk; bulk appears only in the log text.
/// </summary>
public class SnmpLoaderV1 : ISnmpLoader
{
    private readonly ILogger<SnmpLoaderV1> _logger;
    /// <summary>
    /// The community string is read once in the constructor and sent with every request.
    /// </summary>
    private readonly string _community;

    public SnmpLoaderV1(Config config, ILoggerFactory loggerFactory)
    {
        _community = config.Community;
        _logger = loggerFactory.CreateLogger<SnmpLoaderV1>();
    }

    /// <summary>
    /// Загрузить SNMP-данные, относящиеся к Oid. GetNextRequestMessage-запросы.
    /// </summary>
    /// <param name="targetOid">Целевой Oid.</param>
    /// <param name="endpoint">Точка подключения.</param>
    /// <param name="bulk">Использовать пакетный запрос.</param>
    /// <param name="onlySubtree">Запрашивать данные только из поддерева переданного OID.</param>
    /// <returns></returns>
    public async Task<IEnumerable<SnmpObject>> Walk(string targetOid, IPEndPoint endpoint, bool bulk, bool onlySubtree, CancellationToken cancellationToken)
    {
        var results = new List<SnmpObject>();
        var resultList = new List<Variable>();
        var objectIdentifier = new ObjectIdentifier(targetOid);

        var responseMessage = new ResponseMessage(
            Messenger.NextRequestId,
            VersionCode.V2,
            new OctetString(_community),
            ErrorCode.NoError,
            1,
            new List<Variable>());
            
        // The elapsed time covers only the walk call and is logged only when the walk succeeds.
        var sw = Stopwatch.StartNew();
        try
        {
            // The library appends each variable it receives to resultList. onlySubtree selects
            // WithinSubtree, and otherwise the library's Default walk mode is used.
            await Messenger.WalkAsync(VersionCode.V1, endpoint, new OctetString(_community), objectIdentifier, resultList, onlySubtree
                        ? WalkMode.WithinSubtree
                        : WalkMode.Default,
                cancellationToken);
        }
        catch (ErrorException e)
        {
            // This stays empty when the exception body is not a ResponseMessage, and the log then
            // shows an empty error status.
            var errorInfo = string.Empty;
            if (e.Body is ResponseMessage message)
            {
                errorInfo = message.ErrorStatus.ToString();
            }
        
            _logger.LogDebug("Walk{Bulk} [{Mode}] for OID={Oid} failured; errorStatus={ErrorStatus};",
                bulk ? "-bulk" : string.Empty, onlySubtree
                    ? "subtree"
                    : "full", targetOid, errorInfo);
            // A bare throw keeps the original stack trace. Exceptions other than ErrorException,
            // including cancellation, are not caught and pass up unlogged.
            throw;
        }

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
            // reply supplies the value.
            var variables = new List<Variable>(1)
            {
                new(new ObjectIdentifier(targetOid), null)
            };
        
            // As in Walk, only ErrorException is logged, and any other exception propagates
            // without a log entry.
            var result = await Messenger.GetAsync(VersionCode.V1, endpoint, new OctetString(_community), variables,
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
        
            _logger.LogDebug("Get for OID={Oid} failured; errorStatus={ErrorStatus};", targetOid, errorInfo);
            throw;
        }
    }

    /// <summary>
    /// Maps library data types to SnmpValue records. Null data yields null despite the non-nullable
    /// return type, and any type not listed, including ObjectIdentifier values, becomes
    /// Unsupported.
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
            _                   => new SnmpValue.Unsupported()
        };
    }
}
