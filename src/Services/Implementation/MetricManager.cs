/*
 * Turns the SNMP values fetched for a module into Prometheus-style metrics. For each configured
 * metric whose named object was fetched, BuildIndexTable builds a DataTable keyed by the object's
 * index strings. Its other columns come from index definitions and from lookups filled with other
 * named objects' values. A type-specific Form method then emits metrics whose labels come from the
 * matching table row. FormForModule adds custom, module, config item and target labels in that
 * order, so a later label replaces the value of an earlier one with the same name, and then sorts
 * labels by name. FormUp and FormDurationForModules build the up and scrape-duration metrics with
 * the same label helpers.
 */
using System.Data;
using System.Globalization;
using Agent.Plugins.Snmp.Extensions;
using Agent.Plugins.Snmp.Helpers;
using Agent.Plugins.Snmp.Models;

namespace Agent.Plugins.Snmp.Services.Implementation;

/// <summary>
/// MetricManager
/// </summary>
public class MetricManager : IMetricManager
{
    /// <summary>
    /// Appended only to enum-as-info metric names, so a metric "ifStatus" is emitted as
    /// "ifStatus_info" while its self label keeps the plain name.
    /// </summary>
    private const string EnumAsInfoSuffix = "_info";
    /// <summary>
    /// Key column name used when a metric has no indexes; it is always in the hidden set, so it
    /// never turns into a label.
    /// </summary>
    private const string DefaultIndexName = "__DefaulIndex__";
    private const string TargetLabelName = "target";
    private const string ConfigItemLabelName = "configItemId";
    private const string UpMetricName = "up";
    private const string ScrapeDurationMetricName = "snmp_scrape_duration_seconds";
    private const string ModuleLabelName = "module";
    /// <summary>
    /// Sample for metrics whose meaning lives in their labels; FormUp also reuses it as the value 1
    /// for an available target.
    /// </summary>
    private const double SampleValueForStringType = 1d;

    /// <inheritdoc />
    public IEnumerable<PrometheusMetric> FormForModule(
        IDictionary<string, NamedObject> namedObjects,
        SnmpModule moduleRequest,
        string target,
        long configItemId,
        Dictionary<string, string> customLabels,
        bool setModuleLabel)
    {
        var result = new List<PrometheusMetric>();
        foreach (var metric in moduleRequest.Metrics)
        {
            // A metric whose named object is absent or null is skipped, so it adds nothing to the
            // result.
            if (namedObjects.TryGetValue(metric.Name, out var namedObject) && namedObject != null)
            {
                // Each metric gets its own index table, which is disposed once its metrics are
                // formed; the metrics keep only label objects holding strings read from it.
                using (var table = new DataTable())
                {
                    // Must run before the Form methods, which read labels from the rows this
                    // fills.
                    BuildIndexTable(namedObjects, metric, namedObject, in table);
                    // Gauge and Counter share the numeric path, and InetAddressIPv4 and
                    // OctetString share the string path with DisplayString; any other type yields
                    // no metrics.
                    var metrics = metric.Type switch
                        {
                            SnmpMetricTypes.Gauge => FormAsNumeric(metric, namedObject, in table),
                            SnmpMetricTypes.Counter => FormAsNumeric(metric, namedObject, in table),
                            SnmpMetricTypes.DisplayString => FormAsString(metric, namedObject, in table),
                            SnmpMetricTypes.PhysAddress48 => FormAsPhysAddress(metric, namedObject, in table),
                            SnmpMetricTypes.DateAndTime => FormAsDateAndTime(metric, namedObject, in table),
                            SnmpMetricTypes.InetAddressIPv4 => FormAsString(metric, namedObject, in table),
                            SnmpMetricTypes.OctetString => FormAsString(metric, namedObject, in table),
                            SnmpMetricTypes.EnumAsStateSet => FormAsEnumStateSet(metric, namedObject, in table),
                            SnmpMetricTypes.EnumAsInfo => FormAsEnumInfo(metric, namedObject, in table),
                            _ => Array.Empty<PrometheusMetric>(),
                        };

                    foreach (var promMetric in metrics)
                    {
                        // The order of these calls sets precedence: custom labels go first, so a
                        // custom "module", "configItemId" or "target" label is overwritten by the
                        // fixed ones below.
                        AddCustomLabels(customLabels, promMetric.Labels);
                        if (setModuleLabel)
                        {
                            AddModuleLabel(moduleRequest.Name, promMetric.Labels);
                        }

                        // Only a positive id adds the label; zero or a negative id leaves it out.
                        if (configItemId > 0)
                        {
                            AddConfigItemLabel(configItemId, promMetric.Labels);
                        }

                        AddTargetLabel(target, promMetric.Labels);
                        // Replaces the label collection with a new name-sorted list.
                        promMetric.Labels = promMetric.Labels.OrderBy(l => l.Name).ToList();
                    }

                    // The Form methods return concrete lists, so the objects relabelled in the
                    // loop above are the same ones added here.
                    result.AddRange(metrics);
                }
            }
        }

        return result;
    }

