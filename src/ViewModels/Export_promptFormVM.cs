/*
 * Holds the localized strings for the dialog shown after an export succeeds: a window title, a
 * success message, a label for finding the exported file and a close label. Each property carries
 * a Translation resource key and stores its text through the base SetProperty. There is no other
 * state or behavior.
 */
using MovieMaker.Translation;

namespace MovieMaker.ExportModule.ViewModels
{
    /// <summary>
    ///     匯出成功提示
    /// </summary>
    public class Export_promptFormVM : TranslationViewModel
    {
        private string _windowTitle;
        private string _successMessage;
        private string _findTarget;
        private string _close;

        /// <summary>
        /// The constructor does nothing, so every string stays null until it is assigned.
        /// </summary>
        public Export_promptFormVM()
        {
        }

        /// <summary>
        ///     [主旨]匯出
        /// </summary>
        [Translation("Common_Export")]
        public string WindowTitle
        {
            get => _windowTitle;
            set => SetProperty(ref _windowTitle, value);
        }

        /// <summary>
        ///     您的影片已成功匯出。
        /// </summary>
        [Translation("Export_promptForm_Success_Message")]
        public string SuccessMessage
        {
            get => _successMessage;
            set => SetProperty(ref _successMessage, value);
        }

        /// <summary>
        ///     尋找目標檔案
        /// </summary>
        [Translation("Export_promptForm_Find_Target")]
        public string FindTarget
        {
            get => _findTarget;
            set => SetProperty(ref _findTarget, value);
        }

        /// <summary>
        ///     關閉
        /// </summary>
        [Translation("Common_Close")]
        public string Close
        {
            // Close is only a label string; it does not close anything.
            get => _close;
            set => SetProperty(ref _close, value);
        }
    }
}
