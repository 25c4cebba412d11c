using System;

namespace ValriNo.SupportedSite
{
    /// <summary>
    /// A page that could not be parsed; Error tells why.
    /// </summary>
    public class ParserException : Exception
    {
        public uint Error { get; set; }

        public ParserException()
        {
        }

        public ParserException(string message) : base(message)
        {
        }
    }

    public static class ParserError
    {
        public const uint InvalidPage = 100;
        public const uint InvalidRequest = 101;
        public const uint ContentIsAgeRestricted = 102;
    }
}
