/*
 * Runs the export dialog: the constructor resolves services, sets SystemState.IsExporting, picks a
 * preview material and passes the export settings to ExportFromWPFVM. The export button checks, in
 * order, for missing media, a valid file name, an existing folder, folder permission and free disk
 * space. Only then does it start ViewModel.ExportProcess with ExportError and ExportFinish as
 * callbacks. Closing cancels through the view model and stays blocked while IsExporting is true.
 * Closed clears the exporting flag and the messenger registration. ShowDialog(Action<bool>) stores
 * a callback that OnClosed calls with the final Result.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using GalaSoft.MvvmLight.Messaging;
using MovieMaker.Common;
using MovieMaker.Common.Utls;
using MovieMaker.Communication;
using MovieMaker.DependencyInjection;
using MovieMaker.ExportModule.ViewModels;
using MovieMaker.Infrastructure.Interfaces;
using MovieMaker.LogFactory;
using MovieMaker.LogFactory.ITF;
using MovieMaker.Models;
using MovieMaker.Models.JsonModels;
using MovieMaker.Models.Model;
using MovieMaker.Models.Model.EnumType;
using MovieMaker.Models.Model.ProjectManagementModel;
using MovieMaker.Models.Model.ProjectManagementModel.ProfessionalTrack;
using MovieMaker.Models.Model.RatioModel;
using MovieMaker.MVVM;
using MovieMaker.RegistModule.Impl;
using MovieMaker.Translation;
using MovieMaker.UICommon;
using MovieMaker.UICommon.Dialog;
using MovieMaker.UICommon.ITF;
using MovieMaker.UICommon.Infrastructure;
using MovieMaker.UICommon.Utls;
using MovieMaker.UICommon.Views;

namespace MovieMaker.ExportModule;

public partial class ExportFromWpf : MetroView, IModalWindow
{
    /// <summary>
    /// Mirrors the trim-audio switch image; only ImageTrimAudio_MouseUp flips it.
    /// </summary>
    private bool _isTrimAudio;
    /// <summary>
    /// May arrive null from the constructor; InitMaterial then tries to fill it from the current
    /// project.
    /// </summary>
    private MaterialModel _material;
    /// <summary>
    /// Set only by the ShowDialog(Action&lt;bool&gt;) overload; null when the window was shown
    /// another way.
    /// </summary>
    private Action<bool> _onWindowClosed;
    private readonly string _duration;
    private readonly AspectRatioModel _currentAspectRatioModel;
    private readonly EPort _ePort;

    /// <summary>
    /// A template export uses a default AspectRatioModel instead of the project's ratio.
    /// </summary>
    private readonly bool _isTemplateExport;
    private readonly ILog _logger;
    private readonly IProjectManager _projectManager;
    private readonly IDialogService _dialogService;
    private readonly IShowModalBox _showModalBox;

    /// <summary>
    /// ViewModel is read from DataContext after InitializeComponent, so DataContext must already
    /// hold an ExportFromWPFVM. InitMaterial has to run before SetExportData so the view model
    /// receives the resolved material.
    /// </summary>
    public ExportFromWpf(EPort ePort, string duration, bool isTemplateExport = false, MaterialModel? material = null)
    {
        InitializeComponent();
        _logger = Application.Current.GetService<ILog>();
        // Stays true until ExportFromClosed resets it.
        SystemState.IsExporting = true;
        _ePort = ePort;
        _duration = duration;
        _isTemplateExport = isTemplateExport;
        _material = material;
        ViewModel = DataContext as ExportFromWPFVM;
        _projectManager = Application.Current.GetService<IProjectManager>();
        _dialogService = Application.Current.GetService<IDialogService>();
        _showModalBox = Application.Current.GetService<IShowModalBox>();
        CommandBindings.Add(new CommandBinding(SystemCommands.MinimizeWindowCommand, OnMinimizeWindow, OnCanMinimizeWindow));
        Closed += ExportFromClosed;
        Closing += ExportFromClosing;
        // Any "Token_FromClose" string message cancels through the view model; ExportFromClosed
        // removes this registration.
        Messenger.Default.Register<string>(this, "Token_FromClose", msg => { ViewModel.CancelCommand.Execute(null); });
        Loaded += ExportFromLoaded;
        Activated += ExportFromWPF_Activated;
        StateChanged += ExportFromWPF_StateChanged;

        CurrentProject = _projectManager.CurrentProject;
        _currentAspectRatioModel = _isTemplateExport ? new AspectRatioModel() : CurrentProject.AspectRatio;
        InitMaterial();
        ViewModel.SetExportData(_ePort, _duration, _material, _isTemplateExport, LimitRuleDialogService.EnterLicenseKeyCommand, _currentAspectRatioModel);
    }

    protected override Type VMType => typeof(ExportFromWPFVM);

    public ExportFromWPFVM ViewModel { get; }

    public ProjectManagementModel CurrentProject { get; set; }

    public bool? Result { get; private set; }

    private void ExportFromClosed(object sender, EventArgs e)
    {
        SystemState.IsExporting = false;
        Messenger.Default.Unregister<string>(this);
    }

    private void ExportFromClosing(object sender, CancelEventArgs e)
    {
        // Cancel runs first, so IsExporting is read after cancellation; while it is still true the
        // window stays open.
        ViewModel.CancelCommand.Execute(null);
        e.Cancel = ViewModel.IsExporting;
    }

    private void ExportFromLoaded(object sender, EventArgs e)
    {
        try
        {
            // Uses the border's ActualWidth and ActualHeight, which are only measured after
            // layout, hence the Loaded event. Errors are logged and swallowed, so the window still
            // shows.
            UpdateImageSize();
        }
        catch (Exception ex)
        {
            _logger.Log(LogType.Error, "Export Loaded", ex);
            System.Diagnostics.Trace.WriteLine(ex.StackTrace);
        }
    }

    private void InitMaterial()
    {
        // Fallback order: first video of the first operation log, then the first segment on the
        // level-1 professional track; the field stays null if neither exists.
        if (_material == null)
        {
            var project = _projectManager?.CurrentProject;
            var operationLog = project?._OperationLogs?.FirstOrDefault();
            _material = operationLog?._videos.FirstOrDefault()?.RawModel;
            if (project != null && _material == null && project.ProfessionalTrack != null)
            {
                var track = project.ProfessionalTrack.Tracks.FirstOrDefault(t => t.Level == 1);
                _material = track?.Segments.FirstOrDefault()?.Content.RawModel;
            }
        }
    }

    private void UpdateImageSize()
    {
        var actualH = imageBorder.ActualHeight;
        var actualW = imageBorder.ActualWidth;
        var projectRatio = _currentAspectRatioModel;
        // The border is resized to the size returned for the measured area and the RatioX:RatioY
        // ratio.
        var newSize = ApiClient.ConverterRect(new Size(actualW, actualH), new Size(projectRatio.RatioX, projectRatio.RatioY));
        imageBorder.Width = newSize.Width;
        imageBorder.Height = newSize.Height;
    }

    private void ExportFromWPF_Activated(object sender, EventArgs e)
    {
    }

    private void btnExport_Click(object sender, RoutedEventArgs e)
    {
        m_logger.Log(LogType.Debug, "export button click.", null);
        // When files are missing this returns at once; confirming that dialog re-enters this
        // method.
        if (!CheckMedia()) return;
        try
        {
            // Binding validation errors on txtName block the export just as a failed pattern check
            // does.
            var hasError = (bool)txtName.GetValue(Validation.HasErrorProperty);
            if (!RegexFileName(ViewModel.ExportName) || hasError)
            {
                var options = new DialogOptions
                {
                    DialogTitle = LanguageExtend._T("Common_Error"),
                    Buttons = ButtonType.Ok,
                    DialogMessage = LanguageExtend._T("ExportFromWPF_File_Name_Not_Valid")
                };
                _dialogService.ShowMessageDialog(this, options);
                txtName.Focus();
                return;
            }

            var dir = Path.GetDirectoryName(ViewModel.ExportFullName);
            // If GetDirectoryName yields null, Directory.Exists returns false, so that case also
            // shows the invalid-path dialog.
            if (!Directory.Exists(dir) || ViewModel.ExportFullName == "")
            {
                var options = new DialogOptions
                {
                    DialogTitle = LanguageExtend._T("Common_Error"),
                    Buttons = ButtonType.Ok,
                    DialogMessage = LanguageExtend._T("ExportFromWPF_Invalid_Path_Chosen")
                };
                _dialogService.ShowMessageDialog(this, options);
                return;
            }

            // No dialog is shown here when the check fails.
            if (!DirectoryPermissions.CheckDirectoryPermissions(dir)) //检查路径权限
            {
                return;
            }

            // Called before ExportFullName is read for the disk-space check.
            ViewModel.ValidateExportName();
            // CountDiskSpace throws ArgumentException for an unrooted path; the catch below logs
            // it.
            if (!CountDiskSpace(ViewModel.ExportFullName, ViewModel.ExportSize))
            {
                var options = new DialogOptions
                {
                    DialogTitle = LanguageExtend._T("Common_Error"),
                    Buttons = ButtonType.Ok,
                    DialogMessage = LanguageExtend._T("ExportFromWPF_Insufficient_Disk_Space")
                };
                _dialogService.ShowMessageDialog(this, options);
                return;
            }

            m_logger.Log(LogType.Debug, "export vm export process.", null);
            this.ViewModel.ExportProcess(_currentAspectRatioModel, ExportError, ExportFinish);
        }
        catch (Exception ex)
        {
            m_logger.Log(LogType.Exception, ex.StackTrace, ex);
        }
    }

    private bool CheckMedia()
    {
        // Only clips with a source address and IsNotFound set count; with three clips and one
        // missing file the list has one entry and the dialog appears.
        var result = GetCheckClip().Where(v => v.RawModel.SourceFileAddress != null && v.RawModel.IsNotFound).ToList();
        if (!result.Any())
        {
            return true;
        }

        var list = result.Select(s => $"{s.RawModel.SourceFileAddress}|{s.RawModel.IsNotFound}");
        var str = string.Join(",", list);
        m_logger.Log(LogType.Debug, "export error not found!   " + str, null);
        var exportingErrorWindow = new ExportingErrorWindow();
        // The modal runs asynchronously, so false is returned before the user answers. Confirming
        // reruns the whole button handler, and CheckMedia is checked again, so still-missing files
        // bring the dialog back.
        _showModalBox.ShowModalBoxAsync(exportingErrorWindow, t =>
        {
            if (t)
            {
                btnExport_Click(btnExport, null);
            }
        });
        return false;
    }

    private List<AddClipContent> GetCheckClip()
    {
        var retList = new List<AddClipContent>();
        FillProfessionalTrackClip(retList);
        return retList;
    }

    /// <summary>
    /// Collects video-track contents first, then audio-track contents; other content types are
    /// skipped. A content object used by two segments is added twice.
    /// </summary>
    private void FillProfessionalTrackClip(List<AddClipContent> addClips)
    {
        var professionalTrack = CurrentProject?.ProfessionalTrack;
        if (professionalTrack == null)
        {
            return;
        }

        foreach (var segment in professionalTrack.Tracks.SelectMany(track => track.Segments))
        {
            if (segment.Content is AddClipContent content)
            {
                addClips.Add(content);
            }
        }

        foreach (var segment in professionalTrack.AudioTracks.SelectMany(track => track.Segments))
        {
            if (segment.Content is AddClipContent content)
            {
                addClips.Add(content);
            }
        }
    }

    private void ExportError(string msg)
    {
        // An empty message shows nothing, but Result is still set to false.
        ShowDialogMessageAction(msg);
        Result = false;
    }

    private void ExportFinish()
    {
        // Result is set at once. The export callbacks may arrive off the UI thread or while a
        // Closing event is in progress, so Close is queued through the Dispatcher.
        Result = true;
        Dispatcher.BeginInvoke(new Action(() => this.Close()));
    }

    private void ShowDialogMessageAction(string message)
    {
        if (!string.IsNullOrEmpty(message))
        {
            // Invoke marshals to the UI thread and blocks the calling thread until the dialog is
            // dismissed.
            Dispatcher.Invoke(() =>
            {
                var options = new DialogOptions
                {
                    DialogTitle = LanguageExtend._T("Common_Error"),
                    Buttons = ButtonType.Ok,
                    DialogMessage = message
                };
                _dialogService.ShowMessageDialog(this, options);
            });
        }
    }

    private void This_Activated(object sender, EventArgs e)
    {
        m_logger.Log(LogType.Debug, "Export From Activated", null);
    }

    private void ExportFromWPF_StateChanged(object sender, EventArgs e)
    {
        if (WindowState == WindowState.Minimized)
        {
            // Minimizing sends this window under the Source_Minimize_Or_Restore token; restoring
            // sends nothing.
            Messenger.Default.Send<object>(this, MessageTokenType.Source_Minimize_Or_Restore);
        }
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
    /// The callback is stored before the blocking ShowDialog, so OnClosed can reach it.
    /// </summary>
    public bool? ShowDialog(Action<bool> onWindowClosed)
    {
        _onWindowClosed = onWindowClosed;
        return ShowDialog();
    }

    protected override void OnClosed(EventArgs e)
    {
        base.OnClosed(e);
        // The callback receives the Result property set by ExportFinish, false when unset.
        _onWindowClosed?.Invoke(Result.GetValueOrDefault());
    }

    private void ImageTrimAudio_MouseUp(object sender, MouseButtonEventArgs e)
    {
        // When trimming is not allowed, the image, the flag and the view model all stay unchanged.
        if (!ViewModel.CanTrimAudio)
        {
            return;
        }

        if (!_isTrimAudio)
        {
            ImageTrimAudio.Source = new BitmapImage(new Uri("pack://application:,,,/SolreVio MovieMaker;component/Themes/DarkSkin/Resources/Switch_On.png"));
            _isTrimAudio = true;
        }
        else
        {
            ImageTrimAudio.Source = new BitmapImage(new Uri("pack://application:,,,/SolreVio MovieMaker;component/Themes/DarkSkin/Resources/Switch_Off.png"));
            _isTrimAudio = false;
        }

        // The view model receives the state after the toggle.
        ViewModel.TrimAudioToVideoLength(_isTrimAudio);
    }

    private bool RegexFileName(string fileName)
    {
        //验证数据    
        var regex = @"(?!((^(con)$)|^(con)\..*|(^(prn)$)|^(prn)\..*|(^(aux)$)|^(aux)\..*|(^(nul)$)|^(nul)\..*|(^(com)[1-9]$)|^(com)[1-9]\..*|(^(lpt)[1-9]$)|^(lpt)[1-9]\..*)|^\s+|.*\s$)(^[^\\\/\:\<\>\*\?\""\|]{1,255}$)";
        // The negative lookahead rejects the names con, prn, aux and nul, com1 to com9 and lpt1 to
        // lpt9, each alone or followed by a dot. It also rejects leading or trailing whitespace.
        // The main pattern allows 1 to 255 characters without \ / : < > * ? " or |. For example
        // "movie.mp4" passes, while "con.mp4", " movie" and "a/b" fail.
        return !string.IsNullOrWhiteSpace(fileName) && System.Text.RegularExpressions.Regex.IsMatch(fileName, regex);
    }

    /// <summary>
    /// 计算驱动器存储空间
    /// </summary>
    /// <param name="fileFullPath">文件输出路径</param>
    /// <param name="fileSize">单位 MB</param>
    /// <returns>true-可导出 false-不可导出</returns>
    private bool CountDiskSpace(string fileFullPath, double fileSize)
    {
        //带盘符的完整文件路径
        if (!Path.IsPathRooted(fileFullPath))
        {
            throw new ArgumentException("fileFullPath is error ");
        }

        //得到完整文件路径的盘符
        var pathRoot = Path.GetPathRoot(fileFullPath);
        DriveInfo[] drives = DriveInfo.GetDrives();
        double drivesAvailableFreeSpace = 0;
        foreach (var t in drives)
        {
            // Matches by root string in any case, for example "C:\\". If no drive matches, free
            // space stays 0 and any positive size fails the check.
            if (string.Equals(t.Name, pathRoot, StringComparison.OrdinalIgnoreCase))
            {
                // For example, 2147483648 free bytes become 2048 MB.
                drivesAvailableFreeSpace = t.TotalFreeSpace / (1024 * 1024d); //单位 MB
            }
        }

        // fileSize is in MB; equal values pass.
        return drivesAvailableFreeSpace >= fileSize;
    }

    /// <summary>
    /// The explicit IModalWindow.Show opens the window without blocking, unlike ShowDialog.
    /// </summary>
    void IModalWindow.Show()
    {
        base.Show();
    }
}
