using Microsoft.Win32;
using MovieMaker.Infrastructure.Interfaces;
using System.Windows;

namespace MovieMaker.Infrastructure
{
    public class FileOpration : IFileOpration
    {
        public string SaveFileByCommDialog(string initialDirectory, string filter, string title, string fileName, Window owner)
        {
            var dialog = new SaveFileDialog
            {
                InitialDirectory = initialDirectory,
                Filter = filter,
                Title = title,
                FileName = fileName
            };
            return dialog.ShowDialog(owner) == true ? dialog.FileName : "";
        }
    }
}
