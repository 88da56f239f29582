/*
 * Drives a modal export window. On load it picks the clip to preview, sizes the preview to the
 * aspect ratio, sets up the trim-audio switch and hands the settings to ExportFromWPFVM. Pressing
 * export runs its checks in order (missing media, file name, target folder, free disk space),
 * caches the operation logs and starts the view model's export with ExportError and ExportFinish
 * as callbacks. A cancellation source, shared by the delayed StopConsumer task and the Closed
 * handler, makes the delayed view-model call skip once the window closes. Result is set true only
 * in ExportFinish and reaches the ShowDialog callback on close.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using MovieMaker.Common;
using MovieMaker.Common.Utls;
using MovieMaker.Communication;
using MovieMaker.DependencyInjection;
using MovieMaker.ExportModule.ViewModels;
using MovieMaker.Infrastructure.Interfaces;
using MovieMaker.LogFactory;
using MovieMaker.Models;
using MovieMaker.Models.JsonModels;
using MovieMaker.Models.Model.EnumType;
using MovieMaker.Models.Model.ProjectManagementModel;
using MovieMaker.Models.Model.RatioModel;
using MovieMaker.MVVM;
using MovieMaker.RegistModule.Impl;
using MovieMaker.UICommon.Dialog;
using MovieMaker.UICommon.Infrastructure;
using MovieMaker.UICommon.ITF;
using GalaSoft.MvvmLight.Messaging;
using System.Diagnostics;
using System.Text.RegularExpressions;

namespace MovieMaker.ExportModule
{
    /// <summary>
    /// ExprotFromWPF.xaml 的交互逻辑
    /// </summary>
    public partial class ExprotFromWPF : MetroView, IModalWindow
    {
        private ExportFromWPFVM viewModel;
        /// <summary>
        /// Shared by StopConsumer and ExprotFromClosed; cancelling it ends the five-second delay
        /// early and suppresses the view model's StopConsumer call.
        /// </summary>
        private CancellationTokenSource cancelToken;
        /// <summary>
        /// Task that runs StopConsumer; Closed waits on it before cleanup.
        /// </summary>
        private Task stopConsumerTask;
        private IProjectManager m_projectManager;
        private IDialogService m_dialogService;

        /// <summary>
        /// Returns false for null, empty or whitespace names, otherwise the regex result.
        /// </summary>
        private bool RegexFileName(string fileName)
        {
            if (string.IsNullOrWhiteSpace(fileName))
            {
                return false;
            }
            // The lookahead rejects con, prn, aux, nul, com1-9 and lpt1-9, alone or followed by a
            // dot and extension, and names with leading or trailing whitespace. The main group
            // requires 1 to 255 characters with none of \ / : < > * ? " |.
            return Regex.IsMatch(fileName, @"(?!((^(con)$)|^(con)\..*|(^(prn)$)|^(prn)\..*|(^(aux)$)|^(aux)\..*|(^(nul)$)|^(nul)\..*|(^(com)[1-9]$)|^(com)[1-9]\..*|(^(lpt)[1-9]$)|^(lpt)[1-9]\..*)|^\s+|.*\s$)(^[^\\\/\:\<\>\*\?\""\|]{1,255}$)");
        }

        /// <summary>
        /// fileSize is compared in megabytes: free bytes are divided by 1024*1024 with integer
        /// division, so 5,368,709,120 free bytes give 5120 and a 300 MB export passes.
        /// </summary>
        private bool CountDiskSpace(string fileFullPath, double fileSize)
        {
            if (!Path.IsPathRooted(fileFullPath))
            {
                // Relative paths throw; in btnExport_Click the outer catch logs this and
                // re-enables the trim switch.
                throw new ArgumentException("fileFullPath is error ");
            }
            string pathRoot = Path.GetPathRoot( fileFullPath );
            DriveInfo[] allDriveInfos = DriveInfo.GetDrives();
            double AvailableFreeSpace = 0;
            // Drive names are matched to the path root without regard to case. If no drive
            // matches, the free space stays 0, so any positive size fails.
            foreach ( DriveInfo driveInfo in allDriveInfos )
            {
                if ( string.Equals( driveInfo.Name, pathRoot, StringComparison.OrdinalIgnoreCase ) )
                {
                    AvailableFreeSpace = driveInfo.TotalFreeSpace / ( 1024 * 1024 );
                }
            }
            return AvailableFreeSpace >= fileSize;
        }

        /// <summary>
        /// Set false by ExportError and true by ExportFinish; it stays null if the window is closed
        /// without either.
        /// </summary>
        public bool? Result
        {
            get;private set;
        }

        private IShowModalBox m_showModalBox;
        private EPort m_ePort;
        private bool _isTemplateExport;
        /// <summary>
        /// Current on/off state of the trim-audio switch; SetTrimAudioBtnEnable forces it off
        /// whenever the view model reports trimming is not possible.
        /// </summary>
        private bool _isTrimAudio = false;

        private string _duration;
        private MaterialModel _material;
        private AspectRatioModel _CurrentAspectRatioModel;
        protected override Type VMType
        {
            get
            {
                return typeof(ExportFromWPFVM);
            }
        }
        public ExportFromWPFVM ViewModel
        {
            get { return this.viewModel; }
        }

        public ProjectManagementModel CurrentProject { get; set; }
        public ExprotFromWPF(EPort in_ePort,string duration,bool isTemplateExport=false,MaterialModel material=null)
        {
            this.InitializeComponent();
            // Stays true until ExprotFromClosed resets it, so it spans the whole life of the
            // window.
            SystemState.IsExporting = true;
            this.m_ePort = in_ePort;
            this._duration = duration;
            this._isTemplateExport = isTemplateExport;
            this._material = material;
            this.cancelToken = new CancellationTokenSource();
            this.viewModel = this.DataContext as ExportFromWPFVM;
            this.m_projectManager = Application.Current.GetService<IProjectManager>();
            this.m_dialogService = Application.Current.GetService<IDialogService>();
            this.m_showModalBox = Application.Current.GetService<IShowModalBox>();
            // hideMinButton
            this.CommandBindings.Add(new CommandBinding(SystemCommands.MinimizeWindowCommand, OnMinimizeWindow, OnCanMinimizeWindow));
            this.Closed += ExprotFromClosed;
            this.Closing += ExprotFromClosing;
            // Any "Token_FromClose" string message cancels the export; the registration is removed
            // in ExprotFromClosed.
            Messenger.Default.Register<string>(this, "Token_FromClose", (msg) =>
            {
                this.viewModel.CancelCommand.Execute(null);
            });
            this.Loaded += ExprotFromLoaded;
            this.Activated += ExprotFromWPF_Activated;
            this.StateChanged += ExprotFromWPF_StateChanged;
            // Template exports use a default AspectRatioModel, others the current project's ratio;
            // UpdateImageSize makes the same choice.
            this._CurrentAspectRatioModel = _isTemplateExport ? new AspectRatioModel() : m_projectManager.CurrentProject.AspectRatio;
            this.CurrentProject = m_projectManager.CurrentProject;
        }

        private void ExprotFromClosed(object sender, EventArgs e)
        {
            // Cancelling first makes a pending StopConsumer delay end so its view-model call is
            // skipped.
            this.cancelToken.Cancel();

            try
            {
                // Wait can throw if the task was cancelled before starting; the finally block
                // still resets state and unregisters the messenger.
                this.stopConsumerTask?.Wait();
            }
            finally
            {
                this.viewModel.Closed(0);
                SystemState.IsExporting = false;
                Messenger.Default.Unregister<string>(this);
            }
        }

        private void ExprotFromClosing(object sender, CancelEventArgs e)
        {
            // Asks the view model to cancel, then keeps the window open while it still reports
            // IsExporting, so closing mid-export cancels the export first.
            this.viewModel.CancelCommand.Execute(null);
            e.Cancel = this.viewModel.IsExporting;
        }

        private void ExprotFromLoaded(object sender, EventArgs e)
        {
            // After an export is cancelled, the trim-audio switch is re-evaluated.
            this.viewModel.CancelExprotCallBack = () =>
            {
                this.SetCanTrimAudio();
            };

            try
            {
                // Without a passed material, the preview uses the raw model of the first video in
                // the first operation log, or stays null if there is none.
                if (this._material == null)
                {
                    var operationLog = this.m_projectManager?.CurrentProject?._OperationLogs?.FirstOrDefault();
                    this._material = operationLog!=null? operationLog._videos.FirstOrDefault()?.RawModel : null;
                }

                // Runs in Loaded because it reads the border's ActualWidth and ActualHeight, which
                // are only set after layout.
                this.UpdateImageSize();
                // StopConsumer waits five seconds, then calls the view model's StopConsumer unless
                // the window has closed by then.
                this.stopConsumerTask = Task.Factory.StartNew(() =>
                {
                    this.StopConsumer();
                }, this.cancelToken.Token);

                this.SetCanTrimAudio();
                this.viewModel.SetExportData(this.m_ePort, this._duration, _material,this._isTemplateExport, LimitRuleDialogService.EnterLicenseKeyCommand,this._CurrentAspectRatioModel);
            }
            catch (Exception exx) { Trace.WriteLine(exx.StackTrace); }
        }

        /// <summary>
        /// Picks the switch image from enable and _isTrimAudio: enabled off uses Switch_Off,
        /// enabled on Switch_On, disabled off Switch_Disabled, disabled on Switch_enable.
        /// </summary>
        private void SetTrimAudioBtnEnable(bool enable)
        {
            if (!this.viewModel.CanTrimAudio)
            {
                enable = false;
                this._isTrimAudio = false;
            }

            var pngUri = "pack://application:,,,/SolreVio MovieMaker;component/Themes/DarkSkin/Resources/Switch_Off.png";
            if (this._isTrimAudio)
            {
                pngUri = "pack://application:,,,/SolreVio MovieMaker;component/Themes/DarkSkin/Resources/Switch_On.png";
            }

            var cursor = Cursors.Hand;
            if (!enable)
            {
                cursor = Cursors.Arrow;
                pngUri = "pack://application:,,,/SolreVio MovieMaker;component/Themes/DarkSkin/Resources/Switch_Disabled.png";
                if (this._isTrimAudio)
                {
                    pngUri = "pack://application:,,,/SolreVio MovieMaker;component/Themes/DarkSkin/Resources/Switch_enable.png";
                }
            }

            this.panelImageTrimAudio.Cursor = cursor;
            this.lbImageTrimAudio.IsEnabled = enable;
            this.ImageTrimAudio.Source = new BitmapImage(new Uri(pngUri));
        }

        private void SetCanTrimAudio()
        {
            // Only non-template exports show and allow the trim switch; templates always get it
            // disabled.
            if (!this._isTemplateExport)
            {
                this.panelImageTrimAudio.Visibility = Visibility.Visible;
                this.viewModel.CanTrimAudio = ApiClient.CanTrimAudio(EPort.PC, out var maxVideoLength);
                // Keeps only the text before the first dot of the frame string for display.
                this.viewModel.TrimDuration = FrameUtil.ConvertToFrameString(maxVideoLength).Split('.')[0];
                this.SetTrimAudioBtnEnable(this.viewModel.CanTrimAudio);
            }
            else
            {
                this.SetTrimAudioBtnEnable(false);
            }
        }
        private void UpdateImageSize()
        {
            var height = this.imageBorder.ActualHeight;
            var width = this.imageBorder.ActualWidth;
            var aspectRatio = this._isTemplateExport ? new AspectRatioModel() : m_projectManager.CurrentProject.AspectRatio;
            // The border is resized to the rectangle ApiClient returns for the current space and
            // the ratio.
            var rect = ApiClient.ConverterRect(new Size(width, height), new Size(aspectRatio.RatioX, aspectRatio.RatioY));
            this.imageBorder.Width = rect.Width;
            this.imageBorder.Height = rect.Height;
        }

        private void ExprotFromWPF_Activated(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Both waiting and the view-model call are wrapped so failures are only traced;
        /// cancellation of the delay lands in the first catch.
        /// </summary>
        private async void StopConsumer()
        {
            try
            {
                await Task.Delay(5000, this.cancelToken.Token);
            }
            catch (Exception e)
            {
                Trace.WriteLine(e.StackTrace);
            }

            try
            {
                if (this.cancelToken != null && !this.cancelToken.IsCancellationRequested)
                {
                    this.viewModel.StopConsumer();
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex.StackTrace);
            }
        }

        private void headerRow_MouseMove(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // DragMove is only valid while the left button is down; any exception it throws is
                // swallowed.
                if (e.LeftButton == MouseButtonState.Pressed)
                {

                    base.DragMove();
                    e.Handled = true;
                }
            }
            catch (Exception)
            {
            }
        }

        private void btn_Close_Click(object sender, MouseButtonEventArgs e)
        {
            this.Close();
        }
        private void btnExport_Click(object sender, RoutedEventArgs e)
        {
            #region------------exception-----------------
            m_logger.Log(LogType.Infomation, "export button click.");
            // When media is missing, CheckMedia shows a dialog and this click ends; the dialog's
            // confirm re-enters this method.
            if (!CheckMedia())
            {
                return;
            }
            try
            {
                #region------校验文件名-----------
                // Combines the regex check with any binding validation error already on the name
                // box.
                bool hasError = (bool)txtName.GetValue(Validation.HasErrorProperty);
                if (!RegexFileName(viewModel.ExportName) || hasError)
                {
                    m_dialogService.ShowMessageDialog(
                            this,
                            new DialogOptions
                            {
                                DialogTitle = "Error",
                                Buttons = ButtonType.Ok,
                                DialogMessage = "The file name is not valid."
                            });
                    this.txtName.Focus();
                    return;
                }
                #endregion

                #region-----------------校验文件夹----------------
                // The folder part of the full export path must exist.
                if (!Directory.Exists(Path.GetDirectoryName(viewModel.ExportFullName)) || viewModel.ExportFullName == "")
                {
                    this.m_dialogService.ShowMessageDialog(
                                this,
                                new DialogOptions
                                {
                                    DialogTitle = "Error",
                                    Buttons = ButtonType.Ok,
                                    DialogMessage = "Invalid path chosen. Please choose again."
                                });
                    return;

                }
                #endregion

                #region-------------校验磁盘空间-----------------
                // Called before the disk check, which reads ExportFullName and ExportSize
                // afterwards.
                this.viewModel.ValidateExportName();

                if (!CountDiskSpace(this.viewModel.ExportFullName, this.viewModel.ExportSize))
                {
                    this.m_dialogService.ShowMessageDialog(
                        this,
                        new DialogOptions
                        {
                            DialogTitle = "Error",
                            Buttons = ButtonType.Ok,
                            DialogMessage = "Insufficient disk space."
                        });
                    return;
                }
                #endregion
                // A cache save failure is logged but does not stop the export.
                try
                {
                    if (m_projectManager.CurrentProject != null)
                        SystemCacheUtil.SaveCache(m_projectManager.CurrentProject._OperationLogs);
                }
                catch (Exception ex)
                {
                    m_logger.Log(LogType.Fatal, "export movie maker fail.",ex);
                }

                m_logger.Log(LogType.Infomation, "export vm export process.");
                // Runs asynchronously: ExportError and ExportFinish report the outcome, and the
                // trim switch is locked while exporting.
                this.viewModel.ExportProcess(_CurrentAspectRatioModel, ExportError, ExportFinish);
                this.SetTrimAudioBtnEnable(false);
            }
            catch (Exception ex)
            {
                m_logger.Log(LogType.Fatal, ex.StackTrace, ex);
                // Any failure in the checks or in starting the export unlocks the trim switch
                // again.
                this.SetTrimAudioBtnEnable(true);
            }
            #endregion
        }

        private bool CheckMedia()
        {
            // A clip counts as missing when it has a source address and is flagged IsNotFound;
            // clips without an address are ignored.
            IEnumerable<AddClipContent> clips = GetCheckClip().Where(v => v.RawModel.SourceFileAddress != null && v.RawModel.IsNotFound);
            if (!clips.Any())
            {
                return true;
            }

            // Logged as "address|flag" entries joined by commas.
            IEnumerable<string> paths = clips.Select(s => $"{s.RawModel.SourceFileAddress}|{s.RawModel.IsNotFound}");
            string temPath = string.Join(",", paths);
            m_logger.Log(LogType.Infomation, "export error not found!   " + temPath);
            ExportingErrorWindow missingWindow = new ExportingErrorWindow();
            // If the user confirms, the whole export click runs again, including this check, so
            // media still missing shows the dialog again.
            m_showModalBox.ShowModalBoxAsync(missingWindow, t =>
            {
                if (t)
                {
                    this.btnExport_Click(btnExport, null);
                }
            });
            // Returns false at once; the export continues only from the dialog callback.
            return false;
        }

        private List<AddClipContent> GetCheckClip()
        {
            var operationLogs = this.CurrentProject._OperationLogs?.FirstOrDefault();
            List<AddClipContent> clips = new List<AddClipContent>();
            // Regular projects and non-photoalbum templates check all videos and audio clip data.
            // Photoalbum templates check the sub-clips of the first video instead, treated as
            // AddMultClipContent, and add nothing for it if the cast fails.
            if (this.CurrentProject.Type != "Movie Template")
            {
                clips.AddRange(operationLogs._videos);
                clips.AddRange(operationLogs._Audios.Select(a => a.ClipData));
            }
            else
            {
                if (this.CurrentProject.TplType == "photoalbum")
                {
                    var rectFrames = operationLogs._videos.FirstOrDefault() as AddMultClipContent;
                    clips.AddRange(rectFrames?.SubClips.OfType<AddClipContent>() ?? Enumerable.Empty<AddClipContent>());
                    clips.AddRange(operationLogs._Audios.Select(a => a.ClipData));
                }
                else
                {
                    clips.AddRange(operationLogs._videos);
                    clips.AddRange(operationLogs._Audios.Select(a => a.ClipData));
                }
            }

            return clips;
        }

        private void ExportError(string msg)
        {
            // An empty message shows no dialog, but Result is still set false.
            this.ShowDialogMessageAction(msg);
            this.Result = false;
            // Dispatcher.Invoke lets the callback run from a thread other than the UI thread.
            this.Dispatcher.Invoke(new Action( () => this.SetTrimAudioBtnEnable(true) ));
        }

        /// <summary>
        /// Result is set before Close so that callers see true once the window closes. Close is
        /// deferred so that it runs after a Closing event still in progress has unwound.
        /// </summary>
        private void ExportFinish()
        {
            this.Result = true;
            this.Dispatcher.BeginInvoke(new Action(() => this.Close()));
        }

        /// <summary>
        /// 显示弹出框提示信息
        /// </summary>
        /// <param name="message"></param>
        private void ShowDialogMessageAction(string message)
        {
            if (!string.IsNullOrEmpty(message))
            {
                this.Dispatcher.Invoke(new Action(() =>
                {
                    this.m_dialogService.ShowMessageDialog(
                            this,
                            new DialogOptions
                            {
                                DialogTitle = "Error",
                                Buttons = ButtonType.Ok,
                                DialogMessage = message
                            });
                }));
            }
        }

        private void This_Activated(object sender, EventArgs e)
        {
            m_logger.Log(LogType.Infomation, "Export From Activated");
        }

        private void btn_Min_Click_1(object sender, RoutedEventArgs e)
        {
            Messenger.Default.Send<object>(null, MessageTokenType.MainWindowMin);
        }

        private void ExprotFromWPF_StateChanged(object sender, EventArgs e)
        {
            if (this.WindowState == WindowState.Minimized)
            {
                // Minimizing this window sends itself as the payload, unlike btn_Min_Click_1 which
                // sends null.
                Messenger.Default.Send<object>(this, MessageTokenType.MainWindowMin);
            }
        }

        private void btn_Close_Click_1(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void OnCanMinimizeWindow(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        private void OnMinimizeWindow(object target, ExecutedRoutedEventArgs e)
        {
            SystemCommands.MinimizeWindow(this);
        }

        /// <summary>
        /// Stores the callback so OnClosed can report the export outcome once the window closes.
        /// </summary>
        public bool? ShowDialog(Action<bool> onWindowClosed)
        {
            this.OnWindowClosed = onWindowClosed;
            return this.ShowDialog();
        }

        private Action<bool> OnWindowClosed;

        /// <summary>
        /// 处理Closed事件
        /// </summary>
        /// <param name="e"></param>
        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);
            // Result, which ExportFinish sets, is passed on, and a null Result becomes false.
            this.OnWindowClosed?.Invoke(this.Result.GetValueOrDefault());
        }

        private void ImageTrimAudio_MouseUp(object sender, MouseButtonEventArgs e)
        {
            // Clicks do nothing when trimming is not possible or the switch is disabled, for
            // example while exporting.
            if (!this.viewModel.CanTrimAudio)
            {
                return;
            }

            if (!this.lbImageTrimAudio.IsEnabled)
            {
                return;
            }

            if (!this._isTrimAudio)
            {
                this.ImageTrimAudio.Source = new BitmapImage(new Uri("pack://application:,,,/SolreVio MovieMaker;component/Themes/DarkSkin/Resources/Switch_On.png"));
                this._isTrimAudio = true;
            }
            else
            {
                this.ImageTrimAudio.Source = new BitmapImage(new Uri("pack://application:,,,/SolreVio MovieMaker;component/Themes/DarkSkin/Resources/Switch_Off.png"));
                this._isTrimAudio = false;
            }

            // The view model is told the new state after every toggle.
            this.viewModel.TrimAudioToVideoLength(this._isTrimAudio);
        }
    }

}