    /// <inheritdoc />
    public PrometheusMetric FormUp(bool available, string target, long configItemId, Dictionary<string, string> customLabels)
    {
        // The sample is 1 when the target answered and 0 otherwise; unlike scraped metrics it gets
        // no module label.
        var metric = new PrometheusMetric
        {
            Name = UpMetricName,
            Sample = available ? SampleValueForStringType : 0,
        };

        AddCustomLabels(customLabels, metric.Labels);
        if (configItemId > 0)
        {
            AddConfigItemLabel(configItemId, metric.Labels);
        }

        AddTargetLabel(target, metric.Labels);

        return metric;
    }

    /// <inheritdoc />
    public IEnumerable<PrometheusMetric> FormDurationForModules(
        IDictionary<string, TimeSpan> durationMap,
        string target,
        long configItemId,
        Dictionary<string, string> customLabels)
    {
        var result = new List<PrometheusMetric>();
        // One duration metric per module entry; an empty map yields an empty list.
        foreach (var item in durationMap)
        {
            var moduleName = item.Key;
            var duration = item.Value;
            var metric = new PrometheusMetric
            {
                Name = ScrapeDurationMetricName,
                Sample = duration.TotalSeconds,
            };
            AddCustomLabels(customLabels, metric.Labels);
            AddModuleLabel(moduleName, metric.Labels);
            if (configItemId > 0)
            {
                AddConfigItemLabel(configItemId, metric.Labels);
            }

            AddTargetLabel(target, metric.Labels);
            result.Add(metric);
        }

        return result;
    }

    private IEnumerable<PrometheusMetric> FormAsNumeric(
        SnmpMetric metricRequest,
        in NamedObject namedObject,
        in DataTable indexTable)
    {
        var result = new List<PrometheusMetric>();
        // The key column, plus columns named by lookups that have no source labels, are kept out
        // of the emitted labels.
        var indexColumnNamesToSkipForMetricSets = metricRequest.Lookups
            .Where(l => !l.Labels.Any())
            .Select(l => l.Labelname)
            .Concat([DefaultIndexName])
            .Distinct()
            .ToHashSet();

        foreach (var value in namedObject.Values)
        {
            var objIndex = value.Index;
            // A missing or non-numeric value still produces a metric, with sample 0 before
            // scaling.
            var metric = new PrometheusMetric { Name = metricRequest.Name, Sample = default };
            if (TryGetMetricSample(value.SnmpValue, out var sample) && sample.HasValue)
            {
                metric.Sample = sample.Value;
            }

            // Scale is applied before Offset and each only when nonzero; a raw 250 with Scale 0.1
            // and Offset 5 gives 250 * 0.1 + 5 = 30.
            if (metricRequest.Scale != default)
            {
                metric.Sample *= metricRequest.Scale;
            }

            if (metricRequest.Offset != default)
            {
                metric.Sample += metricRequest.Offset;
            }

            result.Add(metric);

            if (indexTable.Rows.Find(objIndex) != null)
            {
                MakeLabelsByIndex(in indexTable, objIndex, indexColumnNamesToSkipForMetricSets)
                    .ForEach(l => metric.Labels.Add(l));
            }
        }

        return result;
    }

