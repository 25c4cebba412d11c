/*
 * Wraps a status string and an optional reason, neither ever null, and answers fixed questions
 * about them by exact, case-sensitive comparison.
 */
namespace SupportedSite.YoutubeParsers.Models
{
    public class PlayabilityStatus
    {
        public string Value { get; } = string.Empty;

        public string Reason { get; } = string.Empty;

        public PlayabilityStatus(string status)
        {
            Value = status ?? string.Empty;
        }

        public PlayabilityStatus(string status, string reason) : this(status)
        {
            Reason = reason ?? string.Empty;
        }

        public bool IsOk => Value.Equals("OK");

        public bool IsUnplayable => Value.Equals("UNPLAYABLE");

        public bool IsError => Value.Equals("ERROR");

        public bool IsLoginRequired => Value.Equals("LOGIN_REQUIRED");

        public bool IsLiveStreamOffline => Value.Equals("LIVE_STREAM_OFFLINE");

        public bool IsVideoNotAvailableContent => Value.Equals("VIDEO_NOT_AVAILABLE_CONTENT");

        /// <summary>
        /// Both parts must hold: the status is UNPLAYABLE and the reason contains that phrase,
        /// matched case-sensitively.
        /// </summary>
        public bool IsNotAvailableInThisCountry => IsUnplayable && Reason.Contains("in your country");

        /// <summary>
        /// True when built from null or empty, which the extractor uses to mean no status could be
        /// read.
        /// </summary>
        public bool IsUnknown => string.IsNullOrEmpty(Value);
    }
}
