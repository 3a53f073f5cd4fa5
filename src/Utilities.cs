using System;
using System.IO;
using System.Text.RegularExpressions;

namespace QuickRenamer
{
    static class Utilities
    {
        // Check this regex friend before adding to a file format pattern String!!!
        public const string PATTERN_EXECUTABLE_FILE_WIN = @"\.(exe|sys|com)$";

        /// <summary>
        /// Check if a FileInfo object is an executable file
        /// </summary>
        /// <param name="fileInfo">File info to check</param>
        /// <returns>Whether FileInfo isExecutableFile</returns>
        public static bool ExecutableFile(this FileInfo fileInfo)
        {
            RegexOptions options = RegexOptions.IgnoreCase | RegexOptions.Multiline;
            // The pattern is tested against the full path: an extension of exe, sys or com, in
            // any case, counts.
            if (Regex.Match(fileInfo.FullName, PATTERN_EXECUTABLE_FILE_WIN, options).Success)
                return true;
            return false;
        }
    }
}