    private IEnumerable<PrometheusMetric> FormAsString(
        SnmpMetric metricRequest,
        in NamedObject namedObject,
        in DataTable indexTable)
    {
        var result = new List<PrometheusMetric>();
        var indexColumnNamesToSkipForMetricSets = metricRequest.Lookups
            .Where(l => !l.Labels.Any())
            .Select(l => l.Labelname)
            .Concat([DefaultIndexName])
            .Distinct()
            .ToHashSet();

        foreach (var value in namedObject.Values)
        {
            var valueIndex = value.Index;
            // Starts at 1 so the value is carried in the self label; a value regex that parses to
            // a number replaces it.
            var metric = new PrometheusMetric { Name = metricRequest.Name, Sample = SampleValueForStringType };
            if (TryRegexExtractMetricValue(metricRequest, value.SnmpValue, out var parsedValue))
            {
                metric.Sample = parsedValue;
            }

            result.Add(metric);
            var labels = MakeLabelsByIndex(in indexTable, valueIndex, indexColumnNamesToSkipForMetricSets);
            // The raw string becomes a label named after the metric, unless the value is null,
            // that name is hidden, or an index or lookup column already gave a label of that name.
            AddSelfLabel(metricRequest.Name, value.SnmpValue?.ToString(), in labels, indexColumnNamesToSkipForMetricSets);
            // Has an effect only for DisplayString metrics, although OctetString and
            // InetAddressIPv4 also take this path.
            AddLabelsByRegex(metricRequest, value.SnmpValue, labels);
            labels.ForEach(l => metric.Labels.Add(l));
        }

        return result;
    }

    /// <summary>
    /// Try to extract metric string from <see cref="SnmpValue"/> by regex sequence defined in <see cref="SnmpMetric"/>
    /// </summary>
    /// <param name="metricRequest">Module metric.</param>
    /// <param name="snmpValue">Raw SNMP server response value.</param>
    /// <param name="value">Formed metric value.</param>
    /// <returns>Flag indicating whether module metric value is formed.</returns>
    private bool TryRegexExtractMetricValue(SnmpMetric metricRequest, SnmpValue snmpValue, out double value)
    {
        value = default;
        if (snmpValue == null)
        {
            return false;
        }

        // The empty-string key holds the regex for the sample value; other keys are label regexes
        // used by AddLabelsByRegex.
        if (!metricRequest.RegexExtracts.TryGetValue(string.Empty, out var regexpExtracts) || regexpExtracts == null || regexpExtracts.Count == 0)
        {
            return false;
        }

        // Only the first extract for that key is tried.
        var regexpExtract = regexpExtracts.First();

        // A failed extraction leaves the caller's default sample of 1 in place.
        if (!RegexHelper.TryExtractValue(snmpValue.ToString(), regexpExtract.Regex, regexpExtract.Value, out var stringValue))
        {
            return false;
        }

        // The text is read with the invariant number format, so a dot is the decimal separator.
        if (!double.TryParse(stringValue, NumberStyles.Float, CultureInfo.InvariantCulture, out value))
        {
            return false;
        }

        return true;
    }

    private IEnumerable<PrometheusMetric> FormAsPhysAddress(
        SnmpMetric metricRequest,
        in NamedObject namedObject,
        in DataTable indexTable)
    {
        var result = new List<PrometheusMetric>();
        var indexColumnNamesToSkipForMetricSets = metricRequest.Lookups
            .Where(l => !l.Labels.Any())
            .Select(l => l.Labelname)
            .Concat([DefaultIndexName])
            .Distinct()
            .ToHashSet();

        foreach (var value in namedObject.Values)
        {
            var objIndex = value.Index;
            // The sample is always 1; the address appears only as the self label.
            var metric = new PrometheusMetric { Name = metricRequest.Name, Sample = SampleValueForStringType };

            result.Add(metric);
            var labels = MakeLabelsByIndex(in indexTable, objIndex, indexColumnNamesToSkipForMetricSets);
            var stringValue = value.SnmpValue?.ConvertToPhysAddrString();
            AddSelfLabel(metricRequest.Name, stringValue, in labels, indexColumnNamesToSkipForMetricSets);
            labels.ForEach(l => metric.Labels.Add(l));
        }

        return result;
    }

    private IEnumerable<PrometheusMetric> FormAsDateAndTime(
        SnmpMetric metricRequest,
        in NamedObject namedObject,
        in DataTable indexTable)
    {
        var result = new List<PrometheusMetric>();
        var indexColumnNamesToSkipForMetricSets = metricRequest.Lookups
            .Where(l => !l.Labels.Any())
            .Select(l => l.Labelname)
            .Concat([DefaultIndexName])
            .Distinct()
            .ToHashSet();

        foreach (var value in namedObject.Values)
        {
            var objIndex = value.Index;

            // Values that are null or do not decode produce no metric at all, unlike the numeric
            // path, which emits 0.
            if ((value.SnmpValue != null) && value.SnmpValue.DecodeDateTime(out var timestamp) && timestamp.HasValue)
            {
                // The decoded timestamp is reported as Unix seconds.
                var metric = new PrometheusMetric { Name = metricRequest.Name, Sample = timestamp.Value.ToUnixTimeSeconds() };
                result.Add(metric);
                MakeLabelsByIndex(in indexTable, objIndex, indexColumnNamesToSkipForMetricSets)
                    .ForEach(l => metric.Labels.Add(l));
            }
        }

        return result;
    }

