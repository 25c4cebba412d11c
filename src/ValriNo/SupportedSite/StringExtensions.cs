/*
 * Tries each pattern in order and returns the first match: the whole match when no group name is
 * given, otherwise that named group. Returns null when no pattern matches.
 */
using System.Text.RegularExpressions;

namespace ValriNo.SupportedSite
{
    public static class StringExtensions
    {
        public static string SearchRegex(this string input, string groupName = null, params string[] regexes)
        {
            foreach (var regex in regexes)
            {
                var m = new Regex(regex).Match(input);
                if (m.Success)
                {
                    // Once a pattern matches, later patterns are not tried, even if the named
                    // group is absent there and yields an empty string.
                    if (string.IsNullOrEmpty(groupName))
                        return m.Value;
                    else
                        return m.Groups[groupName].Value;
                }
            }

            return null;
        }
    }
}
