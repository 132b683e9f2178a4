using System.Security.Cryptography;
using System.Text;

/// <summary>
/// Random names and hashes. The project's cipher is not part of this build (the owner's rule on
/// hidden strings): Encrypt and Decrypt apply none and return the text as it is, so nothing is
/// decoded.
/// </summary>
public static class Cryptor
{
    private const string Alphabet = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789";

    // Recorded for the cipher, which this build does not hold.
    private static bool s_isVR;

    public static void SetIsVR(bool isVR)
    {
        s_isVR = isVR;
    }

    public static string Encrypt(string text)
    {
        return text;
    }

    public static string Decrypt(string text)
    {
        return text;
    }

    /// <summary>
    /// length letters and digits from a cryptographic source, e.g. "q3ZL0xT9aB7cK2mW" for 16.
    /// </summary>
    public static string GetRandomString(int length)
    {
        StringBuilder text = new StringBuilder(length);
        for (int i = 0; i < length; i++)
        {
            text.Append(Alphabet[RandomNumberGenerator.GetInt32(Alphabet.Length)]);
        }
        return text.ToString();
    }

    /// <summary>
    /// SHA-256 of the UTF-8 text as 64 lowercase hex digits, safe as a folder name.
    /// </summary>
    public static string Hash(string text)
    {
        using (SHA256 sha = SHA256.Create())
        {
            StringBuilder hex = new StringBuilder(64);
            foreach (byte b in sha.ComputeHash(Encoding.UTF8.GetBytes(text)))
            {
                hex.Append(b.ToString("x2"));
            }
            return hex.ToString();
        }
    }
}
