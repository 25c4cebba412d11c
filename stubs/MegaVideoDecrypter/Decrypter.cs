// Stand-in for the MegaVideoDecrypter library, which is not available here: MegaVideo's published
// link algorithm, which turns the un, k1 and k2 of the videolink XML into the file key.
using System.Text;

namespace MegaVideoDecrypter
{
    public class Decrypter
    {
        /// <summary>
        /// The 32 hex digits of un, as 128 bits, shuffled and flipped by the number series that k1
        /// and k2 seed; the result is 32 hex digits again.
        /// </summary>
        public string decrypt(string un, int k1, int k2)
        {
            int[] bits = new int[128];
            for (int i = 0; i < 128; i++)
            {
                bits[i] = (System.Convert.ToInt32(un.Substring(i / 4, 1), 16) >> (3 - i % 4)) & 1;
            }

            int[] numbers = new int[384];
            for (int i = 0; i < 384; i++)
            {
                k1 = (k1 * 11 + 77213) % 81371;
                k2 = (k2 * 17 + 92717) % 192811;
                numbers[i] = (k1 + k2) % 128;
            }

            for (int i = 256; i >= 0; i--)
            {
                int swap = bits[numbers[i]];
                bits[numbers[i]] = bits[i % 128];
                bits[i % 128] = swap;
            }
            for (int i = 0; i < 128; i++)
            {
                bits[i] ^= numbers[i + 256] & 1;
            }

            StringBuilder key = new StringBuilder(32);
            for (int i = 0; i < 128; i += 4)
            {
                key.Append((bits[i] * 8 + bits[i + 1] * 4 + bits[i + 2] * 2 + bits[i + 3]).ToString("x"));
            }
            return key.ToString();
        }
    }
}
