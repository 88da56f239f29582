using System;
using System.IO;

namespace MovieMaker.Common.Utls
{
    public static class PathUtils
    {
        /// <summary>
        /// The timeline's cache folder, under the user's local application data.
        /// </summary>
        public static string TimeLineCachePath => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "MovieMaker", "Cache", "TimeLine");
    }
}
