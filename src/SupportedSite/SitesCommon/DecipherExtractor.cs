/*
 * Forwards each call unchanged to the same-named method of
 * Toolbox.DecipherExtractor.DecipherExtractor, adding no logic of its own.
 */
namespace SupportedSite.SitesCommon
{
    public static class DecipherExtractor
    {
        /// <summary>
        /// Callers use this exact spelling, which matches the target method.
        /// </summary>
        public static string ExctractTimestamp(string javascript)
            => Toolbox.DecipherExtractor.DecipherExtractor.ExctractTimestamp(javascript);

        public static string ExtractScript(string javascript)
            => Toolbox.DecipherExtractor.DecipherExtractor.ExtractScript(javascript);

        /// <summary>
        /// Takes page data, not the player script the other two methods take.
        /// </summary>
        public static string ExtractBaseJsPlayerUrl(string pageData)
            => Toolbox.DecipherExtractor.DecipherExtractor.ExtractBaseJsPlayerUrl(pageData);
    }
}
