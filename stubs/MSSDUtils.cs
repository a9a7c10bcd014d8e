// Small working replacement of the MSSDUtils framework library: the text, conversion and decryption
// helpers that the adapter calls.
using System;
using System.Globalization;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace MSSDUtils
{
    public static class cStrings
    {
        public const char sMSSSEPACL = '|';
        public const char sMSSETX = (char)3;

        public static string sysLeft(string s, int iLength)
        {
            return s.Substring(0, Math.Max(0, Math.Min(iLength, s.Length)));
        }

        public static string sysRight(string s, int iLength)
        {
            return s.Substring(s.Length - Math.Max(0, Math.Min(iLength, s.Length)));
        }

        // iStart counts from 0.
        public static string sysMiddle(string s, int iStart)
        {
            return iStart >= s.Length ? "" : s.Substring(iStart);
        }

        public static string sysMiddle(string s, int iStart, int iLength)
        {
            return sysLeft(sysMiddle(s, iStart), iLength);
        }

        // The n-th piece of s, counted from 1; "" past the last.
        public static string sysExtractString(string s, int n, string sSep)
        {
            string[] aPartes = s.Split(new[] { sSep }, StringSplitOptions.None);
            return n >= 1 && n <= aPartes.Length ? aPartes[n - 1] : "";
        }

        public static string sysExtractString(string s, int n, char cSep)
        {
            return sysExtractString(s, n, cSep.ToString());
        }
    }

    public static class cConversions
    {
        public static DateTime sysMSSDateToDateTime(string s)
        {
            return DateTime.ParseExact(s, "yyyyMMdd", CultureInfo.InvariantCulture);
        }

        public static DateTime sysMSSDateTimeToDateTime(string s)
        {
            return DateTime.ParseExact(s, "yyyyMMddHHmmss", CultureInfo.InvariantCulture);
        }

        public static int sysStringToInt(string s)
        {
            return s == "" ? 0 : int.Parse(s, CultureInfo.InvariantCulture);
        }

        public static double sysStringToDouble(string s)
        {
            return s == "" ? 0 : double.Parse(s, CultureInfo.InvariantCulture);
        }

        public static decimal sysStringToDecimal(string s)
        {
            return s == "" ? 0 : decimal.Parse(s, CultureInfo.InvariantCulture);
        }
    }

    public static class cEncryption
    {
        // AES-256-CBC, PKCS7; key and IV from PBKDF2-HMAC-SHA1 (1000 iterations) of sPassword salted with sKey.
        public static bool Decrypt_MSS(string sText, string sPassword, string sKey, out string sResult, out string sMsg)
        {
            sResult = "";
            sMsg = "";
            try
            {
                using (Rfc2898DeriveBytes objPbkdf2 = new Rfc2898DeriveBytes(sPassword, Encoding.UTF8.GetBytes(sKey), 1000))
                using (Aes objAes = Aes.Create())
                {
                    objAes.Key = objPbkdf2.GetBytes(32);
                    objAes.IV = objPbkdf2.GetBytes(16);
                    byte[] aCifra = Convert.FromBase64String(sText);
                    using (ICryptoTransform objDecifra = objAes.CreateDecryptor())
                        sResult = Encoding.UTF8.GetString(objDecifra.TransformFinalBlock(aCifra, 0, aCifra.Length));
                }
            }
            catch (Exception ex)
            {
                sMsg = "Decrypt_MSS : " + ex.Message;
            }
            return sMsg == "";
        }
    }
}
