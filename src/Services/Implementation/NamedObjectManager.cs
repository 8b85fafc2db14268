/*
 * Turns raw SNMP results keyed by OID into named objects, one for each distinct metric name or
 * lookup label name of a module. For each name, ReadValues scans the whole raw map for entries at
 * the requested OID or beneath it at nesting level 0, and only if that finds nothing does it scan
 * again at level 1. Each matching entry becomes an item that carries its index suffix. Metric
 * names come before lookup label names, so when a metric and a lookup share a name, the metric's
 * OID and type are kept.
 */
using System.Collections.Generic;
using System.Linq;
using Agent.Plugins.Snmp.Extensions;
using Agent.Plugins.Snmp.Models;

namespace Agent.Plugins.Snmp.Services.Implementation;

public class NamedObjectManager : INamedObjectManager
{
    /// <summary>
    /// Сформировать названные объекты из результатов запроса.
    /// </summary>
    /// <param name="moduleRequest">Модуль запроса.</param>
    /// <param name="rawSnmpData">Результаты запроса.</param>
    /// <returns></returns>
    public IDictionary<string, NamedObject> FormNamedObjects(SnmpModule moduleRequest,
        IDictionary<string, SnmpValue> rawSnmpData)
    {
        var result = new Dictionary<string, NamedObject>();
        var allMetricValues = moduleRequest.Metrics
            .Select(x => (Name: x.Name, Oid: x.Oid, Type: x.Type))
            .ToList();
        var allLookupValues = moduleRequest.Metrics.SelectMany(m => m.Lookups)
            .Select(x => (Name: x.Labelname, Oid: x.Oid, Type: x.Type))
            .ToList();
        var allValues = allMetricValues.Concat(allLookupValues).DistinctBy(o => o.Name).ToList();
        foreach (var (name, oid, type) in allValues)
            if (!result.ContainsKey(name))
            {
                var value = new NamedObject { Name = name, Oid = oid, Type = type };
                // In the first pass, a raw key equal to the requested OID matches with an empty
                // index. A scalar OID therefore fills Values here, and the level 1 pass is
                // skipped.
                ReadValues(in value, oid, rawSnmpData, 0);

                // Only an empty result starts the level 1 pass, and a name that matches nothing at
                // either level is still added with an empty Values list.
                if (value.Values.Count == 0)
                {
                    ReadValues(in value, oid, rawSnmpData, 1);
                }

                result.TryAdd(value.Name, value);
            }

        return result;
    }

    /// <summary>
    /// Разобрать данные, относящиеся к Oid запроса.
    /// </summary>
    /// <param name="namedObject">Модуль, в котором происходит разбор.</param>
    /// <param name="requestOid">Oid запроса.</param>
    /// <param name="rawSnmpData">Данные для разбора.</param>
    /// <param name="levelLimit">На каком уровне вложенности разбирать данные относительно Oid запроса. 0 - относится к самому Oid запроса, 1 - относится к вложенному Oid.</param>
    private static void ReadValues(in NamedObject namedObject, string requestOid,
        IDictionary<string, SnmpValue> rawSnmpData, int levelLimit)
    {
        // Every entry is tested against both conditions below, so each pass costs one full scan of
        // the raw map for each name.
        foreach (var item in rawSnmpData)
        {
            var oid = item.Key;

            if (oid == requestOid)
            {
                var objectItemValue = new NamedObjectItemValue
                {
                    Index = string.Empty,
                    Oid = oid,
                    SnmpValue = item.Value
                };
                namedObject.Values.Add(objectItemValue);
            }

            // Only a non-empty index counts here, and exact OID matches are handled by the check
            // above.
            if (oid.CheckOidSubitem(requestOid, levelLimit, out var indexItem) && !string.IsNullOrEmpty(indexItem))
            {
                var objectItemValue = new NamedObjectItemValue
                {
                    Index = indexItem,
                    Oid = oid,
                    SnmpValue = item.Value
                };
                namedObject.Values.Add(objectItemValue);
            }
        }
    }
}
