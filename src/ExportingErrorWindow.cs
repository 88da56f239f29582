/*
 * Error window that asks the user to confirm or cancel and reports the choice in Result: true for
 * OK, false for Cancel, and null if closed any other way. Its view model is created on Loaded.
 */
using MovieMaker.ExportModule.ViewModels;
using MovieMaker.GAService;
using MovieMaker.MVVM;
using MovieMaker.Permission;
using MovieMaker.UICommon.Dialog;
using MovieMaker.UICommon.Infrastructure;
using MovieMaker.Translation;
using System.Windows;
using System.Windows.Controls;

namespace MovieMaker.ExportModule
{
    public partial class ExportingErrorWindow : MetroView, IModalWindow
    {
        private ViewModels.ExportingErrorWindowVM _viewModel;
        public ExportingErrorWindow()
        {
            InitializeComponent();
            Loaded += ExportingErrorWindow_Loaded;
        }

        private void ExportingErrorWindow_Loaded(object sender, RoutedEventArgs e)
        {
            _viewModel = new ExportingErrorWindowVM();
            DataContext = _viewModel;
        }

        public bool? Result { get; private set; }

        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            Result = true;
            this.Close();
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            Result = false;
            this.Close();
        }

        void IModalWindow.Show()
        {
            base.Show();
        }
    }
}
