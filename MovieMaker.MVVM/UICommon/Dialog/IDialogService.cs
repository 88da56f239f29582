using System.Windows;

namespace MovieMaker.UICommon.Dialog
{
    /// <summary>
    /// Shows message dialogs; each answers true for the first button, false for Cancel or a close.
    /// </summary>
    public interface IDialogService
    {
        bool? ShowMessageDialog(DialogOptions options);

        bool? ShowMessageDialog(Window owner, DialogOptions options);

        /// <summary>
        /// Hands out the dialog before showing it, so that its caller can close it while it is open.
        /// </summary>
        bool? ShowMessageDialog(DialogOptions options, ref DialogViewMode dialogView);
    }

    public class DialogOptions
    {
        public string DialogTitle { get; set; }

        public string DialogMessage { get; set; }

        public ButtonType Buttons { get; set; }

        /// <summary>
        /// The dialog's size; an empty size lets it fit its message.
        /// </summary>
        public Size DialogSize { get; set; } = Size.Empty;
    }

    /// <summary>
    /// OK is the other spelling of Ok.
    /// </summary>
    public enum ButtonType
    {
        Ok,
        SaveCancel,
        OK = Ok
    }
}
