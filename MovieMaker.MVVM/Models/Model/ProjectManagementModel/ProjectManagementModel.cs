using MovieMaker.Models.Model.RatioModel;
using MovieMaker.Models.OperationFlow;
using System.Collections.Generic;

namespace MovieMaker.Models.Model.ProjectManagementModel
{
    /// <summary>
    /// An open project. Type is "Movie Template" for a template project, whose kind is TplType.
    /// </summary>
    public class ProjectManagementModel
    {
        public AspectRatioModel AspectRatio { get; set; } = new AspectRatioModel();

        public List<OperationLog> _OperationLogs { get; set; } = new List<OperationLog>();

        public string Type { get; set; }

        public string TplType { get; set; }

        public ProfessionalTrack.ProfessionalTrackModel ProfessionalTrack { get; set; }
    }
}
