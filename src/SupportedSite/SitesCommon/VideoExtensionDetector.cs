/*
 * Decides whether a file name denotes a video by taking its extension and checking it against a
 * fixed list of dotted, lowercase extensions; nothing is stored, so calls can come in any order.
 */
namespace SupportedSite.SitesCommon
{
    using System.IO;

    public static class VideoExtensionDetector
    {
        /// <summary>
        /// Only the last extension counts, so "clip.tar.mp4" gives ".mp4" and true, while a name
        /// without an extension yields an empty string and false.
        /// </summary>
        public static bool IsVideoFile(string fileName)
        {
            string extension = Path.GetExtension(fileName);
            return VideoExtensionDetector.IsVideoExtension(extension);
        }

        private static bool IsVideoExtension(string extension)
        {
            // The == comparison is case-sensitive and ordinal, so ".MP4" from "CLIP.MP4" matches
            // nothing and returns false; a null extension also returns false.
            return ".m4p" == extension
                || ".m4v" == extension
                || ".mpg" == extension
                || ".mp2" == extension
                || ".mpeg" == extension
                || ".mpe" == extension
                || ".mpv" == extension
                || ".m2v" == extension
                || ".ogg" == extension
                || ".mov" == extension
                || ".qt" == extension
                || ".yuv" == extension
                || ".rm" == extension
                || ".rmvb" == extension
                || ".asf" == extension
                || ".mp4" == extension
                || ".3gp" == extension
                || ".3g2" == extension
                || ".avi" == extension
                || ".wmv" == extension
                || ".f4v" == extension
                || ".flv" == extension
                || ".f4p" == extension
                || ".f4a" == extension
                || ".f4b" == extension
                || ".svi" == extension
                || ".roq" == extension
                || ".nsv" == extension
                || ".vob" == extension
                || ".ogv" == extension
                || ".drc" == extension
                || ".mxf" == extension
                || ".webm" == extension
                || ".mkv" == extension
                ; 
        }
    }
}
