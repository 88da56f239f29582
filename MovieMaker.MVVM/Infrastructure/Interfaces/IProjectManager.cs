namespace MovieMaker.Infrastructure.Interfaces
{
    public interface IProjectManager
    {
        MovieMaker.Models.Model.ProjectManagementModel.ProjectManagementModel CurrentProject { get; set; }
    }
}
