using MovieMaker.DependencyInjection;
using MovieMaker.Translation;
using MovieMaker.UICommon.Dialog;
using System;
using System.IO;
using System.Windows;

namespace MovieMaker.UICommon.Utls
{
    public static class DirectoryPermissions
    {
        /// <summary>
        /// Writes and deletes a file in the folder. When that fails the user is told why here, and
        /// the answer is false.
        /// </summary>
        public static bool CheckDirectoryPermissions(string directory)
        {
            try
            {
                var probe = Path.Combine(directory, Guid.NewGuid().ToString("N") + ".tmp");
                File.WriteAllText(probe, "");
                File.Delete(probe);
                return true;
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
            {
                Application.Current.GetService<IDialogService>().ShowMessageDialog(new DialogOptions
                {
                    DialogTitle = LanguageExtend._T("Common_Error"),
                    Buttons = ButtonType.Ok,
                    DialogMessage = ex.Message
                });
                return false;
            }
        }
    }
}
