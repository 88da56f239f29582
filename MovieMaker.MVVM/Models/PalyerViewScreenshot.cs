namespace MovieMaker.Models
{
    /// <summary>
    /// A player frame to save as OutPath\OutName.bmp; Position is the frame's time in ms.
    /// </summary>
    public class PalyerViewScreenshot
    {
        public long Position { get; set; }

        public string OutName { get; set; }

        public string OutPath { get; set; }
    }
}
