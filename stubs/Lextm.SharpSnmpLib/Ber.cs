// Stand-in for Lextm.SharpSnmpLib (not served by any registry here): the BER encoding that SNMP
// messages use (definite lengths only).
using System.Numerics;

namespace Lextm.SharpSnmpLib;

internal static class Ber
{
    public static byte[] Tlv(SnmpType type, params byte[][] parts)
    {
        var length = parts.Sum(p => p.Length);
        byte[] header = length switch
        {
            < 0x80 => [(byte)type, (byte)length],
            < 0x100 => [(byte)type, 0x81, (byte)length],
            _ => [(byte)type, 0x82, (byte)(length >> 8), (byte)length]
        };
        return [.. header, .. parts.SelectMany(p => p)];
    }

    public static byte[] Integer(long value) =>
        Tlv(SnmpType.Integer32, new BigInteger(value).ToByteArray(isUnsigned: false, isBigEndian: true));

    public static byte[] Octets(byte[] value) => Tlv(SnmpType.OctetString, value);

    public static byte[] Oid(ObjectIdentifier oid)
    {
        var n = oid.Numbers;
        var bytes = new List<byte>();
        foreach (var number in n.Length < 2 ? n : [n[0] * 40 + n[1], .. n[2..]])
        {
            var start = bytes.Count;
            bytes.Add((byte)(number & 0x7F));
            for (var rest = number >> 7; rest != 0; rest >>= 7)
            {
                bytes.Insert(start, (byte)(0x80 | (rest & 0x7F)));
            }
        }

        return Tlv(SnmpType.ObjectIdentifier, [.. bytes]);
    }

    public static long Signed(byte[] content) => (long)new BigInteger(content, isUnsigned: false, isBigEndian: true);

    public static ulong Unsigned(byte[] content) => (ulong)new BigInteger(content, isUnsigned: true, isBigEndian: true);

    public static uint[] DecodeOid(byte[] content)
    {
        var numbers = new List<uint>();
        uint number = 0;
        foreach (var b in content)
        {
            number = number << 7 | (uint)(b & 0x7F);
            if ((b & 0x80) == 0)
            {
                numbers.Add(number);
                number = 0;
            }
        }

        if (numbers.Count == 0)
        {
            return [];
        }

        var first = Math.Min(numbers[0] / 40, 2);
        return [first, numbers[0] - first * 40, .. numbers[1..]];
    }

    /// <summary>
    /// Tags this stub does not map, such as Opaque (0x44), become a Null that keeps only the tag
    /// and drops the content, whereas Lextm.SharpSnmpLib decodes Opaque into its own Opaque type.
    /// </summary>
    public static ISnmpData Data(SnmpType type, byte[] content) => type switch
    {
        SnmpType.Integer32 => new Integer32((int)Signed(content)),
        SnmpType.OctetString => new OctetString(content),
        SnmpType.ObjectIdentifier => new ObjectIdentifier(DecodeOid(content)),
        SnmpType.IPAddress => new IP(content),
        SnmpType.Counter32 => new Counter32((uint)Unsigned(content)),
        SnmpType.Gauge32 => new Gauge32((uint)Unsigned(content)),
        SnmpType.TimeTicks => new TimeTicks((uint)Unsigned(content)),
        SnmpType.Counter64 => new Counter64(Unsigned(content)),
        _ => new Null(type)
    };
}

/// <summary>
/// Reads BER elements one after another from a buffer.
/// </summary>
internal sealed class BerReader(byte[] data)
{
    private int _position;

    public (SnmpType Type, byte[] Content) Read()
    {
        var type = (SnmpType)data[_position++];
        int length = data[_position++];
        if (length > 0x80)
        {
            var count = length & 0x7F;
            length = 0;
            for (var i = 0; i < count; i++)
            {
                length = length << 8 | data[_position++];
            }
        }

        var content = data[_position..(_position + length)];
        _position += length;
        return (type, content);
    }

    public bool More => _position < data.Length;

    public BerReader Sequence() => new(Read().Content);

    public long Integer() => Ber.Signed(Read().Content);

    public byte[] Bytes() => Read().Content;
}
