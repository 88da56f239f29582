using MovieMaker.UICommon.Dialog;
using System.Linq;
using System.Windows;

namespace MovieMaker.UICommon.Views
{
    /// <summary>
    /// Shows each message in a DialogViewMode, owned by the given window or else the active one.
    /// </summary>
    public class DialogService : IDialogService
    {
        public bool? ShowMessageDialog(DialogOptions options)
        {
            DialogViewMode dialogView = null;
            return ShowMessageDialog(options, ref dialogView);
        }

        public bool? ShowMessageDialog(Window owner, DialogOptions options)
        {
            return new DialogViewMode(options) { Owner = owner }.ShowDialog();
        }

        public bool? ShowMessageDialog(DialogOptions options, ref DialogViewMode dialogView)
        {
            dialogView = new DialogViewMode(options) { Owner = Application.Current.Windows.OfType<Window>().FirstOrDefault(w => w.IsActive) };
            return dialogView.ShowDialog();
        }
    }
}
