using MovieMaker.Models.JsonModels;
using System.Collections.Generic;

namespace MovieMaker.Models.OperationFlow
{
    /// <summary>
    /// The clips that the user's operations put on the timeline.
    /// </summary>
    public class OperationLog
    {
        public List<AddClipContent> _videos { get; set; } = new List<AddClipContent>();

        public List<AudioClip> _Audios { get; set; } = new List<AudioClip>();
    }

    public class AudioClip
    {
        public AddClipContent ClipData { get; set; }
    }
}
