namespace MovieMaker.Models.Model.RatioModel
{
    /// <summary>
    /// The project's aspect ratio, 16:9 when new.
    /// </summary>
    public class AspectRatioModel
    {
        public int RatioX { get; set; } = 16;

        public int RatioY { get; set; } = 9;
    }
}
