/*
 * Computes MD5 digests of UTF-8 text in two forms. md5 returns the 16 digest bytes as 32 lowercase
 * hex characters. md5Base32 reads the digest as a bit stream in 5-bit groups and maps each group
 * through a 32-character table, which is built on first use.
 */
namespace pelriVio.UtilsMirror.General.Cryptography
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Security.Cryptography;
    using System.Text;

    public class Hashing
    {
        private static Dictionary<int, char> CharsetBase32;
        /// <summary>
        /// Generates MD5 hashcode for some text.
        /// </summary>
        /// <param name="sInput">Content of the hash</param>
        /// <returns>Generated hash</returns>
        public static string md5(string sInput)
        {
            string sHash = "";

            using (MD5 md5Hash = MD5.Create())
            {
                byte[] data = md5Hash.ComputeHash(Encoding.UTF8.GetBytes(sInput));

                // An MD5 digest is always 16 bytes, and "x2" writes each byte as two lowercase hex
                // digits, so 0x0A becomes "0a".
                for (int i = 0; i < 16; i++)
                {
                    sHash += data[i].ToString("x2");
                }
            }

            if (sHash.Length < 32)
            {
                return "";
            }

            return sHash;
        }

        /// <summary>
        /// Generates a Base32 MD5 hash of the input. This is an experimental function.
        /// </summary>
        public static string md5Base32(string sInput, int stringLength)
        {
            if (CharsetBase32 == null)
            {
                initCharsetBase32();
            }

            string result = "";
            byte[] hashBytes = null;

            using (MD5 md5Hash = MD5.Create())
            {
                hashBytes = md5Hash.ComputeHash(Encoding.UTF8.GetBytes(sInput));
            }

            // BitArray takes bits from each byte least significant bit first, so bit 0 is the
            // lowest bit of the first digest byte.
            BitArray bits = new BitArray(hashBytes);
            // The 128 digest bits allow at most 21 characters; a larger stringLength gives "".
            if (bits.Length < 6 * stringLength)
            {
                return "";
            }

            int stepLength = 5;
            for (int i = 0; i < stringLength; i++)
            {
                int charValue = 0;
                for (int j = 0; j < stepLength; j++)
                {
                    // Each group of 5 bits is read with its first bit as the most significant. For
                    // example, bits 1,0,0,0,0 give 16, which maps to 'g'.
                    charValue += (bits[i * stepLength + j] ? 1 : 0) * (int)Math.Pow(2, stepLength - 1 - j);
                }
                result += CharsetBase32[charValue];
            }

            return result;
        }

        /// <summary>
        /// Maps 0–9 to '0'–'9' and 10–31 to 'a'–'v'.
        /// </summary>
        private static void initCharsetBase32()
        {
            CharsetBase32 = new Dictionary<int, char>();
            CharsetBase32[0] = '0'; CharsetBase32[1] = '1'; CharsetBase32[2] = '2'; CharsetBase32[3] = '3'; CharsetBase32[4] = '4'; CharsetBase32[5] = '5'; CharsetBase32[6] = '6'; CharsetBase32[7] = '7'; CharsetBase32[8] = '8'; CharsetBase32[9] = '9'; CharsetBase32[10] = 'a'; CharsetBase32[11] = 'b'; CharsetBase32[12] = 'c'; CharsetBase32[13] = 'd'; CharsetBase32[14] = 'e'; CharsetBase32[15] = 'f'; CharsetBase32[16] = 'g'; CharsetBase32[17] = 'h'; CharsetBase32[18] = 'i'; CharsetBase32[19] = 'j'; CharsetBase32[20] = 'k'; CharsetBase32[21] = 'l'; CharsetBase32[22] = 'm'; CharsetBase32[23] = 'n'; CharsetBase32[24] = 'o'; CharsetBase32[25] = 'p'; CharsetBase32[26] = 'q'; CharsetBase32[27] = 'r'; CharsetBase32[28] = 's'; CharsetBase32[29] = 't'; CharsetBase32[30] = 'u'; CharsetBase32[31] = 'v';
        }
    }
}
