using System;

namespace Common.Extensions
{
    public static class UriExtensions
    {
        /// <summary>
        /// The address as written, its path not compacted further: .NET keeps trailing dots and
        /// escaped characters in a path as they are, so the address itself is the answer.
        /// </summary>
        public static Uri GetFreeCanonicalizeUri(this Uri uri)
        {
            return new Uri(uri.OriginalString, UriKind.Absolute);
        }
    }
}
