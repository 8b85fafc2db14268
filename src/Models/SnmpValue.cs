using System.Globalization;

namespace Agent.Plugins.Snmp.Models;

/// <summary>
/// A value read from the device. ToString gives the value as text, as it goes into label values.
/// </summary>
public abstract class SnmpValue
{
    public class Counter32Value(uint value) : SnmpValue
    {
        public uint Value { get; } = value;
        public override string ToString() => Value.ToString(CultureInfo.InvariantCulture);
    }

    public class Counter64Value(ulong value) : SnmpValue
    {
        public ulong Value { get; } = value;
        public override string ToString() => Value.ToString(CultureInfo.InvariantCulture);
    }

    public class Gauge32Value(uint value) : SnmpValue
    {
        public uint Value { get; } = value;
        public override string ToString() => Value.ToString(CultureInfo.InvariantCulture);
    }

    public class Int32Value(int value) : SnmpValue
    {
        public int Value { get; } = value;
        public override string ToString() => Value.ToString(CultureInfo.InvariantCulture);
    }

    public class Int64Value(long value) : SnmpValue
    {
        public long Value { get; } = value;
        public override string ToString() => Value.ToString(CultureInfo.InvariantCulture);
    }

    public class TimeTicksValue(uint value) : SnmpValue
    {
        public uint Value { get; } = value;
        public override string ToString() => Value.ToString(CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// Text of an octet string; Raw keeps its bytes for addresses and dates.
    /// </summary>
    public class OctetStringValue(string value, byte[] raw) : SnmpValue
    {
        public string Value { get; } = value;
        public byte[] Raw { get; } = raw;
        public override string ToString() => Value;
    }

    public class IpValue(string value) : SnmpValue
    {
        public string Value { get; } = value;
        public override string ToString() => Value;
    }

    public class Oid(string value) : SnmpValue
    {
        public string Value { get; } = value;
        public override string ToString() => Value;
    }

    /// <summary>
    /// A type the loaders do not map, such as noSuchObject.
    /// </summary>
    public class Unsupported : SnmpValue
    {
        public override string ToString() => string.Empty;
    }
}
