using System.Text.RegularExpressions;

namespace Agent.Plugins.Snmp.Helpers;

public static class RegexHelper
{
    /// <summary>
    /// On a match, <paramref name="value"/> is <paramref name="template"/> with its $1-style groups
    /// filled from the match.
    /// </summary>
    public static bool TryExtractValue(string input, string regex, string template, out string? value)
    {
        var match = Regex.Match(input, regex);
        value = match.Success ? match.Result(template) : null;
        return match.Success;
    }
}
