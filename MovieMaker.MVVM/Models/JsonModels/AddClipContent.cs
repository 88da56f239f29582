using System.Collections.Generic;

namespace MovieMaker.Models.JsonModels
{
    /// <summary>
    /// A clip added to the timeline, with the media file it shows.
    /// </summary>
    public class AddClipContent
    {
        public MaterialModel RawModel { get; set; }
    }

    /// <summary>
    /// A clip made of several clips, such as a photo album frame.
    /// </summary>
    public class AddMultClipContent : AddClipContent
    {
        public List<AddClipContent> SubClips { get; set; } = new List<AddClipContent>();
    }
}
