/*
 * Turns parsing-issue reports into event-args objects and passes each one to a callback supplied
 * at construction. Every call to SendDiagnosticInfo builds one such object from its three
 * arguments.
 */
using System;
using SplitTesting;
using SplitTesting.Tests;
using YoutubeContentsExtractor.Interfaces;

namespace ValriNo.SupportedSite
{
    [ShouldBeRemovedWithExperiment(typeof(YouTubeParsingLibraryUsageSplitTest))]
    public class ExternalYouTubeParserAnalyticsSender : IParsingIssuesAnalyticsSender
    {
        private readonly Action<YoutubeIssuesEventArgs> _notifyAction;

        /// <summary>
        /// The callback is stored without a null check, so a null callback is accepted here.
        /// </summary>
        public ExternalYouTubeParserAnalyticsSender(
            Action<YoutubeIssuesEventArgs> notifyAction)
        {
            _notifyAction = notifyAction;
        }

        public void SendDiagnosticInfo(
            object sender, YoutubeIssueTypes issueType, string message)
        {
            var info = new YoutubeIssuesEventArgs
            {
                Sender = sender,
                Type = issueType,
                Message = message
            };

            // The null-conditional invoke makes a sender built with a null callback drop each
            // report instead of throwing.
            _notifyAction?.Invoke(info);
        }

        #region Nested classes

        /// <summary>
        /// A new instance is made for each report, so the callback can keep it.
        /// </summary>
        public class YoutubeIssuesEventArgs : EventArgs
        {
            public object Sender { get; set; }
            public YoutubeIssueTypes Type { get; set; }
            public string Message { get; set; }
        }

        #endregion
    }
}
