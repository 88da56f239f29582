using System.Windows;

namespace MovieMaker.Infrastructure.Interfaces
{
    public interface IFileOpration
    {
        /// <summary>
        /// Asks where to save a file; "" when the user cancels.
        /// </summary>
        string SaveFileByCommDialog(string initialDirectory, string filter, string title, string fileName, Window owner);
    }
}