    private IEnumerable<PrometheusMetric> FormAsEnumStateSet(
        SnmpMetric metricRequest,
        in NamedObject namedObject,
        in DataTable indexTable)
    {
        var result = new List<PrometheusMetric>();
        var indexColumnNamesToSkipForMetricSets = metricRequest.Lookups
            .Where(l => !l.Labels.Any())
            .Select(l => l.Labelname)
            .Concat([DefaultIndexName])
            .Distinct()
            .ToHashSet();

        foreach (var value in namedObject.Values)
        {
            var objIndex = value.Index;

            // Values that are not integer types produce nothing; otherwise one metric is emitted
            // per enum entry.
            if (TryGetMetricInteger(value.SnmpValue, out var sample) && sample.HasValue)
            {
                foreach (var pair in metricRequest.EnumValues)
                {
                    var metric = new PrometheusMetric { Name = metricRequest.Name, Sample = default };
                    // Only the entry matching the value gets 1; with EnumValues {1: up, 2: down}
                    // and value 2, "down" is 1 and "up" is 0.
                    if (sample == pair.Key)
                    {
                        metric.Sample = 1.0;
                    }

                    result.Add(metric);
                    // Labels are rebuilt for each entry so each metric owns its own list,
                    // differing only in the self label's enum text.
                    var labels = MakeLabelsByIndex(in indexTable, objIndex, indexColumnNamesToSkipForMetricSets);
                    AddSelfLabel(metricRequest.Name, pair.Value, in labels, indexColumnNamesToSkipForMetricSets);
                    labels.ForEach(l => metric.Labels.Add(l));
                }
            }
        }

        return result;
    }

    private IEnumerable<PrometheusMetric> FormAsEnumInfo(
        SnmpMetric metricRequest,
        in NamedObject namedObject,
        in DataTable indexTable)
    {
        var result = new List<PrometheusMetric>();
        var indexColumnNamesToSkipForMetricSets = metricRequest.Lookups
            .Where(l => !l.Labels.Any())
            .Select(l => l.Labelname)
            .Concat([DefaultIndexName])
            .Distinct()
            .ToHashSet();

        foreach (var value in namedObject.Values)
        {
            var objIndex = value.Index;

            if (TryGetMetricInteger(value.SnmpValue, out var sample) && sample.HasValue)
            {
                foreach (var pair in metricRequest.EnumValues)
                {
                    // Only the matching entry emits a metric, so a value not in EnumValues
                    // produces none.
                    if (sample == pair.Key)
                    {
                        var metric = new PrometheusMetric { Name = metricRequest.Name + EnumAsInfoSuffix, Sample = 1.0 };
                        result.Add(metric);
                        var labels = MakeLabelsByIndex(in indexTable, objIndex, indexColumnNamesToSkipForMetricSets);
                        AddSelfLabel(metricRequest.Name, pair.Value, in labels, indexColumnNamesToSkipForMetricSets);
                        labels.ForEach(l => metric.Labels.Add(l));
                    }
                }
            }
        }

        return result;
    }

    /// <summary>
    /// Yields one label per non-hidden column in column order; an index with no row yields an empty
    /// list.
    /// </summary>
    private List<PrometheusLabel> MakeLabelsByIndex(in DataTable indexTable, string index, HashSet<string> labelNamesToHide)
    {
        var row = indexTable.Rows.Find(index);
        if (row == null)
        {
            return new List<PrometheusLabel>();
        }

        var result = new List<PrometheusLabel>();

        foreach (var column in indexTable.Columns)
        {
            if (column is DataColumn dct)
            {
                var columnName = dct.ColumnName;
                if (!labelNamesToHide.Contains(columnName))
                {
                    // Cells never filled hold DBNull, which `as string` turns into null, so such
                    // labels are emitted with an empty value.
                    var labelValue = row[columnName] as string;
                    var label = new PrometheusLabel
                    {
                        Name = dct.ColumnName,
                        Value = labelValue ?? string.Empty,
                    };
                    result.Add(label);
                }
            }
        }

        return result;
    }

    private void AddSelfLabel(string metricName, string? value, in List<PrometheusLabel> labelsToCollect, HashSet<string> labelNamesToHide)
    {
        // Name clashes are resolved in favour of labels already collected from the index table.
        if (!labelNamesToHide.Contains(metricName) && !labelsToCollect.Any(l => l.Name == metricName) && value != null)
        {
            labelsToCollect.Add(new PrometheusLabel
            {
                Name = metricName,
                Value = value,
            });
        }
    }

