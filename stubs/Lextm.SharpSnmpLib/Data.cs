// Stand-in for Lextm.SharpSnmpLib (not served by any registry here): the SNMP data types that BER
// carries, with the members the plug-in reads.
using System.Net;
using System.Text;

namespace Lextm.SharpSnmpLib;

/// <summary>
/// BER tags of SNMP data and PDUs.
/// </summary>
public enum SnmpType : byte
{
    Integer32 = 0x02,
    OctetString = 0x04,
    Null = 0x05,
    ObjectIdentifier = 0x06,
    Sequence = 0x30,
    IPAddress = 0x40,
    Counter32 = 0x41,
    Gauge32 = 0x42,
    TimeTicks = 0x43,
    Counter64 = 0x46,
    NoSuchObject = 0x80,
    NoSuchInstance = 0x81,
    EndOfMibView = 0x82,
    GetRequestPdu = 0xA0,
    GetNextRequestPdu = 0xA1,
    ResponsePdu = 0xA2,
    GetBulkRequestPdu = 0xA5,
    ReportPdu = 0xA8
}

/// <summary>
/// The msgVersion field: 0 for v1, 1 for v2c, 3 for v3.
/// </summary>
public enum VersionCode
{
    V1 = 0,
    V2 = 1,
    V3 = 3
}

public enum ErrorCode
{
    NoError = 0,
    TooBig = 1,
    NoSuchName = 2,
    BadValue = 3,
    ReadOnly = 4,
    GenError = 5
}

public interface ISnmpData
{
    SnmpType TypeCode { get; }
}

public sealed class Integer32(int value) : ISnmpData
{
    public SnmpType TypeCode => SnmpType.Integer32;
    public int ToInt32() => value;
}

/// <summary>
/// An unsigned 32-bit value: Counter32, Gauge32 or TimeTicks.
/// </summary>
public abstract class UnsignedInteger32(uint value, SnmpType typeCode) : ISnmpData
{
    public SnmpType TypeCode => typeCode;
    public uint ToUInt32() => value;
}

public sealed class Counter32(uint value) : UnsignedInteger32(value, SnmpType.Counter32);

public sealed class Gauge32(uint value) : UnsignedInteger32(value, SnmpType.Gauge32);

public sealed class TimeTicks(uint value) : UnsignedInteger32(value, SnmpType.TimeTicks);

public sealed class Counter64(ulong value) : ISnmpData
{
    public SnmpType TypeCode => SnmpType.Counter64;
    public ulong ToUInt64() => value;
}

public sealed class OctetString(byte[] raw) : ISnmpData
{
    public OctetString(string text) : this(Encoding.UTF8.GetBytes(text))
    {
    }

    public SnmpType TypeCode => SnmpType.OctetString;
    public byte[] GetRaw() => raw;
    public override string ToString() => Encoding.UTF8.GetString(raw);
}

public sealed class IP(byte[] raw) : ISnmpData
{
    public SnmpType TypeCode => SnmpType.IPAddress;
    public override string ToString() => new IPAddress(raw).ToString();
}

public sealed class ObjectIdentifier(uint[] numbers) : ISnmpData
{
    public ObjectIdentifier(string text) : this(text.Trim('.').Split('.').Select(uint.Parse).ToArray())
    {
    }

    public SnmpType TypeCode => SnmpType.ObjectIdentifier;
    internal uint[] Numbers => numbers;
    internal bool IsUnder(ObjectIdentifier root) =>
        numbers.Length > root.Numbers.Length && numbers.AsSpan().StartsWith(root.Numbers);
    public override string ToString() => string.Join('.', numbers);
}

/// <summary>
/// A value with no content: NULL, noSuchObject, noSuchInstance, endOfMibView, and any type this
/// manager does not read.
/// </summary>
public sealed class Null(SnmpType typeCode = SnmpType.Null) : ISnmpData
{
    public SnmpType TypeCode => typeCode;
}

public sealed class Variable(ObjectIdentifier id, ISnmpData? data)
{
    public ObjectIdentifier Id => id;
    public ISnmpData? Data => data;
}
