using MovieMaker.Models.JsonModels;

namespace MovieMaker.Models.Model
{
    /// <summary>
    /// One piece of a professional track.
    /// </summary>
    public class SegmentModel
    {
        public AddClipContent Content { get; set; }
    }
}