    private void AddLabelsByRegex(SnmpMetric metricRequest, SnmpValue? metricValue, in ICollection<PrometheusLabel> labelsToCollect)
    {
        var stringValue = metricValue?.ToString();
        if (metricRequest.Type != SnmpMetricTypes.DisplayString || (string.IsNullOrEmpty(stringValue)))
        {
            return;
        }

        foreach (var pair in metricRequest.RegexExtracts)
        {
            if (string.IsNullOrEmpty(pair.Key) || (pair.Value.Count == 0)) // it is default regexp for metric value and must be skipped
            {
                continue;
            }

            var regexpExtract = pair.Value.First();

            if (string.IsNullOrEmpty(regexpExtract.Regex))
            {
                continue;
            }

            // Each extract that matches adds a label named by its dictionary key, with the
            // extracted text as value.
            if (!RegexHelper.TryExtractValue(stringValue, regexpExtract.Regex, regexpExtract.Value, out var valueByRegex) || valueByRegex == null)
            {
                continue;
            }

            var label = new PrometheusLabel { Name = pair.Key, Value = valueByRegex };
            labelsToCollect.Add(label);
        }
    }

    private void AddCustomLabels(Dictionary<string, string> customLabels, in ICollection<PrometheusLabel> labelsToCollect)
    {
        foreach (var pair in customLabels)
        {
            var labelName = pair.Key;
            // Replaces the value of any label already present with that name, so a custom label
            // can override an index or lookup label.
            var existingLabel = labelsToCollect.FirstOrDefault(l => l.Name == labelName);
            if (existingLabel != null)
            {
                existingLabel.Value = pair.Value;
            }
            else
            {
                var label = new PrometheusLabel
                {
                    Name = labelName,
                    Value = pair.Value,
                };
                labelsToCollect.Add(label);
            }
        }
    }

    private void AddModuleLabel(string moduleName, in ICollection<PrometheusLabel> labelsToCollect)
    {
        // Updates an existing module label in place instead of adding a second label with that
        // name.
        var existingLabel = labelsToCollect.FirstOrDefault(l => l.Name == ModuleLabelName);
        if (existingLabel != null)
        {
            existingLabel.Value = moduleName;
        }
        else
        {
            var label = new PrometheusLabel
            {
                Name = ModuleLabelName,
                Value = moduleName,
            };
            labelsToCollect.Add(label);
        }
    }

    private void AddConfigItemLabel(long configItemId, in ICollection<PrometheusLabel> labelsToCollect)
    {
        var existingLabel = labelsToCollect.FirstOrDefault(l => l.Name == ConfigItemLabelName);
        if (existingLabel != null)
        {
            existingLabel.Value = configItemId.ToString();
        }
        else
        {
            var label = new PrometheusLabel
            {
                Name = ConfigItemLabelName,
                Value = configItemId.ToString(),
            };
            labelsToCollect.Add(label);
        }
    }

    private void AddTargetLabel(string target, in ICollection<PrometheusLabel> labelsToCollect)
    {
        var existingLabel = labelsToCollect.FirstOrDefault(l => l.Name == TargetLabelName);
        if (existingLabel != null)
        {
            existingLabel.Value = target;
        }
        else
        {
            var label = new PrometheusLabel
            {
                Name = TargetLabelName,
                Value = target,
            };
            labelsToCollect.Add(label);
        }
    }

