/*
 * Converts between UTF-16 text and a string whose characters each hold one UTF-8 byte value,
 * covering only the one-, two- and three-byte forms. `Encode` expands each UTF-16 code unit into
 * one to three byte characters, and `Decode` reads the lead byte to decide how many bytes to
 * combine. The `FromCharCode` overloads build the output pieces.
 */
using System;
using System.Text;

namespace SupportedSite.SitesCommon
{
    class Utf8
    {
        /// <summary>
        /// Casts each code straight to `char` with no range check, so callers must pass values that
        /// are already valid code units.
        /// </summary>
        public static String FromCharCode(int charCode)
        {
            var result = new StringBuilder(1);
            result.Append((char)charCode);
            return result.ToString();
        }
        public static String FromCharCode(int c1, int c2)
        {
            var result = new StringBuilder(2);
            result.Append((char)c1);
            result.Append((char)c2);
            return result.ToString();
        }
        public static String FromCharCode(int c1, int c2, int c3)
        {
            var result = new StringBuilder(3);
            result.Append((char)c1);
            result.Append((char)c2);
            result.Append((char)c3);
            return result.ToString();
        }
        public static String FromCharCode(int c1, int c2, int c3, int c4)
        {
            var result = new StringBuilder(3);
            result.Append((char)c1);
            result.Append((char)c2);
            result.Append((char)c3);
            result.Append((char)c4);
            return result.ToString();
        }

        public static String Encode(String text)
        {
            String result = "";

            for (int i = 0; i < text.Length; i++)
            {
                int c = ArrayEx.CharCodeAt(text, i);

                if (c < 128)
                {
                    result += FromCharCode(c);
                }
                else if (c > 127 && c < 2048)
                {
                    result += FromCharCode((c >> 6) | 192);
                    result += FromCharCode((c & 63) | 128);
                }
                else
                {
                    // Every code unit from 2048 up, including each half of a surrogate pair, is
                    // written as three bytes.
                    result += FromCharCode((c >> 12) | 224);
                    result += FromCharCode(((c >> 6) & 63) | 128);
                    result += FromCharCode((c & 63) | 128);
                }
            }
            return result;

        }
        public static String Decode(String text)
        {
            String result = "";
            var i = 0;

            while (i < text.Length)
            {
                int c = ArrayEx.CharCodeAt(text, i);

                if (c < 128)
                {
                    result += FromCharCode(c);
                    i++;
                }
                else
                {
                    int c2;
                    // A lead byte from 192 to 223 starts a two-byte form; for example, 195 and 169
                    // give (3 << 6) | 41 = 233.
                    if (c > 191 && c < 224)
                    {
                        c2 = ArrayEx.CharCodeAt(text, i + 1);
                        result += FromCharCode(((c & 31) << 6) | (c2 & 63));
                        i += 2;
                    }
                    else
                    {
                        // Any other non-ASCII lead byte, including continuation bytes from 128 to
                        // 191, is treated as three-byte, with missing trailing bytes read as 0.
                        c2 = (text.Length > (i + 1)) ? ArrayEx.CharCodeAt(text, i + 1) : 0;
                        int c3 = (text.Length > (i + 2)) ? ArrayEx.CharCodeAt(text, i + 2) : 0;

                        result += FromCharCode(((c & 15) << 12) | ((c2 & 63) << 6) | (c3 & 63));
                        i += 3;
                    }
                }
            }
            return result;
        }
    }
}
