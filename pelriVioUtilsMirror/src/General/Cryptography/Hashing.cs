/*
 * Hashes a string's UTF-8 bytes with MD5. md5 returns the digest as 32 lowercase hex digits, and
 * md5Base32 returns a shorter string of 5-bit symbols. md5Base32 reads the 128 digest bits in
 * order, five bits per output character, and maps each 5-bit value through a shared 32-entry table
 * of digits and the letters a to v. That table is built on the first md5Base32 call and is the
 * only state the class keeps.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Security.Cryptography;

namespace pelriVio.UtilsMirror.General.Cryptography
{
    public class Hashing
    {
        private static Dictionary<int, char> CharsetBase32;
        private static readonly object charsetLock = new object();
        public static string md5(string sInput)
        {
            string sHash = "";
            using (System.Security.Cryptography.MD5 md5Hash = System.Security.Cryptography.MD5.Create())
            {
                byte[] hash = md5Hash.ComputeHash(Encoding.UTF8.GetBytes(sInput));

                // Loop through each byte of the hashed data
                for (int i = 0; i < 16; i++)
                {
                    // Each byte becomes two lowercase hex digits with a leading zero, so byte 0x0A
                    // adds "0a" and the 16 bytes give 32 characters.
                    sHash += hash[i].ToString("x2");
                }
            }

            if (sHash.Length < 32)
            {   
                return "";
            }

            return sHash;
        }
        public static string md5Base32(string sInput, int stringLength)
        {
            // The table is filled lazily on first use, under a lock so that no thread sees it half
            // filled.
            lock (charsetLock)
                if (CharsetBase32 == null)
                    initCharsetBase32();

            string sHash = "";
            byte[] hashByteArray = null;
            using (System.Security.Cryptography.MD5 md5Hash = System.Security.Cryptography.MD5.Create())
            {
                hashByteArray = md5Hash.ComputeHash(Encoding.UTF8.GetBytes(sInput));
            }

            // BitArray takes the bits of each byte from least to most significant, so index 0 is
            // the lowest bit of the first digest byte.
            System.Collections.BitArray bitArray = new System.Collections.BitArray(hashByteArray);

            // Each character takes 5 bits, so at most 25 characters are produced; more gives "".
            if(bitArray.Length < 5 * stringLength)
            {
                return "";
            }

            //== Compute a 5-bit-number from 5-bits-data from several times from the 128-bit hash
            int iStep_bits = 5;
            int iStrlen = stringLength;
            // A zero or negative stringLength skips the loop and returns "". For character i, bits
            // i*5 to i*5+4 are used: if bit 0 is set and bits 1 to 4 are clear, character 0 is
            // value 16, which maps to 'g'.
            for (int i=0; i<iStrlen; i++)
            {
                int iCompressedNumber = 0;
                //Loop within iStep_bits..such as 5 bit for Base-32-Hash
                for (int j = 0; j < iStep_bits; j++)
                {
                    //Add 2^(iStep_bits-1-j) to iteration result, depending on the value of the bit
                    iCompressedNumber 
                        += (bitArray[i * iStep_bits + j] ? 1 : 0)
                            * (int)Math.Pow(2, iStep_bits - 1 - j);
                }
                sHash += CharsetBase32[iCompressedNumber].ToString();
            }

            return sHash;

        }

        /// <summary>
        /// Maps 0 to 9 onto the digits and 10 to 31 onto the letters a to v, which covers every
        /// value a 5-bit group can take.
        /// </summary>
        private static void initCharsetBase32()
        {
            CharsetBase32 = new Dictionary<int, char>();
            CharsetBase32[0] = '0';
            CharsetBase32[1] = '1';
            CharsetBase32[2] = '2';
            CharsetBase32[3] = '3';
            CharsetBase32[4] = '4';
            CharsetBase32[5] = '5';
            CharsetBase32[6] = '6';
            CharsetBase32[7] = '7';
            CharsetBase32[8] = '8';
            CharsetBase32[9] = '9';
            CharsetBase32[10] = 'a';
            CharsetBase32[11] = 'b';
            CharsetBase32[12] = 'c';
            CharsetBase32[13] = 'd';
            CharsetBase32[14] = 'e';
            CharsetBase32[15] = 'f';
            CharsetBase32[16] = 'g';
            CharsetBase32[17] = 'h';
            CharsetBase32[18] = 'i';
            CharsetBase32[19] = 'j';
            CharsetBase32[20] = 'k';
            CharsetBase32[21] = 'l';
            CharsetBase32[22] = 'm';
            CharsetBase32[23] = 'n';
            CharsetBase32[24] = 'o';
            CharsetBase32[25] = 'p';
            CharsetBase32[26] = 'q';
            CharsetBase32[27] = 'r';
            CharsetBase32[28] = 's';
            CharsetBase32[29] = 't';
            CharsetBase32[30] = 'u';
            CharsetBase32[31] = 'v';
        }
    }
}
