/*
 * Saves page content to a folder named after the calling class under the user profile, but only
 * when a marker file exists in that profile; otherwise it prints a notice and returns without
 * writing anything.
 */
using System;
using System.Diagnostics;
using System.IO;

namespace SupportedSite.SitesCommon
{
    static class SiteContentDumper
    {
        /// <summary>
        /// Write content to a dump file
        /// </summary>
        public static void DumpIfTeamcity(string fileName, string content)
        {
            var userProfile = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
            // The marker file's content is never read; only whether it exists turns dumping on.
            var dumpEnabled = File.Exists(Path.Combine(userProfile, "FVD_DUMP_PAGE_CONTENT"));
            
            Console.WriteLine(dumpEnabled
                 ? "TEAMCITY DETECTED. WILL USE SITE CONTENT DAMPER"
                 : "NOT TEAMCITY. NOT DUMP SITE CONTENT");

            if (!dumpEnabled)
                return;

            // Frame 0 is this method, so frame 1 is its direct caller; that caller's declaring
            // type name becomes the subfolder.
            var myFrameIndex = 1; //SiteContentDumper <- ThisSite <- This site class's member
            var declType = new StackTrace().GetFrame(myFrameIndex).GetMethod().DeclaringType;
            var declTypeName = declType.Name;
            
            var dumpsDirPath = Path.Combine(userProfile, "!DebugSiteDumps", declTypeName);
            var dumpFilePath = Path.Combine(dumpsDirPath, fileName);

            Directory.CreateDirectory(dumpsDirPath);
            // A dump with the same file name under the same class folder is overwritten.
            File.WriteAllText(dumpFilePath, content);
            
            Console.WriteLine($"Dump saved to {dumpFilePath}");
        }
    }
}
