// Stand-in for the Toolbox library's DecipherExtractor, which is not available here: finds the
// signature timestamp and the player script's address in a watch page, and the signature-decipher
// code (the function that splits the signature, reorders it through a helper object and joins it
// again, with that helper object) in a player script.
using System;
using System.Text.RegularExpressions;

namespace Toolbox.DecipherExtractor
{
    public static class DecipherExtractor
    {
        public static string ExctractTimestamp(string javascript)
        {
            return Find(javascript, @"(?:signatureTimestamp|""?sts""?|""STS"")\s*[:=]\s*(\d+)", "signature timestamp");
        }

        /// <summary>
        /// The absolute address of the player script the page names.
        /// </summary>
        public static string ExtractBaseJsPlayerUrl(string pageData)
        {
            string url = Find(pageData, @"""(?:jsUrl|PLAYER_JS_URL)""\s*:\s*""([^""]+?base\.js)""", "player script address").Replace("\\/", "/");
            return url.StartsWith("//") ? "https:" + url : url.StartsWith("/") ? "https://www.youtube.com" + url : url;
        }

        /// <summary>
        /// JavaScript whose value is the decipher function, its helper object inside it.
        /// </summary>
        public static string ExtractScript(string javascript)
        {
            Match function = Regex.Match(javascript, @"[\w$]+\s*=\s*(function\(\s*(\w+)\s*\)\s*\{\s*\2\s*=\s*\2\.split\(\s*""""\s*\)(.+?)return\s+\2\.join\(\s*""""\s*\)\s*\})", RegexOptions.Singleline);
            if (!function.Success)
            {
                throw new InvalidOperationException("no signature-decipher function found");
            }
            string helperName = Find(function.Groups[3].Value, @"([\w$]+)\.[\w$]+\(\s*" + function.Groups[2].Value + @"\b", "decipher helper object");
            string helper = Find(javascript, @"(var\s+" + Regex.Escape(helperName) + @"\s*=\s*\{.+?\}\s*\};)", "decipher helper object", RegexOptions.Singleline);
            return "(function(){" + helper + "return " + function.Groups[1].Value + ";})()";
        }

        private static string Find(string text, string pattern, string what, RegexOptions options = RegexOptions.None)
        {
            Match match = Regex.Match(text ?? string.Empty, pattern, options);
            if (!match.Success)
            {
                throw new InvalidOperationException("no " + what + " found");
            }
            return match.Groups[1].Value;
        }
    }
}
