// Stand-in for Fennel.CSharp (not served by any registry here): writes one line of the Prometheus
// text exposition format. Label values are written as given; the caller escapes them.
using System.Globalization;

namespace Fennel.CSharp;

public static class Prometheus
{
    public static string Metric(string name, double value, IDictionary<string, string> labels, DateTimeOffset timestamp)
    {
        var labelText = labels.Count == 0
            ? string.Empty
            : "{" + string.Join(",", labels.Select(l => $"{l.Key}=\"{l.Value}\"")) + "}";
        return string.Create(CultureInfo.InvariantCulture, $"{name}{labelText} {value} {timestamp.ToUnixTimeMilliseconds()}");
    }
}
