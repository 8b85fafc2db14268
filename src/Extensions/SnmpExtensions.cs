using Agent.Plugins.Snmp.Models;

namespace Agent.Plugins.Snmp.Extensions;

/// <summary>
/// Helpers for OIDs, SNMP values and sequences.
/// </summary>
public static class SnmpExtensions
{
    /// <summary>
    /// True when <paramref name="oid"/> lies under <paramref name="parentOid"/> by 1 to
    /// <paramref name="levelLimit"/> + 1 components; <paramref name="index"/> is those components.
    /// </summary>
    public static bool CheckOidSubitem(this string oid, string parentOid, int levelLimit, out string index)
    {
        index = string.Empty;
        if (!oid.StartsWith(parentOid + ".", StringComparison.Ordinal))
        {
            return false;
        }

        var rest = oid[(parentOid.Length + 1)..];
        if (rest.Length == 0 || rest.Count(c => c == '.') > levelLimit)
        {
            return false;
        }

        index = rest;
        return true;
    }

    public static bool HasDuplicatesBy<T, TKey>(this IEnumerable<T> source, Func<T, TKey> keySelector)
    {
        return source.GroupBy(keySelector).Any(g => g.Count() > 1);
    }

    /// <summary>
    /// An octet string's bytes as upper-case hex pairs joined by ':'; without bytes, its text.
    /// </summary>
    public static string ConvertToPhysAddrString(this SnmpValue value)
    {
        return value is SnmpValue.OctetStringValue { Raw.Length: > 0 } octets
            ? BitConverter.ToString(octets.Raw).Replace('-', ':')
            : value.ToString() ?? string.Empty;
    }

    /// <summary>
    /// Decodes a DateAndTime octet string of 8 or 11 bytes: year in two bytes, month, day, hour,
    /// minutes, seconds, deci-seconds, then '+' or '-' with hours and minutes from UTC.
    /// </summary>
    public static bool DecodeDateTime(this SnmpValue value, out DateTimeOffset? dateTime)
    {
        dateTime = null;
        if (value is not SnmpValue.OctetStringValue { Raw: { Length: 8 or 11 } b })
        {
            return false;
        }

        var offset = b.Length == 11
            ? TimeSpan.FromMinutes((b[8] == '-' ? -1 : 1) * (b[9] * 60 + b[10]))
            : TimeSpan.Zero;
        try
        {
            dateTime = new DateTimeOffset(b[0] << 8 | b[1], b[2], b[3], b[4], b[5], b[6], b[7] * 100, offset);
            return true;
        }
        catch (ArgumentException)
        {
            return false;
        }
    }
}
