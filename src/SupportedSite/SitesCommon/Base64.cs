/*
 * Converts strings to and from Base64 using the table in `_code`, optionally passing text through
 * `Utf8` first. `Encode` pads the input with NUL characters to a multiple of three, turns each
 * three-character group into four table characters, then overwrites the tail with '='. `Decode`
 * reverses this four characters at a time and uses the padding markers to trim the final group.
 */
using System;
using System.Linq;

namespace SupportedSite.SitesCommon
{
    class Base64
    {
        /// <summary>
        /// Base64 字元列 (Base64 translation table)
        /// </summary>
        const string _code = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789+/=";
        /// <summary>
        /// Base64 編碼
        /// </summary>
        /// <param name="str">資料</param>
        /// <param name="utf8Encode">是否要做 Utf8 編碼</param>
        public static String Encode(String str, Boolean utf8Encode = false)
        {
            String result = null;
            String base64 = "";

            var textStr = utf8Encode ? Utf8.Encode(str) : str;
            var resultArray = new String[textStr.Length];

            // Counts the characters past the last full group of three; for example, a 2-character
            // input gives lp = 2.
            int lp = textStr.Length % 3;

            if ((lp) > 0)
            {
                // With lp = 2 the loop runs once, adding one '=' and one NUL; with lp = 1 it runs
                // twice.
                while (lp++ < 3)
                {
                    base64 += "=";
                    textStr += "\0";
                }
            }
            int i = 0;
            for (; i < textStr.Length; i += 3)
            {
                int cc1 = ArrayEx.CharCodeAt(textStr, i);
                int cc2 = ArrayEx.CharCodeAt(textStr, i + 1);
                int cc3 = ArrayEx.CharCodeAt(textStr, i + 2);
                // Each character must fit in 8 bits so that the three codes form one 24-bit value,
                // which is then split into four 6-bit table indexes.
                int enc = (cc1 << 16) | (cc2 << 8) | cc3;
                int enc1 = (enc >> 18) & 63;
                int enc2 = (enc >> 12) & 63;
                int enc3 = (enc >> 6) & 63;
                int enc4 = enc & 63;

                resultArray[i / 3] = new String(new[] { ArrayEx.CharAt(_code, enc1), ArrayEx.CharAt(_code, enc2),
                                    ArrayEx.CharAt(_code, enc3), ArrayEx.CharAt(_code, enc4) });
            }
            result = ArrayEx.Join<string>(resultArray, "");
            // Replaces the characters produced from the NUL padding with the same number of '='
            // signs.
            result = ArrayEx.Slice(result, 0, result.Length - base64.Length) + base64;

            return result;
        }

        /// <summary>
        /// Base64 解碼
        /// </summary>
        /// <param name="str">資料</param>
        /// <param name="utf8Decode">是否要做 Utf8 解碼</param>
        public static String Decode(String str, Boolean utf8Decode = false)
        {
            var textStr = utf8Decode ? Utf8.Decode(str) : str;
            var resultArray = new String[textStr.Length];
            for (int i = 0; i < textStr.Length; i += 4)
            {
                int enc1 = ArrayEx.IndexOf(_code, ArrayEx.CharAt(textStr, i));
                int enc2 = ArrayEx.IndexOf(_code, textStr.Length > i + 1 ? ArrayEx.CharAt(textStr, i + 1) : '\0');
                int enc3 = ArrayEx.IndexOf(_code, textStr.Length > i + 2 ? ArrayEx.CharAt(textStr, i + 2) : '\0');
                int enc4 = ArrayEx.IndexOf(_code, textStr.Length > i + 3 ? ArrayEx.CharAt(textStr, i + 3) : '\0');
                // Reassembles the 24-bit value from four 6-bit indexes and splits it back into
                // three 8-bit codes.
                int chr = (enc1 << 18) | (enc2 << 12) | (enc3 << 6) | enc4; 
                int val1 = (chr >> 16) & 255;
                int val2 = (chr >> 8) & 255;
                int val3 = chr & 255;

                resultArray[i / 4] = Utf8.FromCharCode(val1, val2, val3);
                // The `enc3` check runs last so that "==" keeps only one character; for example,
                // "YQ==" gives val1 = 97, which is 'a'.
                if (enc4 == 64)
                {
                    resultArray[i / 4] = Utf8.FromCharCode(val1, val2);
                }
                if (enc3 == 64)
                {
                    resultArray[i / 4] = Utf8.FromCharCode(val1);
                }
            }
            string result = ArrayEx.Join<string>(resultArray, "");
            if (utf8Decode == false)
            {
                return result;
            }

            return Utf8.Decode(result);
        }
    }
}
