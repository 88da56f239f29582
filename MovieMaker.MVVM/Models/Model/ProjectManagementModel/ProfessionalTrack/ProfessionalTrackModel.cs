using System.Collections.Generic;

namespace MovieMaker.Models.Model.ProjectManagementModel.ProfessionalTrack
{
    /// <summary>
    /// The tracks of the professional timeline.
    /// </summary>
    public class ProfessionalTrackModel
    {
        public List<TrackModel> Tracks { get; set; } = new List<TrackModel>();

        public List<TrackModel> AudioTracks { get; set; } = new List<TrackModel>();
    }

    public class TrackModel
    {
        public int Level { get; set; }

        public List<SegmentModel> Segments { get; set; } = new List<SegmentModel>();
    }
}
