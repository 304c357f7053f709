using System;
using System.Text;

namespace mibeRio.commonClass
{
    /// <summary>
    /// RC4 for the web auto-login key. Key and data are UTF-8 text, or hex when the flag says so;
    /// the result is lower-case hex, so it can stand in a URL. RC4 is its own inverse: running the
    /// hex result again with isDataHex reads the text back (as hex of its UTF-8 bytes).
    /// </summary>
    public static class RC4
    {
        public static string Encrypt(string key, string data, bool isKeyHex)
        {
            return EncryptIt(key, data, isKeyHex, false);
        }

        public static string EncryptIt(string key, string data, bool isKeyHex, bool isDataHex)
        {
            byte[] k = isKeyHex ? Convert.FromHexString(key) : Encoding.UTF8.GetBytes(key);
            byte[] d = isDataHex ? Convert.FromHexString(data) : Encoding.UTF8.GetBytes(data);
            byte[] s = new byte[256];
            for (int i = 0; i < 256; i++)
            {
                s[i] = (byte)i;
            }
            for (int i = 0, j = 0; i < 256; i++)
            {
                j = (j + s[i] + k[i % k.Length]) & 255;
                byte t = s[i];
                s[i] = s[j];
                s[j] = t;
            }
            byte[] output = new byte[d.Length];
            for (int n = 0, i = 0, j = 0; n < d.Length; n++)
            {
                i = (i + 1) & 255;
                j = (j + s[i]) & 255;
                byte t = s[i];
                s[i] = s[j];
                s[j] = t;
                output[n] = (byte)(d[n] ^ s[(s[i] + s[j]) & 255]);
            }
            return Convert.ToHexString(output).ToLowerInvariant();
        }
    }
}
