using System.Globalization;

namespace Agent.Plugins.Snmp.Models;

/// <summary>
/// A value read from the device. ToString gives the value as text, as it goes into label values.
/// </summary>
public abstract class SnmpValue
{
    /// <summary>
    /// A number; its text is written in the invariant culture.
    /// </summary>
    public abstract class Number<T>(T value) : SnmpValue where T : IFormattable
    {
        public T Value { get; } = value;
        public override string ToString() => Value.ToString(null, CultureInfo.InvariantCulture);
    }

    public abstract class Text(string value) : SnmpValue
    {
        public string Value { get; } = value;
        public override string ToString() => Value;
    }

    public class Counter32Value(uint value) : Number<uint>(value);

    public class Counter64Value(ulong value) : Number<ulong>(value);

    public class Gauge32Value(uint value) : Number<uint>(value);

    public class Int32Value(int value) : Number<int>(value);

    public class Int64Value(long value) : Number<long>(value);

    public class TimeTicksValue(uint value) : Number<uint>(value);

    /// <summary>
    /// Text of an octet string; Raw keeps its bytes for addresses and dates.
    /// </summary>
    public class OctetStringValue(string value, byte[] raw) : Text(value)
    {
        public byte[] Raw { get; } = raw;
    }

    public class IpValue(string value) : Text(value);

    public class Oid(string value) : Text(value);

    /// <summary>
    /// A type the loaders do not map, such as noSuchObject.
    /// </summary>
    public class Unsupported : SnmpValue
    {
        public override string ToString() => string.Empty;
    }
}
