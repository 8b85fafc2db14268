// Stand-in for Lextm.SharpSnmpLib (not served by any registry here): SNMPv3 user-based security,
// privacy (RFC 3414: DES-CBC; RFC 3826: AES-128-CFB), keyed through the authentication provider.
using System.Net;
using System.Security.Cryptography;

namespace Lextm.SharpSnmpLib.Security;

public interface IPrivacyProvider
{
    IAuthenticationProvider AuthenticationProvider { get; }

    byte[] Encrypt(byte[] data, byte[] engineId, int engineBoots, int engineTime, out byte[] privacyParameters);

    byte[] Decrypt(byte[] data, byte[] engineId, int engineBoots, int engineTime, byte[] privacyParameters);
}

/// <summary>
/// No privacy.
/// </summary>
public sealed class DefaultPrivacyProvider(IAuthenticationProvider auth) : IPrivacyProvider
{
    public static DefaultPrivacyProvider DefaultPair { get; } = new(DefaultAuthenticationProvider.Instance);

    public IAuthenticationProvider AuthenticationProvider { get; } = auth;

    public byte[] Encrypt(byte[] data, byte[] engineId, int engineBoots, int engineTime, out byte[] privacyParameters)
    {
        privacyParameters = [];
        return data;
    }

    public byte[] Decrypt(byte[] data, byte[] engineId, int engineBoots, int engineTime, byte[] privacyParameters) => data;
}

/// <summary>
/// DES-CBC: the first 8 bytes of the localised key, the IV its next 8 XOR the salt (boots and a
/// random integer).
/// </summary>
public sealed class DESPrivacyProvider(OctetString phrase, IAuthenticationProvider auth) : IPrivacyProvider
{
    private readonly byte[] _key = auth.PasswordToKey(phrase.GetRaw());

    public IAuthenticationProvider AuthenticationProvider { get; } = auth;

    public byte[] Encrypt(byte[] data, byte[] engineId, int engineBoots, int engineTime, out byte[] privacyParameters)
    {
        privacyParameters = [.. BitConverter.GetBytes(IPAddress.HostToNetworkOrder(engineBoots)), .. RandomNumberGenerator.GetBytes(4)];
        var padded = new byte[(data.Length + 7) / 8 * 8];
        data.CopyTo(padded, 0);
        using var des = Cipher(engineId, privacyParameters, out var iv);
        return des.EncryptCbc(padded, iv, PaddingMode.None);
    }

    public byte[] Decrypt(byte[] data, byte[] engineId, int engineBoots, int engineTime, byte[] privacyParameters)
    {
        using var des = Cipher(engineId, privacyParameters, out var iv);
        return des.DecryptCbc(data, iv, PaddingMode.None);
    }

    private DES Cipher(byte[] engineId, byte[] salt, out byte[] iv)
    {
        var key = AuthenticationProvider.LocalizeKey(_key, engineId);
        iv = key[8..16].Select((b, i) => (byte)(b ^ salt[i])).ToArray();
        var des = DES.Create();
        des.Key = key[..8];
        return des;
    }
}

/// <summary>
/// AES-128-CFB: the first 16 bytes of the localised key, the IV boots, time and a random 8-byte salt.
/// </summary>
public sealed class AESPrivacyProvider(OctetString phrase, IAuthenticationProvider auth) : IPrivacyProvider
{
    private readonly byte[] _key = auth.PasswordToKey(phrase.GetRaw());

    public IAuthenticationProvider AuthenticationProvider { get; } = auth;

    public byte[] Encrypt(byte[] data, byte[] engineId, int engineBoots, int engineTime, out byte[] privacyParameters)
    {
        privacyParameters = RandomNumberGenerator.GetBytes(8);
        return Transform(data, engineId, engineBoots, engineTime, privacyParameters, true);
    }

    public byte[] Decrypt(byte[] data, byte[] engineId, int engineBoots, int engineTime, byte[] privacyParameters) =>
        Transform(data, engineId, engineBoots, engineTime, privacyParameters, false);

    private byte[] Transform(byte[] data, byte[] engineId, int engineBoots, int engineTime, byte[] salt, bool encrypt)
    {
        using var aes = Aes.Create();
        aes.Key = AuthenticationProvider.LocalizeKey(_key, engineId)[..16];
        byte[] iv =
        [
            .. BitConverter.GetBytes(IPAddress.HostToNetworkOrder(engineBoots)),
            .. BitConverter.GetBytes(IPAddress.HostToNetworkOrder(engineTime)), .. salt
        ];
        // .NET's CFB takes whole blocks only: pad, then cut back to the data's length.
        var padded = new byte[(data.Length + 15) / 16 * 16];
        data.CopyTo(padded, 0);
        var result = encrypt
            ? aes.EncryptCfb(padded, iv, PaddingMode.None, 128)
            : aes.DecryptCfb(padded, iv, PaddingMode.None, 128);
        return result[..data.Length];
    }
}
