/*
 * Converts built-in cTrader client credentials between text and byte arrays using XOR with a
 * repeating key. GetApp decodes both arrays and yields an app entity only when both values are
 * non-blank.
 */
using System.Linq;
using System.Text;
using CYRINO.Contracts.Entities;

namespace CYRINO.Contracts.Helpers;

public static class CtraderBuiltInAppHelpers
{
    public static byte[] Obfuscate(string value, byte[] key) =>
        Xor(Encoding.UTF8.GetBytes(value), key);

    public static string Deobfuscate(byte[] data, byte[] key)
    {
        // Empty data or an empty key yields an empty string, which makes GetApp return null.
        if (data.Length == 0 || key.Length == 0)
        {
            return string.Empty;
        }

        return Encoding.UTF8.GetString(Xor(data, key));
    }

    public static CtraderAppEntity? GetApp(byte[] clientId, byte[] clientSecret, byte[] key)
    {
        var clientIdText = Deobfuscate(clientId, key);
        var clientSecretText = Deobfuscate(clientSecret, key);
        if (string.IsNullOrWhiteSpace(clientIdText) ||
            string.IsNullOrWhiteSpace(clientSecretText))
        {
            return null;
        }

        return new()
        {
            ClientId = clientIdText,
            ClientSecret = clientSecretText,
            RedirectPort = 5389
        };
    }

    private static byte[] Xor(byte[] data, byte[] key)
    {
        // With an empty key the bytes come back as an unchanged copy.
        if (key.Length == 0)
        {
            return data.ToArray();
        }

        var result = new byte[data.Length];
        for (var i = 0; i < data.Length; i++)
        {
            // The key repeats: with a key of length 3, byte 4 uses key[1].
            result[i] = (byte)(data[i] ^ key[i % key.Length]);
        }

        return result;
    }
}
