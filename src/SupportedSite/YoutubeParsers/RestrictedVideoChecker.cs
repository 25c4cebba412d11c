namespace SupportedSite.YoutubeParsers
{
    #region

    using System;

    using ValriNo.SupportedSite.Instagram.Common;

    #endregion

    /// <summary>
    /// Part of "YoutubeParsers" namespace, that consists classes, that implements youtube parser functions.<br/> The class that provides a strict interface to check if the video is restricted.
    /// </summary>
    public class RestrictedVideoChecker : IRestrictedVideoChecker
    {
        /// <summary>
        /// Return if the <paramref name="content"/> is restricted, i.e. the video is restricted.
        /// </summary>
        /// <param name="content">definitely, the content, which needs to be checked</param>
        public bool IsAgeRestricted(string content)
        {
            // Null or empty content counts as unrestricted. Otherwise this is a plain substring
            // test for the age-restriction meta property.
            return !String.IsNullOrEmpty(content) && content.Contains(@"og:restrictions:age");
        }
    }
}
