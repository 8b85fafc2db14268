// Stand-in for the plugin host's contract (not served by any registry here): the host's reading of
// a task's variables into a typed config, as a System.Text.Json round trip.
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Monq.Plugins.Abstractions.Extensions;

public static class VariablesExtensions
{
    private static readonly JsonSerializerOptions Options = new()
    {
        PropertyNameCaseInsensitive = true,
        Converters = { new JsonStringEnumConverter() }
    };

    public static T ToConfig<T>(this IDictionary<string, object> variables)
    {
        return JsonSerializer.Deserialize<T>(JsonSerializer.Serialize(variables, Options), Options)!;
    }
}
