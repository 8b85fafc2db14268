// Stand-in for Lextm.SharpSnmpLib (not served by any registry here): the messages an agent sends
// back, the error they raise and the walk modes.
using System.Net;

namespace Lextm.SharpSnmpLib.Messaging;

public interface ISnmpMessage
{
    IList<Variable> Variables { get; }
}

public sealed class ResponseMessage : ISnmpMessage
{
    public ResponseMessage(int requestId, VersionCode version, OctetString community, ErrorCode errorStatus,
        int errorIndex, IList<Variable> variables)
    {
        ErrorStatus = errorStatus;
        ErrorIndex = errorIndex;
        Variables = variables;
    }

    public ErrorCode ErrorStatus { get; }
    public int ErrorIndex { get; }
    public IList<Variable> Variables { get; }
}

/// <summary>
/// An SNMPv3 report, with the authoritative engine's id, boots and time from its security
/// parameters.
/// </summary>
public sealed class ReportMessage(byte[] engineId, int engineBoots, int engineTime, IList<Variable> variables) : ISnmpMessage
{
    public byte[] EngineId { get; } = engineId;
    public int EngineBoots { get; } = engineBoots;
    public int EngineTime { get; } = engineTime;
    public IList<Variable> Variables { get; } = variables;
}

/// <summary>
/// A response with a non-zero error status, or a report where a response was due.
/// </summary>
public sealed class ErrorException(string message, ISnmpMessage body) : Exception(message)
{
    public ISnmpMessage Body { get; } = body;
}

public enum WalkMode
{
    Default,
    WithinSubtree
}

/// <summary>
/// SNMPv3 engine discovery: an unauthenticated request that the agent answers with a report.
/// </summary>
public sealed class Discovery(SnmpType type)
{
    public ReportMessage GetResponse(int timeout, IPEndPoint receiver)
    {
        using var cts = new CancellationTokenSource(timeout);
        try
        {
            var reply = Messenger.SendAsync(receiver, VersionCode.V3, Messenger.EmptyContext, Messenger.EmptyContext,
                type, [], 0, Security.DefaultPrivacyProvider.DefaultPair, null, cts.Token).GetAwaiter().GetResult();
            return reply as ReportMessage ?? throw new ErrorException("Discovery was not answered by a report.", reply);
        }
        catch (OperationCanceledException)
        {
            throw new TimeoutException($"No discovery report from {receiver} within {timeout} ms.");
        }
    }
}
