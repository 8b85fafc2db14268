// Stand-in for Lextm.SharpSnmpLib (not served by any registry here): SNMP requests over UDP. A call
// waits for its answer until its token is cancelled.
using System.Net;
using System.Net.Sockets;
using Lextm.SharpSnmpLib.Security;

namespace Lextm.SharpSnmpLib.Messaging;

public static class Messenger
{
    internal static readonly OctetString EmptyContext = new(string.Empty);
    private static int _requestId;

    /// <summary>
    /// When false, request ids stay positive.
    /// </summary>
    public static bool UseFullRange { get; set; } = true;

    public static int NextRequestId
    {
        get
        {
            var id = Interlocked.Increment(ref _requestId);
            return UseFullRange ? id : id & int.MaxValue;
        }
    }

    public static Discovery GetNextDiscovery(SnmpType type) => new(type);

    public static Task<IList<Variable>> GetAsync(VersionCode version, IPEndPoint endpoint, OctetString community,
        IList<Variable> variables, CancellationToken token) =>
        GetAsync(version, endpoint, community, variables, DefaultPrivacyProvider.DefaultPair, null, token);

    /// <summary>
    /// A get with SNMPv3 security: the user's name, its privacy provider and the discovery report.
    /// </summary>
    public static async Task<IList<Variable>> GetAsync(VersionCode version, IPEndPoint endpoint, OctetString userName,
        IList<Variable> variables, IPrivacyProvider privacy, ISnmpMessage? report, CancellationToken token)
    {
        var reply = await SendAsync(endpoint, version, userName, EmptyContext, SnmpType.GetRequestPdu, variables, 0,
            privacy, report, token);
        return Check(reply).Variables;
    }

    /// <summary>
    /// GetNext requests from the table's OID on (v1/v2c); returns the number of variables added.
    /// </summary>
    public static Task<int> WalkAsync(VersionCode version, IPEndPoint endpoint, OctetString community,
        ObjectIdentifier table, IList<Variable> list, WalkMode mode, CancellationToken token)
    {
        if (version == VersionCode.V3)
        {
            throw new NotSupportedException("An SNMPv3 walk needs a privacy provider and a report.");
        }

        return WalkAsync(version, endpoint, community, table, list, mode, DefaultPrivacyProvider.DefaultPair, null,
            token);
    }

    /// <summary>
    /// A GetNext walk that also takes SNMPv3 security: the user's name, its privacy provider and the
    /// discovery report.
    /// </summary>
    public static async Task<int> WalkAsync(VersionCode version, IPEndPoint endpoint, OctetString userName,
        ObjectIdentifier table, IList<Variable> list, WalkMode mode, IPrivacyProvider privacy, ISnmpMessage? report,
        CancellationToken token)
    {
        var count = 0;
        var next = new Variable(table, null);
        while (true)
        {
            var reply = await SendAsync(endpoint, version, userName, EmptyContext, SnmpType.GetNextRequestPdu, [next],
                0, privacy, report, token);
            // SNMPv1 agents answer noSuchName past the end of their MIB.
            if (version == VersionCode.V1 && reply is ResponseMessage { ErrorStatus: ErrorCode.NoSuchName })
            {
                return count;
            }

            next = Check(reply).Variables[0];
            if (!Within(next, table, mode))
            {
                return count;
            }

            list.Add(next);
            count++;
        }
    }

    /// <summary>
    /// GetBulk requests from the table's OID on (v2c/v3); returns the number of variables added.
    /// </summary>
    public static async Task<int> BulkWalkAsync(VersionCode version, IPEndPoint endpoint, OctetString community,
        OctetString contextName, ObjectIdentifier table, IList<Variable> list, int maxRepetitions, WalkMode mode,
        IPrivacyProvider privacy, ISnmpMessage? report, CancellationToken token)
    {
        var count = 0;
        var next = new Variable(table, null);
        while (true)
        {
            var reply = await SendAsync(endpoint, version, community, contextName, SnmpType.GetBulkRequestPdu, [next],
                maxRepetitions, privacy, report, token);
            var variables = Check(reply).Variables;
            if (variables.Count == 0)
            {
                return count;
            }

            foreach (var variable in variables)
            {
                if (!Within(variable, table, mode))
                {
                    return count;
                }

                list.Add(variable);
                count++;
                next = variable;
            }
        }
    }

    internal static async Task<ISnmpMessage> SendAsync(IPEndPoint endpoint, VersionCode version, OctetString name,
        OctetString contextName, SnmpType type, IList<Variable> variables, int maxRepetitions,
        IPrivacyProvider privacy, ISnmpMessage? report, CancellationToken token)
    {
        var id = NextRequestId;
        var bindings = variables.Select(v => Ber.Tlv(SnmpType.Sequence, Ber.Oid(v.Id), Ber.Tlv(SnmpType.Null))).ToArray();
        // For GetBulk the two integers after the request id are non-repeaters and max-repetitions.
        var pdu = Ber.Tlv(type, Ber.Integer(id), Ber.Integer(0), Ber.Integer(maxRepetitions),
            Ber.Tlv(SnmpType.Sequence, bindings));
        var request = MessageCodec.Encode(version, id, name, contextName, pdu, privacy, report as ReportMessage);

        using var socket = new Socket(endpoint.AddressFamily, SocketType.Dgram, ProtocolType.Udp);
        await socket.ConnectAsync(endpoint, token);
        await socket.SendAsync(request, SocketFlags.None, token);
        var buffer = new byte[65536];
        while (true)
        {
            var length = await socket.ReceiveAsync(buffer, SocketFlags.None, token);
            var (replyId, reply) = MessageCodec.Decode(buffer[..length], privacy);
            if (replyId == id)
            {
                return reply;
            }
        }
    }

    private static ResponseMessage Check(ISnmpMessage reply) => reply switch
    {
        ResponseMessage { ErrorStatus: ErrorCode.NoError } response => response,
        ResponseMessage response => throw new ErrorException(
            $"Error status {response.ErrorStatus} at index {response.ErrorIndex}.", response),
        _ => throw new ErrorException($"Report {reply.Variables.FirstOrDefault()?.Id}.", reply)
    };

    private static bool Within(Variable variable, ObjectIdentifier table, WalkMode mode) =>
        variable.Data?.TypeCode != SnmpType.EndOfMibView && (mode == WalkMode.Default || variable.Id.IsUnder(table));
}
