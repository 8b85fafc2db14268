// Stand-in for Lextm.SharpSnmpLib (not served by any registry here): SNMPv3 user-based security,
// authentication (RFC 3414: keys from passwords, HMAC-MD5-96 and HMAC-SHA-96; RFC 7860:
// HMAC-SHA-256 cut to 24 bytes).
using System.Security.Cryptography;

namespace Lextm.SharpSnmpLib.Security;

public interface IAuthenticationProvider
{
    /// <summary>
    /// Bytes of msgAuthenticationParameters; 0 without authentication.
    /// </summary>
    int DigestLength { get; }

    /// <summary>
    /// The key a password gives before it is localised (the 1 MiB expansion).
    /// </summary>
    byte[] PasswordToKey(byte[] password);

    /// <summary>
    /// A key localised to an authoritative engine.
    /// </summary>
    byte[] LocalizeKey(byte[] key, byte[] engineId);

    /// <summary>
    /// The digest of a whole message under this provider's password, localised to the engine.
    /// </summary>
    byte[] ComputeHash(byte[] message, byte[] engineId);
}

/// <summary>
/// No authentication.
/// </summary>
public sealed class DefaultAuthenticationProvider : IAuthenticationProvider
{
    private DefaultAuthenticationProvider()
    {
    }

    public static DefaultAuthenticationProvider Instance { get; } = new();
    public int DigestLength => 0;
    public byte[] PasswordToKey(byte[] password) => password;
    public byte[] LocalizeKey(byte[] key, byte[] engineId) => key;
    public byte[] ComputeHash(byte[] message, byte[] engineId) => [];
}

public abstract class HmacAuthenticationProvider : IAuthenticationProvider
{
    private const int ExpandedPasswordLength = 1048576;
    private readonly HashAlgorithmName _algorithm;
    private readonly byte[] _key;

    protected HmacAuthenticationProvider(OctetString phrase, HashAlgorithmName algorithm, int digestLength)
    {
        _algorithm = algorithm;
        DigestLength = digestLength;
        _key = PasswordToKey(phrase.GetRaw());
    }

    public int DigestLength { get; }

    public byte[] PasswordToKey(byte[] password)
    {
        using var hash = IncrementalHash.CreateHash(_algorithm);
        var block = new byte[64];
        for (var done = 0; done < ExpandedPasswordLength; done += block.Length)
        {
            for (var i = 0; i < block.Length; i++)
            {
                block[i] = password[(done + i) % password.Length];
            }

            hash.AppendData(block);
        }

        return hash.GetHashAndReset();
    }

    public byte[] LocalizeKey(byte[] key, byte[] engineId) =>
        CryptographicOperations.HashData(_algorithm, [.. key, .. engineId, .. key]);

    public byte[] ComputeHash(byte[] message, byte[] engineId) =>
        CryptographicOperations.HmacData(_algorithm, LocalizeKey(_key, engineId), message)[..DigestLength];
}

public sealed class MD5AuthenticationProvider(OctetString phrase)
    : HmacAuthenticationProvider(phrase, HashAlgorithmName.MD5, 12);

public sealed class SHA1AuthenticationProvider(OctetString phrase)
    : HmacAuthenticationProvider(phrase, HashAlgorithmName.SHA1, 12);

public sealed class SHA256AuthenticationProvider(OctetString phrase)
    : HmacAuthenticationProvider(phrase, HashAlgorithmName.SHA256, 24);
