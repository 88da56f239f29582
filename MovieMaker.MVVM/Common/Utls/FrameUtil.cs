using System;

namespace MovieMaker.Common.Utls
{
    public static class FrameUtil
    {
        /// <summary>
        /// Milliseconds as "hh:mm:ss.fff".
        /// </summary>
        public static string ConvertToFrameString(int milliseconds)
        {
            return TimeSpan.FromMilliseconds(milliseconds).ToString(@"hh\:mm\:ss\.fff");
        }
    }
}
