// Stand-in for Lextm.SharpSnmpLib (not served by any registry here): SNMP messages to and from
// bytes; v1/v2c with a community, v3 with the user-based security model (RFC 3412, 3414).
using Lextm.SharpSnmpLib.Security;

namespace Lextm.SharpSnmpLib.Messaging;

internal static class MessageCodec
{
    private const int MaxMessageSize = 65507;
    private const int UserSecurityModel = 3;
    private const byte AuthFlag = 1;
    private const byte PrivFlag = 2;
    private const byte ReportableFlag = 4;

    public static byte[] Encode(VersionCode version, int id, OctetString name, OctetString contextName, byte[] pdu,
        IPrivacyProvider privacy, ReportMessage? report)
    {
        if (version != VersionCode.V3)
        {
            return Ber.Tlv(SnmpType.Sequence, Ber.Integer((int)version), Ber.Octets(name.GetRaw()), pdu);
        }

        var auth = privacy.AuthenticationProvider;
        var engineId = report?.EngineId ?? [];
        var boots = report?.EngineBoots ?? 0;
        var time = report?.EngineTime ?? 0;
        var encrypt = privacy is not DefaultPrivacyProvider;
        var scopedPdu = Ber.Tlv(SnmpType.Sequence, Ber.Octets(engineId), Ber.Octets(contextName.GetRaw()), pdu);
        byte[] privParams = [];
        var data = encrypt ? Ber.Octets(privacy.Encrypt(scopedPdu, engineId, boots, time, out privParams)) : scopedPdu;
        var privTlv = Ber.Octets(privParams);
        var security = Ber.Tlv(SnmpType.Sequence, Ber.Octets(engineId), Ber.Integer(boots), Ber.Integer(time),
            Ber.Octets(name.GetRaw()), Ber.Octets(new byte[auth.DigestLength]), privTlv);
        var flags = (byte)(ReportableFlag | (auth.DigestLength > 0 ? AuthFlag : 0) | (encrypt ? PrivFlag : 0));
        var message = Ber.Tlv(SnmpType.Sequence, Ber.Integer(3),
            Ber.Tlv(SnmpType.Sequence, Ber.Integer(id), Ber.Integer(MaxMessageSize), Ber.Octets([flags]),
                Ber.Integer(UserSecurityModel)),
            Ber.Octets(security), data);
        // The digest is computed over the whole message with zeros in its place, then put there.
        auth.ComputeHash(message, engineId)
            .CopyTo(message, message.Length - data.Length - privTlv.Length - auth.DigestLength);
        return message;
    }

    /// <summary>
    /// Returns the message and the id that matches it to its request: the request id for v1/v2c,
    /// the msgID for v3.
    /// </summary>
    public static (int Id, ISnmpMessage Message) Decode(byte[] datagram, IPrivacyProvider privacy)
    {
        var message = new BerReader(datagram).Sequence();
        var version = (VersionCode)message.Integer();
        if (version != VersionCode.V3)
        {
            var community = new OctetString(message.Bytes());
            return DecodePdu(message.Read(), version, community, [], 0, 0);
        }

        var msgId = (int)message.Sequence().Integer();
        var security = new BerReader(message.Bytes()).Sequence();
        var engineId = security.Bytes();
        var boots = (int)security.Integer();
        var time = (int)security.Integer();
        var user = new OctetString(security.Bytes());
        security.Bytes();
        var privParams = security.Bytes();
        var (type, content) = message.Read();
        var scopedPdu = type == SnmpType.OctetString
            ? new BerReader(privacy.Decrypt(content, engineId, boots, time, privParams)).Sequence()
            : new BerReader(content);
        scopedPdu.Bytes();
        scopedPdu.Bytes();
        return (msgId, DecodePdu(scopedPdu.Read(), version, user, engineId, boots, time).Message);
    }

    private static (int Id, ISnmpMessage Message) DecodePdu((SnmpType Type, byte[] Content) pdu, VersionCode version,
        OctetString name, byte[] engineId, int boots, int time)
    {
        var reader = new BerReader(pdu.Content);
        var requestId = (int)reader.Integer();
        var errorStatus = (ErrorCode)reader.Integer();
        var errorIndex = (int)reader.Integer();
        var variables = new List<Variable>();
        var list = reader.Sequence();
        while (list.More)
        {
            var binding = list.Sequence();
            var id = new ObjectIdentifier(Ber.DecodeOid(binding.Bytes()));
            var (type, content) = binding.Read();
            variables.Add(new Variable(id, Ber.Data(type, content)));
        }

        // Every PDU tag except a report becomes a ResponseMessage in this stub, whereas
        // Lextm.SharpSnmpLib builds a separate message class for each PDU type, such as
        // TrapV2Message for a trap.
        return pdu.Type == SnmpType.ReportPdu
            ? (requestId, new ReportMessage(engineId, boots, time, variables))
            : (requestId, new ResponseMessage(requestId, version, name, errorStatus, errorIndex, variables));
    }
}
