/*
 * Settings dialog for export. It takes an ExportSettingVM as DataContext, is owned by the active
 * window and returns the user's choice through DialogResult.
 */
using MovieMaker.DependencyInjection;
using MovieMaker.ExportModule.ViewModels;
using MovieMaker.LogFactory;
using MovieMaker.LogFactory.ITF;
using MovieMaker.Themes;
using MovieMaker.Translation;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace MovieMaker.ExportModule
{
    public partial class SettingsView : MetroWindow
    {
        private readonly ILog _logger;
        public SettingsView()
        {
            InitializeComponent();
            _logger = Application.Current.GetService<ILog>();
            // SingleOrDefault gives null Owner when no window is active and throws if more than
            // one is.
            this.Owner = Application.Current.Windows.OfType<Window>().SingleOrDefault(w => w.IsActive);
            _logger.Log(LogType.INFO, "setting view construct.");
        }

        /// <summary>
        /// this() runs first, so _logger already exists when the catch block uses it.
        /// </summary>
        public SettingsView(ExportSettingVM viewModel) : this()
        {
            try
            {
                DataContext = viewModel;
            }
            catch (Exception ex)
            {
                _logger.Log(LogType.ERROR, ex.StackTrace, ex);
            }
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult requires the window to have been opened with ShowDialog;
            // otherwise WPF throws InvalidOperationException.
            this.DialogResult = true;
            this.Close();
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
            this.Close();
        }
    }
}
