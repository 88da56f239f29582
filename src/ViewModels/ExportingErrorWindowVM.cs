/*
 * Holds the localized strings for the dialog shown when an export fails: a window title, an error
 * message, and retry and cancel labels. Each property carries a Translation resource key and
 * stores its text through the base SetProperty. There is no other state or behavior.
 */
using MovieMaker.Translation;

namespace MovieMaker.ExportModule.ViewModels
{
    /// <summary>
    ///     匯出時出現錯誤的提示
    /// </summary>
    public class ExportingErrorWindowVM : TranslationViewModel
    {
        private string _windowTitle;
        private string _errorMessage;
        private string _tryAgain;
        private string _cancel;

        /// <summary>
        /// The constructor does nothing, so every string stays null until it is assigned.
        /// </summary>
        public ExportingErrorWindowVM()
        {
        }

        /// <summary>
        ///     [主旨]伺服器錯誤
        /// </summary>
        [Translation("ExportingErrorWindow_Window_Title")]
        public string WindowTitle
        {
            get => _windowTitle;
            set => SetProperty(ref _windowTitle, value);
        }

        /// <summary>
        ///     匯出時出現了問題，請重新登入伺服器。
        /// </summary>
        [Translation("ExportingErrorWindow_Error_Message")]
        public string ErrorMessage
        {
            get => _errorMessage;
            set => SetProperty(ref _errorMessage, value);
        }

        /// <summary>
        ///     再試一次
        /// </summary>
        [Translation("ExportingErrorWindow_Try_Again")]
        public string TryAgain
        {
            // TryAgain and Cancel are label strings only; this view model holds no commands.
            get => _tryAgain;
            set => SetProperty(ref _tryAgain, value);
        }


        /// <summary>
        ///     取消
        /// </summary>
        [Translation("Common_Cancel")]
        public string Cancel
        {
            get => _cancel;
            set => SetProperty(ref _cancel, value);
        }
    }
}
