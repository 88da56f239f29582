using MovieMaker.Infrastructure.Interfaces;

namespace MovieMaker.Infrastructure
{
    /// <summary>
    /// Holds the project open in the editor.
    /// </summary>
    public class ProjectManager : IProjectManager
    {
        public MovieMaker.Models.Model.ProjectManagementModel.ProjectManagementModel CurrentProject { get; set; }
    }
}
