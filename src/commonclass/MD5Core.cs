using System;
using System.Security.Cryptography;
using System.Text;

namespace mibeRio.commonClass
{
    /// <summary>
    /// MD5 of a string, as upper-case hex.
    /// </summary>
    public static class MD5Core
    {
        public static string GetHashString(string input)
        {
            using (MD5 md5 = MD5.Create())
            {
                return Convert.ToHexString(md5.ComputeHash(Encoding.UTF8.GetBytes(input)));
            }
        }
    }
}
