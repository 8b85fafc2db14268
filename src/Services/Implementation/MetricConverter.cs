/*
 * Turns each collected metric into one formatted text line with Fennel's Prometheus.Metric,
 * passing its name, sample, labels and timestamp, and returns the lines in input order.
 */
using Agent.Plugins.Snmp.Models;
using Agent.Plugins.Snmp.Services;
using Fennel.CSharp;

namespace Agent.Plugins.Snmp.Services.Implementation
{
    public class MetricConverter : IMetricConverter
    {
        public IEnumerable<string> ConvertToStrings(IEnumerable<PrometheusMetric> metrics)
        {
            var result = new List<string>();

            foreach(var metric in metrics)
            {
                var generatedText = ConvertMetric(metric);
                result.Add(generatedText);
            }

            return result;
        }

        private static string ConvertMetric(PrometheusMetric metric)
        {
            // ToDictionary throws if two labels share a name, because each name becomes a key.
            return Prometheus.Metric(metric.Name, metric.Sample, metric.Labels.ToDictionary(l => l.Name, l => l.Value), metric.TimeStamp);
        }
    }
}
