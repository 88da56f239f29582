using System.IO;

namespace MovieMaker.Common.Utls
{
    public static class FileSystem
    {
        /// <summary>
        /// The path itself when no file is there, else the first free "name (n).ext" beside it.
        /// </summary>
        public static string ReName(string path)
        {
            var candidate = path;
            for (var n = 1; File.Exists(candidate); n++)
            {
                candidate = Path.Combine(Path.GetDirectoryName(path), $"{Path.GetFileNameWithoutExtension(path)} ({n}){Path.GetExtension(path)}");
            }

            return candidate;
        }
    }
}
