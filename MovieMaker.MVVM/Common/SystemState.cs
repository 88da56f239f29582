namespace MovieMaker.Common
{
    /// <summary>
    /// State of the editor that any part can read.
    /// </summary>
    public static class SystemState
    {
        /// <summary>
        /// True while an export window is open.
        /// </summary>
        public static bool IsExporting { get; set; }
    }
}
