/*
 * Window that offers, after an export, to reveal the exported file in Explorer or to close. Both
 * constructors resolve IDialogService and defer building the view model until Loaded. Only the
 * folderPath constructor sets the path, so with the parameterless one the target button finds no
 * file and shows the error dialog.
 */
using MovieMaker.DependencyInjection;
using MovieMaker.ExportModule.ViewModels;
using MovieMaker.MVVM;
using MovieMaker.UICommon.Dialog;
using MovieMaker.UICommon.Infrastructure;
using System.Windows;
using MovieMaker.Translation;

namespace MovieMaker.ExportModule
{
    /// <summary>
    /// Export_promptForm.xaml 的交互逻辑
    /// </summary>
    public partial class Export_promptForm : MetroView, IModalWindow
    {
        IDialogService m_dialogService = null;
        private Export_promptFormVM _viewModel;
        /// <summary>
        /// Holds a file path despite its name: buttonTarget_Click checks it with File.Exists and
        /// passes it to Explorer's /select.
        /// </summary>
        public string _OpenFolderPath = "";
        public Export_promptForm()
        {
            InitializeComponent();
            m_dialogService = Application.Current.GetService<IDialogService>();
            Loaded += Export_promptForm_Loaded;
        }

        public bool? Result { get; private set; }

        public Export_promptForm(string folderPath)
        {
            InitializeComponent();
            m_dialogService = Application.Current.GetService<IDialogService>();
            _OpenFolderPath = folderPath;
            Loaded += Export_promptForm_Loaded;
        }

        private void Export_promptForm_Loaded(object sender, RoutedEventArgs e)
        {
            // A new view model is created on each Loaded event and replaces the DataContext.
            _viewModel = new Export_promptFormVM();
            DataContext = _viewModel;
        }

        private void buttonTarget_Click(object sender, RoutedEventArgs e)
        {
            if (System.IO.File.Exists(_OpenFolderPath))
            {
                // For C:\out\a b.mp4 the arguments become /select,"C:\out\a b.mp4". Explorer opens
                // the folder with that file selected, and the quotes keep spaces inside one
                // argument.
                var startInfo = new System.Diagnostics.ProcessStartInfo("explorer.exe")
                {
                    WindowStyle = System.Diagnostics.ProcessWindowStyle.Normal,
                    Arguments = "/select,\"" + _OpenFolderPath + "\""
                };

                System.Diagnostics.Process.Start(startInfo);
            }
            else
            {
                // Title and message come from translation keys, so the text follows the current
                // language.
                m_dialogService.ShowMessageDialog(new DialogOptions()
                {
                    DialogTitle = LanguageExtend._T("Common_Error"),
                    Buttons = ButtonType.OK,
                    DialogMessage = LanguageExtend._T("Export_promptForm_File_Missing_Corrupt_Error"),
                    DialogSize = new Size(500, 200)
                });
            }
            // Runs in both branches, so the window closes after starting Explorer or after the
            // error dialog.
            this.Close();
        }

        private void buttonClose_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        void IModalWindow.Show()
        {
            base.Show();
        }
    }
}