    private void BuildIndexTable(IDictionary<string, NamedObject> namedObjectSet, SnmpMetric metricRequest, NamedObject namedObject, in DataTable indexTable)
    {
        // The key column is the first index's label name, or the fallback name when no index is
        // configured; being the primary key lets Rows.Find look rows up by index string.
        var defaultIndexLabelname = metricRequest.Indexes.Any() ? metricRequest.Indexes.First().Labelname : DefaultIndexName;
        var defaultIndexColumn = new DataColumn(defaultIndexLabelname, typeof(string)) { Unique = true };
        indexTable.Columns.Add(defaultIndexColumn);
        indexTable.PrimaryKey = new[] { defaultIndexColumn };

        foreach (var index in metricRequest.Indexes)
        {
            // Avoids a second column with the key's name; the other index columns start empty and
            // get values only from a lookup with the same label name.
            if (index.Labelname == defaultIndexLabelname)
            {
                continue;
            }

            var column = new DataColumn(index.Labelname, typeof(string));
            indexTable.Columns.Add(column);
        }

        foreach (var val in namedObject.Values)
        {
            var index = val.Index;
            // Repeated index strings produce a single row.
            if (indexTable.Rows.Find(index) == null)
            {
                var row = indexTable.NewRow();
                // The key cell is filled for null values too, since the key column allows no null.
                row[defaultIndexLabelname] = index;

                indexTable.Rows.Add(row);
            }
        }

        foreach (var lookup in metricRequest.Lookups)
        {
            // Lookups without source labels add no column and are only used to hide a column of
            // that name.
            if (!lookup.Labels.Any())
            {
                continue;
            }

            var labelNameFromIndex = lookup.Labels.First();
            var labelName = lookup.Labelname;
            if (namedObjectSet.TryGetValue(labelName, out var lookupObject) && (lookupObject != null))
            {
                // The source column must be the key, an index column, or a column added by an
                // earlier lookup, so lookup order matters for chained lookups.
                if (!indexTable.Columns.Contains(labelNameFromIndex))
                {
                    throw new InvalidOperationException($"Index '{labelName}' cannot use {labelNameFromIndex}.");
                }

                if (!indexTable.Columns.Contains(labelName))
                {
                    indexTable.Columns.Add(labelName, typeof(string));
                }

                var namedObjectMetricType = lookupObject.Type;
                // Index strings repeated in the lookup object make ToDictionary throw.
                var namedObjectIndexToValueMap = lookupObject.Values.ToDictionary(x => x.Index, x => x.SnmpValue);
                for (var i = 0; i < indexTable.Rows.Count; i++)
                {
                    // A row is filled when its source cell equals one of the lookup object's index
                    // strings; a row keyed "3" takes the lookup's value at index "3".
                    var labelValueFromIndex = indexTable.Rows[i][labelNameFromIndex] as string;
                    if (!string.IsNullOrEmpty(labelValueFromIndex) &&
                        namedObjectIndexToValueMap.TryGetValue(labelValueFromIndex, out var snmpValue) &&
                        (snmpValue != null))
                    {
                        // Rows with no matching lookup value keep an empty cell, which later
                        // becomes an empty label value.
                        indexTable.Rows[i][labelName] = ExtractStringValue(namedObjectMetricType, snmpValue);
                    }
                }
            }
        }
    }

    private bool TryGetMetricSample(SnmpValue? snmpData, out double? sample)
    {
        sample = default;
        if (snmpData == null)
        {
            return false;
        }

        // TimeTicks counts as numeric here but not in TryGetMetricInteger; non-numeric SNMP types
        // give null and a false result.
        sample = snmpData switch
        {
            SnmpValue.Counter32Value c32 => Convert.ToDouble(c32.Value),
            SnmpValue.Counter64Value c64 => Convert.ToDouble(c64.Value),
            SnmpValue.Gauge32Value g32 => Convert.ToDouble(g32.Value),
            SnmpValue.Int32Value int32 => Convert.ToDouble(int32.Value),
            SnmpValue.Int64Value int64 => Convert.ToDouble(int64.Value),
            SnmpValue.TimeTicksValue tt => Convert.ToDouble(tt.Value),
            _ => null,
        };

        return sample.HasValue;
    }

    private bool TryGetMetricInteger(SnmpValue? snmpData, out int? sample)
    {
        sample = default;
        if (snmpData == null)
        {
            return false;
        }

        // Convert.ToInt32 throws OverflowException for values outside the int range, for example a
        // Counter32 above 2147483647.
        sample = snmpData switch
        {
            SnmpValue.Counter32Value c32 => Convert.ToInt32(c32.Value),
            SnmpValue.Counter64Value c64 => Convert.ToInt32(c64.Value),
            SnmpValue.Gauge32Value g32 => Convert.ToInt32(g32.Value),
            SnmpValue.Int32Value int32 => Convert.ToInt32(int32.Value),
            SnmpValue.Int64Value int64 => Convert.ToInt32(int64.Value),
            _ => null,
        };

        return sample.HasValue;
    }

    private string? ExtractStringValue(SnmpMetricTypes type, SnmpValue snmpValue)
    {
        // Lookup values from PhysAddress48 objects are converted to address text; all other types
        // use the value's ToString.
        return type switch
        {
            SnmpMetricTypes.PhysAddress48 => snmpValue.ConvertToPhysAddrString(),
            _ => snmpValue.ToString(),
        };
    }
}
