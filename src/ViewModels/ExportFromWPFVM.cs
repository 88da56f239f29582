/*
 * Drives the export window: it loads the export configuration for an aspect ratio, lets the user
 * choose a platform, format, resolution, frame rate and output file, estimates the output size,
 * and starts, tracks and cancels an export through the static ApiClient. SetExportData must run
 * before the window is used, because it loads ExportConfig and selects the pc platform. That
 * selection cascades from IsExportPcPlatform through SelectedFormatType into SelectionPlatformType
 * and InitialSelectList. PlatFormTypeItem is the shared working item that platform, format,
 * resolution, frame-rate and settings choices replace or edit, and that CalcExportSize and
 * ExportProcess read. Progress, completion and error callbacks registered on ApiClient in the
 * constructor update the progress properties and reset the exporting flags.
 */
using MovieMaker.Common.Utls;
using MovieMaker.Config.ITF;
using MovieMaker.GAService.ITF;
using MovieMaker.GAService.Models;
using MovieMaker.GAService.Models.Export;
using MovieMaker.GAService.Models.Register;
using MovieMaker.Infrastructure.Interfaces;
using MovieMaker.LogFactory;
using MovieMaker.LogFactory.ITF;
using MovieMaker.Models;
using MovieMaker.Models.Base;
using MovieMaker.Models.JsonModels;
using MovieMaker.Models.Model.Export;
using MovieMaker.Models.Model.RatioModel;
using MovieMaker.Models.OperationFlow;
using MovieMaker.Permission;
using MovieMaker.Communication;
using MovieMaker.ExportModule.Model;
using MovieMaker.Translation;
using MovieMaker.UICommon.Dialog;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows;

namespace MovieMaker.ExportModule.ViewModels
{
    public class ExportFromWPFVM : TranslationViewModel
    {
        private readonly IDialogService _dialogService;
        private readonly IFileOpration _fileOperation;
        private readonly IGAService _gaService;
        private readonly ILog _logger;
        private readonly IRegister _register;
        private readonly IUserConfig _userConfig;
        /// <summary>
        /// Level name looked up in the audio decoder's Levels; the default bitrate of that level
        /// becomes AudioDecoderItem in SelectionPlatformType.
        /// </summary>
        private readonly string _defaultAudioDecoderLevel = "normal";
        /// <summary>
        /// Invariant formatting of 25.0 yields "25", the value matched against FameRateConfig.Value
        /// for non-video formats and used as the project default frame rate for template exports.
        /// </summary>
        private readonly string _defaultFrameRate = 25.0.ToString(CultureInfo.InvariantCulture);
        /// <summary>
        /// Concatenating 25.0 with text formats it as "25", so the title reads "25 fps" like the
        /// other list entries.
        /// </summary>
        private readonly string _defaultFrameTitle = 25.0 + " fps";

        private ImageSource _converterImageSource;

        /// <summary>
        /// First resolution value seen by InitResolutionList; it is set only while empty and then
        /// serves as the single, fixed resolution offered for GIF.
        /// </summary>
        private string _defResolution;
        /// <summary>
        /// Confirmation dialog opened by ExecuteCancel through a ref argument; ExportComplete
        /// closes it if the export finishes while the question is still showing.
        /// </summary>
        private DialogViewMode _dialogView;
        /// <summary>
        /// Duration without its fractional part, as given to SetExportData; restored into
        /// ExportDuration when audio trimming is switched off.
        /// </summary>
        private string _duration;
        private string _exportName = "My Movie";
        private EPort _ePort;
        /// <summary>
        /// Supplied by ExportProcess and run by ExportComplete only when the export reports
        /// success.
        /// </summary>
        private Action _exportCompleteAction;
        private string _exportDuration;
        private string _exportFullName;
        private double _exportProgressPercentage;
        private double _exportSize;
        private string _exportUsedTime;
        private Visibility _fameRateVisibility;
        private double _frameRateHeight = 50;
        private bool _isExportDevicePlatform;
        private bool _isExporting;
        private bool _isExportPcPlatform;
        private bool _isLimitNumInfoVisible;
        private bool _isSetting;
        private bool _isShowSize;
        private bool _isTemplateExport;
        private string _projectDefaultFrameRate;
        private ExportConfigPlatformType _selectedFormatType;
        private ExportConfigPlatform _selectedPlatformInfo;

        /// <summary>
        /// Supplied by ExportProcess; ExportErrorAction passes the engine's error message to it.
        /// </summary>
        private Action<string> _showDialogMessageAction;
        private Visibility _sizeVisibility;
        /// <summary>
        /// Built once by InitFameRateList, then reused across platform and format changes and
        /// handed to the settings dialog.
        /// </summary>
        private List<FameRateConfig> _fameRateCollection;
        /// <summary>
        /// Decoder chosen by SelectionPlatformType, a hardware one when available;
        /// SetDefaultDecoderBit copies its name into a new working item after a resolution change.
        /// </summary>
        private ExportConfigVideoDecoder _itemVideoDecoder;
        private bool _resolutionEnabled;
        private List<VideoDecoderResolution> _resolutionList;
        private Visibility _resolutionVisibility;
        private FameRateConfig _selectedDecoderFame;
        private VideoDecoderResolution _selectedResolution;

        /// <summary>
        /// Screenshot request at position 0 whose bitmap becomes ConverterImageSource in
        /// ConverterImage.
        /// </summary>
        private PalyerViewScreenshot _exportCover;

        private AspectRatioModel _aspectRatio;
        private bool _isExportEnabled = true;

        /// <summary>
        /// Only commands and engine callbacks are wired here; no export config exists until
        /// SetExportData runs, so config-dependent members are not usable before that.
        /// </summary>
        public ExportFromWPFVM(ILog logger, IDialogService dialogService, IFileOpration fileOperation, IRegister register, IUserConfig userConfig, IGAService gAService)
        {
            _logger = logger;
            _dialogService = dialogService;
            _fileOperation = fileOperation;
            _gaService = gAService;
            InitialCommands();
            _register = register;
            _userConfig = userConfig;
            SetExportEvent();
            InitExportPreview();
        }

        /// <summary>
        /// Prepares the cover screenshot request and makes sure its cache folder under the timeline
        /// cache path exists before ApiClient.Screenshot writes into it.
        /// </summary>
        private void InitExportPreview()
        {
            _exportCover = new PalyerViewScreenshot
            {
                Position = 0,
                OutName = "ExportCover",
                OutPath = Path.Combine(PathUtils.TimeLineCachePath, "ExportCache")
            };
            if (!Directory.Exists(_exportCover.OutPath))
            {
                Directory.CreateDirectory(_exportCover.OutPath);
            }
        }

        public bool CanTrimAudio { get; set; }

        public bool IsTrimAudio { get; set; }

        /// <summary>
        /// Duration shown and used for size estimation and export while IsTrimAudio is on; set by
        /// the caller.
        /// </summary>
        public string TrimDuration { get; set; }

        /// <summary>
        /// Invoked after ExecuteCancel has cancelled an export.
        /// </summary>
        public Action CancelExprotCallBack { get; set; }

        [TranslationAttribute("Common_Duration")]
        public string Duration_Name { get; private set; }

        [TranslationAttribute("ExportFromWPF_Size")]
        public string Size_Name { get; private set; }

        [TranslationAttribute("ExportFromWPF_Name")]
        public string Name_Name { get; private set; }

        [TranslationAttribute("ExportFromWPF_Save_To")]
        public string Save_To_Name { get; private set; }

        [TranslationAttribute("ExportFromWPF_Format")]
        public string Format_Name { get; private set; }

        [TranslationAttribute("Common_Resolution")]
        public string Resolution_Name { get; private set; }

        [TranslationAttribute("Common_Frame_Rate")]
        public string Frame_Rate_Name { get; private set; }

        [TranslationAttribute("ExportFromWPF_Trim_Audio_To_Video_Length")]
        public string Trim_Audio_To_Video_Length_Name { get; private set; }

        [TranslationAttribute("ExportFromWPF_Free_Edition_Limitations")]
        public string Free_Edition_Limitations_Name { get; private set; }

        [TranslationAttribute("ExportFromWPF_Free_Limit_Text_1")]
        public string Free_Limit_Text_1_Name { get; private set; }

        [TranslationAttribute("ExportFromWPF_Free_Limit_Text_2")]
        public string Free_Limit_Text_2_Name { get; private set; }

        [TranslationAttribute("ExportFromWPF_Exporting")]
        public string Exporting_Name { get; private set; }

        [TranslationAttribute("ExportFromWPF_Used_Time")]
        public string Used_Time_Name { get; private set; }

        [TranslationAttribute("ExportFromWPF_PC")]
        public string PC_Name { get; private set; }

        [TranslationAttribute("ExportFromWPF_Device")]
        public string Device_Name { get; private set; }

        [TranslationAttribute("Common_Export")]
        public string Export_Name { get; private set; }

        [TranslationAttribute("Common_Cancel")]
        public string Export_Cancel_Name { get; private set; }

        [TranslationAttribute("Common_Upgrade")]
        public string Upgrade_Name { get; private set; }

        [TranslationAttribute("Common_Settings")]
        public string Settings_Name { get; private set; }

        /// <summary>
        /// True for every format name except GIF and MP3; decides frame-rate visibility, the
        /// settings button and the resolution handling.
        /// </summary>
        public bool IsVideo
        {
            get
            {
                return SelectedFormatType.Name != "GIF" && SelectedFormatType.Name != "MP3";
            }
        }

        public ExportConfig ExportConfig { get; private set; }

        public ExportConfigDecoderItem VideoDecoderItem { get; private set; }
        public ExportConfigDecoderItem AudioDecoderItem { get; private set; }

        public ExportConfigAudioDecoder AudioDecoder { get; private set; }

        public TypeItem PlatFormTypeItem { get; private set; }

        /// <summary>
        /// A changed name rebuilds ExportFullName, keeping the current output folder and the
        /// format's extension.
        /// </summary>
        public string ExportName
        {
            get
            {
                return _exportName;
            }
            set
            {
                if (SetProperty(ref _exportName, value))
                {
                    CombineExportFullName();
                }
            }
        }

        public string ExportFullName
        {
            get { return _exportFullName; }
            set { SetProperty(ref _exportFullName, value); }
        }

        public string ExportDuration
        {
            get { return _exportDuration; }
            set
            {
                SetProperty(ref _exportDuration, value);
            }
        }

        public double ExportSize
        {
            get { return _exportSize; }
            set { SetProperty(ref _exportSize, value); }
        }

        public bool IsExporting
        {
            get { return _isExporting; }
            set
            {
                SetProperty(ref _isExporting, value);
            }
        }

        public bool IsSetting
        {
            get { return _isSetting; }
            set
            {
                SetProperty(ref _isSetting, value);
            }
        }

        public string ExportUsedTime
        {
            get { return _exportUsedTime; }
            set { SetProperty(ref _exportUsedTime, value); }
        }

        public double ExportProgressPercentage
        {
            get { return _exportProgressPercentage; }
            set { SetProperty(ref _exportProgressPercentage, value); }
        }

        /// <summary>
        /// Only a change to true reloads the pc platform; setting it to true again does nothing,
        /// and setting it to false leaves the current selection as it is.
        /// </summary>
        public bool IsExportPcPlatform
        {
            get { return _isExportPcPlatform; }
            set
            {
                if (SetProperty(ref _isExportPcPlatform, value))
                {
                    if (value)
                    {
                        RefreshConfigWhenChangePlatform("pc");
                    }
                }
            }
        }

        /// <summary>
        /// Same as the pc flag, but for the platform named "device" in ExportConfig.Platforms.
        /// </summary>
        public bool IsExportDevicePlatform
        {
            get { return _isExportDevicePlatform; }
            set
            {
                if (SetProperty(ref _isExportDevicePlatform, value))
                {
                    if (value)
                    {
                        RefreshConfigWhenChangePlatform("device");
                    }
                }
            }
        }

        public bool IsShowSize
        {
            get { return _isShowSize; }
            set { SetProperty(ref _isShowSize, value); }
        }

        public ExportConfigPlatform SelectedPlatformInfo
        {
            get { return _selectedPlatformInfo; }
            set
            {
                SetProperty(ref _selectedPlatformInfo, value);
            }
        }

        /// <summary>
        /// A changed, non-null format reloads the working item, decoders, lists and file name
        /// through SelectionPlatformType; assigning null only stores it.
        /// </summary>
        public ExportConfigPlatformType SelectedFormatType
        {
            get { return _selectedFormatType; }
            set
            {
                if (SetProperty(ref _selectedFormatType, value))
                {
                    if (_selectedFormatType != null)
                    {
                        SelectionPlatformType();
                    }
                }
            }
        }

        public Visibility SizeVisibility
        {
            get { return _sizeVisibility; }
            set { SetProperty(ref _sizeVisibility, value); }
        }

        public Visibility FameRateVisibility
        {
            get { return _fameRateVisibility; }
            set { SetProperty(ref _fameRateVisibility, value); }
        }

        public List<FameRateConfig> FameRateCollection
        {
            get { return _fameRateCollection; }
            set { SetProperty(ref _fameRateCollection, value); }
        }

        /// <summary>
        /// A changed, non-null selection is written straight into the working item's FameRate, so
        /// the export uses the picked rate.
        /// </summary>
        public FameRateConfig SelectedDecoderFame
        {
            get { return _selectedDecoderFame; }
            set
            {
                if (SetProperty(ref _selectedDecoderFame, value) && value != null)
                {
                    PlatFormTypeItem.FameRate = _selectedDecoderFame.Value;
                }
            }
        }

        public bool ResolutionEnabled
        {
            get { return _resolutionEnabled; }
            set
            {
                SetProperty(ref _resolutionEnabled, value);
            }
        }

        public Visibility ResolutionVisibility
        {
            get { return _resolutionVisibility; }
            set { SetProperty(ref _resolutionVisibility, value); }
        }

        public List<VideoDecoderResolution> ResolutionList
        {
            get { return _resolutionList; }
            set { SetProperty(ref _resolutionList, value); }
        }

        public VideoDecoderResolution SelectedResolution
        {
            get { return _selectedResolution; }
            set
            {
                if (SetProperty(ref _selectedResolution, value))
                {
                    if (value != null)
                    {
                        // The chosen resolution is copied into a fresh TypeItem, so later edits to
                        // PlatFormTypeItem do not write back into the shared config item. If no
                        // item matches the resolution, the current item is copied instead.
                        var item = SelectedFormatType.Items.FirstOrDefault(x => x.Resolution == value.value) ?? PlatFormTypeItem;
                        PlatFormTypeItem = item.DeepCopy<TypeItem>();
                        PlatFormTypeItem.Resolution = value.value;
                        // Pushes the selected frame rate and the chosen decoder name into the new
                        // copy and looks up the default bitrate item for the new resolution.
                        SetDefaultDecoderBit();
                        // 计算预估大小
                        CalcExportSize();
                    }
                }
            }
        }

        public bool IsExportEnabled
        {
            get { return _isExportEnabled; }
            set
            {
                SetProperty(ref _isExportEnabled, value);
            }
        }

        public bool IsLimitNumInfoVisible
        {
            get { return _isLimitNumInfoVisible; }
            set { SetProperty(ref _isLimitNumInfoVisible, value); }
        }

        public ImageSource ConverterImageSource
        {
            get { return _converterImageSource; }
            set { SetProperty(ref _converterImageSource, value); }
        }

        /// <summary>
        /// Template exports hide the frame-rate row (height 0) and use 25 fps as the project
        /// default; other exports ask ApiClient for the project's frame rate.
        /// </summary>
        public bool IsTemplateExport
        {
            get { return _isTemplateExport; }
            set
            {
                _isTemplateExport = value;
                FrameRateHeight = _isTemplateExport ? 0 : 50;
                GetDefaultFrameRate();
            }
        }

        public double FrameRateHeight
        {
            get
            {
                return _frameRateHeight;
            }
            set
            {
                this.SetProperty(ref _frameRateHeight, value);
            }
        }

        public ICommand CancelCommand { get; private set; }

        public ICommand OpenFilePathCommand { get; private set; }

        public ICommand OpenSettingsCommand { get; private set; }

        public ICommand RegisterCommand { get; private set; }

        internal ICommand EnterLicenseKeyCommand { get; set; }

        public override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
        }

        /// <summary>
        /// FileSystem.ReName returns a usable path; when it differs, only the file-name part is
        /// taken back and the ExportName setter rebuilds the full path from it.
        /// </summary>
        public void ValidateExportName()
        {
            string validFullPath = FileSystem.ReName(ExportFullName);
            if (validFullPath != ExportFullName)
            {
                ExportName = Path.GetFileNameWithoutExtension(validFullPath);
            }
        }

        /// <summary>
        /// Switches ExportDuration between TrimDuration and the untrimmed duration and re-estimates
        /// the size from it.
        /// </summary>
        public void TrimAudioToVideoLength(bool isTrimAudio)
        {
            _gaService.RecordBehavior(new Trimaudiotovideolength());
            this.IsTrimAudio = isTrimAudio;
            ExportDuration = IsTrimAudio ? this.TrimDuration : _duration;
            CalcExportSize();
        }

        /// <summary>
        /// Stops the engine's consumer for this export's port.
        /// </summary>
        public void StopConsumer()
        {
            // Pairs with Closed, which restarts the consumer for the same port.
            ApiClient.StopConsumer(_ePort);
        }

        /// <summary>
        /// Called when the window has closed: restarts the consumer that StopConsumer stopped.
        /// </summary>
        public void Closed(int exitCode)
        {
            ApiClient.StartConsumer(_ePort);
        }

        /// <summary>
        /// Open-path and settings are blocked by CanExecute while an export runs; cancel and
        /// register can always execute.
        /// </summary>
        private void InitialCommands()
        {
            CancelCommand = new CommandBase(ExecuteCancel);
            OpenFilePathCommand = new CommandBase(ExecuteOpenFilePath, CanExecute);
            OpenSettingsCommand = new CommandBase(ExecuteOpenSettings, CanExecute);
            RegisterCommand = new CommandBase(ExecuteRegister);
        }

        private void SetExportEvent()
        {
            // Routes the engine's completion, error, progress and elapsed-time notifications into
            // this instance.
            ApiClient.SetExportEvent(ExportComplete, ExportErrorAction, ExportPercentageAction, ExportTakeTimeAction);
        }

        /// <summary>
        /// Both outcomes re-enable export and close any pending cancel confirmation; the caller's
        /// completion action runs only on success.
        /// </summary>
        private void ExportComplete(bool result)
        {
            IsExporting = false;
            IsExportEnabled = true;
            _dialogView?.Close();
            if (result)
            {
                _exportCompleteAction?.Invoke();
            }
        }

        /// <summary>
        /// Shows the message first, then clears the exporting state so the window can start a new
        /// export.
        /// </summary>
        private void ExportErrorAction(string msg)
        {
            _showDialogMessageAction.Invoke(msg);
            IsExporting = false;
            IsExportEnabled = true;
        }

        private void ExportPercentageAction(double percent)
        {
            ExportProgressPercentage = percent;
        }

        private void ExportTakeTimeAction(string useTime)
        {
            ExportUsedTime = useTime;
        }

        /// <summary>
        /// Item1 of the engine's frame-rate tuple becomes the project default; later platform
        /// selections write it into PlatFormTypeItem.FameRate.
        /// </summary>
        private void GetDefaultFrameRate()
        {
            if (!_isTemplateExport)
            {
                var tupleFrame = ApiClient.GetDefaultFrameRate();
                _projectDefaultFrameRate = tupleFrame.Item1;
            }
            else
            {
                _projectDefaultFrameRate = _defaultFrameRate;
            }
        }

        /// <summary>
        /// Entry point for the window; the steps run in a fixed order because each one reads state
        /// set by the one before.
        /// </summary>
        internal void SetExportData(EPort ePort, string duration, MaterialModel materialModel, bool isTemplateExport, ICommand enterLicenseKeyCommand,
            AspectRatioModel aspectRatio)
        {
            // Drops the fractional part, e.g. "00:01:23.456" becomes "00:01:23"; a duration with
            // no dot is kept whole.
            _duration = duration.Split('.')[0];
            ExportDuration = _duration;
            _ePort = ePort;
            this._aspectRatio = aspectRatio;
            // Setting this before LoadExportConfig decides whether non-template items are filtered
            // out and which default frame rate is used.
            IsTemplateExport = isTemplateExport;
            this.EnterLicenseKeyCommand = enterLicenseKeyCommand;
            // 加载导出配置
            LoadExportConfig(aspectRatio);

            // Needs ExportConfig from the previous step, since selecting the pc platform reads
            // ExportConfig.Platforms.
            UpdateInfo();
            ConverterImage(materialModel);
        }

        private void UpdateInfo()
        {
            try
            {
                // On the first call this cascades into the whole platform and format refresh;
                // InitialSelectList then syncs the lists again.
                IsExportPcPlatform = true;
                InitialSelectList();
            }
            catch (Exception ex)
            {
                _logger.Log(LogType.Error, ex.StackTrace, ex);
            }

            // Runs even when the selection above threw, so the free-edition notice is always
            // refreshed.
            UpdateLimitInfo();
        }

        private void InitialSelectList()
        {
            InitFameRateList();
            InitResolutionList();
        }

        /// <summary>
        /// Rebuilds the resolution list from the decoder matching the working item, by accelerated
        /// or plain decoder name.
        /// </summary>
        private void InitResolutionList()
        {
            var decoder = GetDecoder().FirstOrDefault(t => (t.DecodeAccelName == PlatFormTypeItem.VideoDecoder) || t.Name == PlatFormTypeItem.VideoDecoder);
            ResolutionList = decoder?.Resolutions;
            // The backing field is set directly so the SelectedResolution setter, which copies the
            // working item and re-estimates size, does not run here.
            _selectedResolution = ResolutionList?.FirstOrDefault(t => t.value == PlatFormTypeItem.Resolution);

            if (string.IsNullOrEmpty(_defResolution) && _selectedResolution != null)
            {
                _defResolution = _selectedResolution.value;
            }

            ResolutionEnabled = true;
            ResolutionVisibility = Visibility.Visible;
            SizeVisibility = Visibility.Visible;
            // GIF gets a one-entry, disabled list holding the remembered default resolution and no
            // size; MP3 hides the resolution row.
            if (!IsVideo)
            {
                if (SelectedFormatType.Name == "GIF")
                {
                    ResolutionList = new List<VideoDecoderResolution>();
                    _selectedResolution = new VideoDecoderResolution { value = _defResolution };
                    ResolutionList.Add(_selectedResolution);
                    ResolutionEnabled = false;
                    SizeVisibility = Visibility.Collapsed;
                }
                else
                {
                    ResolutionVisibility = Visibility.Collapsed;
                }
            }
            // Raised by hand because _selectedResolution was assigned without the setter.
            OnPropertyChanged("SelectedResolution");

            CalcExportSize();
        }

        /// <summary>
        /// Frame-rate entries are 24, 25, 30 and 60 fps; the list is created only on the first
        /// call.
        /// </summary>
        private void InitFameRateList()
        {
            if (_fameRateCollection == null)
            {
                FameRateCollection = new List<FameRateConfig>
                {
                    new FameRateConfig
                    {
                        Title = "24 fps",
                        Value = "24"
                    },
                    new FameRateConfig
                    {
                        Title = _defaultFrameTitle,
                        Value = _defaultFrameRate
                    },
                    new FameRateConfig
                    {
                        Title = "30 fps",
                        Value = "30"
                    },
                    new FameRateConfig
                    {
                        Title = "60 fps",
                        Value = "60"
                    }
                };
            }

            if (!IsVideo)
            {
                // GIF and MP3 always select the 25 fps entry, which also writes "25" into the
                // working item through the setter.
                SelectedDecoderFame = FameRateCollection.Find(t => t.Value == _defaultFrameRate);
                FameRateVisibility = Visibility.Collapsed;
            }
            else
            {
                // If PlatFormTypeItem.FameRate matches none of the four entries, Find returns null,
                // no entry is selected and the item keeps its frame rate.
                SelectedDecoderFame = FameRateCollection.Find(t => t.Value == PlatFormTypeItem.FameRate);
                FameRateVisibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Copies the current frame rate and decoder into a freshly copied working item, then
        /// resolves the default bitrate item for its resolution. The lookup chain is resolution,
        /// then default quality, then default item; any missing link leaves VideoDecoderItem null.
        /// </summary>
        private void SetDefaultDecoderBit()
        {
            if (SelectedDecoderFame != null)
            {
                PlatFormTypeItem.FameRate = SelectedDecoderFame.Value;
            }

            if (_itemVideoDecoder != null)
            {
                PlatFormTypeItem.VideoDecoder = _itemVideoDecoder.Name;
            }

            VideoDecoderItem = _itemVideoDecoder?.Resolutions
                .FirstOrDefault(t => t.value == PlatFormTypeItem.Resolution)?.Qualities
                .FirstOrDefault(t => t.IsDefault)?.Items.FirstOrDefault(t => t.IsDefault);
        }

        /// <summary>
        /// Gets the configuration for the aspect ratio and, for template exports, removes every
        /// item flagged IsNotTemplate from every type of every platform before any selection is
        /// made.
        /// </summary>
        private void LoadExportConfig(AspectRatioModel aspectRatio)
        {
            var exportConfig = CloneUtl.DeepClone(ApiClient.LoadExportConfig(aspectRatio));
            ExportConfig = exportConfig;
            if (!IsTemplateExport)
            {
                return;
            }
            foreach (var type in ExportConfig.Platforms.SelectMany(platform => platform.Types))
            {
                type.Items = type.Items.Where(s => !s.IsNotTemplate).ToList();
            }
        }

        private void UpdateLimitInfo()
        {
            try
            {
                RegisterResponseEntity registerResponse;
                // With no register service the result is null, which GetValueOrDefault treats as
                // not registered, so the limit notice is shown.
                bool? isRegister = _register?.IsRegister(out registerResponse);
                IsLimitNumInfoVisible = !isRegister.GetValueOrDefault();
            }
            catch (Exception ex)
            {
                _logger.Log(LogType.Error, ex.StackTrace, ex);
            }
        }

        /// <summary>
        /// Does nothing unless an export is running; otherwise it asks for confirmation before
        /// cancelling.
        /// </summary>
        private void ExecuteCancel(object parameter)
        {
            _logger.Log(LogType.Debug, "cancel button command.", null);
            if (IsExporting)
            {
                var confirmed = _dialogService.ShowMessageDialog(new DialogOptions
                {
                    DialogTitle = LanguageExtend._T("Common_Error"),
                    Buttons = ButtonType.SaveCancel,
                    DialogMessage = LanguageExtend._T("ExportFromWPFVM_Export_Incomplete_Abort_Message")
                }, ref _dialogView);
                // A closed or declined dialog returns false or null and the export keeps running.
                if (confirmed.HasValue && confirmed.Value)
                {
                    ApiClient.CancelExport();
                    IsExporting = false;
                    CancelExprotCallBack?.Invoke();
                }
            }
        }

        /// <summary>
        /// Lets the user pick the output file for the current format, starting in the folder of the
        /// current output path.
        /// </summary>
        private void ExecuteOpenFilePath(object parameter)
        {
            try
            {
                string exportSetFilter = $"Media File(*.{SelectedFormatType.Format})|*.{SelectedFormatType.Format}";
                var lastSaveDir = Path.GetDirectoryName(_exportFullName);
                var filePath = _fileOperation.SaveFileByCommDialog(lastSaveDir, exportSetFilter, "", _exportName, null);

                if (!string.IsNullOrWhiteSpace(filePath))
                {
                    // Paths of 248 characters or more are rejected with a message and nothing is
                    // changed.
                    if (filePath.Length >= 248)
                    {
                        _dialogService.ShowMessageDialog(new DialogOptions
                        {
                            DialogTitle = LanguageExtend._T("Common_Error"),
                            Buttons = ButtonType.Ok,
                            DialogMessage = LanguageExtend._T("ExportFromWPFVM_Path_Too_Long_248_Error")
                        });
                        return;
                    }

                    var saveName = Path.GetFileNameWithoutExtension(filePath);
                    // A file name longer than 100 characters, without its extension, is rejected;
                    // exactly 100 is accepted.
                    if (saveName.Length > 100)
                    {
                        _dialogService.ShowMessageDialog(new DialogOptions()
                        {
                            DialogTitle = LanguageExtend._T("Common_Error"),
                            Buttons = ButtonType.Ok,
                            DialogMessage = LanguageExtend._T("ExportFromWPFVM_Path_Too_Long_100_Error")
                        });
                        return;
                    }

                    // Sets the full path first, so the ExportName setter, when the name changed,
                    // rebuilds it from the chosen folder plus the format extension; e.g.
                    // "D:\out\clip.avi" with format mp4 ends as "D:\out\clip.mp4".
                    ExportFullName = GetFilePath(filePath);
                    ExportName = saveName;
                }
                // Also reached when the dialog returns no path, in which case the folder of the
                // existing output path is stored again.
                this._logger.Log(LogType.Debug, "choose Save File Path:" + ExportFullName, null);
                RecordExportPath(Path.GetDirectoryName(ExportFullName));
            }
            catch (Exception ex)
            {
                _logger.Log(LogType.Error, ex.StackTrace, ex);
            }
        }

        /// <summary>
        /// 获取正确的后缀名
        /// </summary>
        /// <param name="fileName"></param>
        /// <returns></returns>
        private string GetFilePath(string fileName)
        {
            // With no extension the format's extension is added, e.g. "clip" becomes "clip.mp4";
            // suf then equals the expected one, so nothing more is appended.
            string suf = Path.GetExtension(fileName);
            if (string.IsNullOrEmpty(suf))
            {
                suf = "." + SelectedFormatType.Format;
                fileName += suf;
            }
            // Any other extension is kept and the format's extension appended, e.g. "clip.avi"
            // becomes "clip.avi.mp4".
            string sufReal = "." + SelectedFormatType.Format;
            if (suf != sufReal)
            {
                fileName += sufReal;
            }

            return fileName;
        }
        /// <summary>
        /// Stored under "ExportPath" and read back by LoadExportPath when the next output name is
        /// built.
        /// </summary>
        private void RecordExportPath(string savePath)
        {
            _userConfig.Set("ExportPath", savePath);
        }
        /// <summary>
        /// A stored folder that no longer exists is treated as empty, so the fallback folder is
        /// used.
        /// </summary>
        private string LoadExportPath()
        {
            string path = _userConfig.Get<string>("ExportPath");
            if (!string.IsNullOrEmpty(path) && Directory.Exists(path))
            {
                return path;
            }
            return string.Empty;
        }

        /// <summary>
        /// Shared by the open-path and settings commands.
        /// </summary>
        private bool CanExecute(object parameter)
        {
            return !IsExporting;
        }

        /// <summary>
        /// Decoders the engine offers for the current format; used for the resolution list and the
        /// settings dialog.
        /// </summary>
        private List<ExportConfigVideoDecoder> GetDecoder()
        {
            return ApiClient.GetPlatformVideoDecoder(_selectedFormatType);
        }

        private void ExecuteOpenSettings(object parameter)
        {
            this._logger.Log(LogType.Debug, "setting button command.", null);
            try
            {
                _gaService?.RecordBehavior(new ExportsettingClick());
                // The dialog works on the current working item, bitrate item and frame-rate list,
                // with "25" as its default rate.
                var settingsVm = new ExportSettingVM(GetDecoder(), PlatFormTypeItem, VideoDecoderItem, _fameRateCollection, _defaultFrameRate, _logger);
                this._logger.Log(LogType.Debug, "setting vm init complete.", null);
                settingsVm.FrameRateVisibility = _isTemplateExport ? Visibility.Collapsed : Visibility.Visible;
                var settingView = new SettingsView(settingsVm);
                var accepted = settingView.ShowDialog();
                // Only an accepted dialog changes anything; the settings view model is disposed
                // afterwards in both cases.
                if (accepted.GetValueOrDefault())
                {
                    VideoDecoderItem = settingsVm.SelectedDecoderBit;
                    // A new item keeps audio decoder, frame rate and level, and takes resolution
                    // and video decoder from the dialog, which may be null if nothing was selected
                    // there.
                    PlatFormTypeItem = new TypeItem
                    {
                        AudioDecoder = PlatFormTypeItem.AudioDecoder,
                        FameRate = PlatFormTypeItem.FameRate,
                        Level = PlatFormTypeItem.Level,
                        Resolution = settingsVm.SelectedResolution?.value,
                        VideoDecoder = settingsVm.SelectedVideoDecoder?.Name
                    };
                    // The frame rate from the settings dialog, when one is chosen, replaces the
                    // copied one; InitialSelectList then syncs the lists with the new item.
                    PlatFormTypeItem.FameRate = settingsVm.SelectedDecoderFame?.Value ?? PlatFormTypeItem.FameRate;
                    InitialSelectList();
                }
                settingsVm.Dispose();
            }
            catch (Exception ex)
            {
                _logger.Log(LogType.Error, ex.StackTrace, ex);
            }
        }

        /// <summary>
        /// After the license command runs, the registration check is repeated so the limit notice
        /// hides once registration succeeds.
        /// </summary>
        private void ExecuteRegister(object param)
        {
            _gaService?.RecordBehavior(new RegisterExportBannerUpgrade());
            EnterLicenseKeyCommand?.Execute(LimitUpgradeAction.ExportSceneBtn);
            UpdateLimitInfo();
        }

        /// <summary>
        /// Selects the named platform and its default format, then applies the project default
        /// frame rate; any failure, including an unknown platform name, is only logged.
        /// </summary>
        private void RefreshConfigWhenChangePlatform(string platformType)
        {
            try
            {
                if (string.IsNullOrWhiteSpace(platformType))
                {
                    throw new ArgumentNullException("platformType");
                }

                SelectedPlatformInfo = ExportConfig.Platforms.FirstOrDefault(t => t.Name == platformType);

                if (SelectedPlatformInfo == null)
                {
                    throw new ArgumentException("platformType");
                }

                // If the default format differs from the current one, its setter already rebuilds
                // the working item through SelectionPlatformType.
                SelectedFormatType = SelectedPlatformInfo.Types.FirstOrDefault(t => t.IsDefault);
                // set user default config
                PlatFormTypeItem.FameRate = _projectDefaultFrameRate;
                InitialSelectList();
            }
            catch (Exception ex)
            {
                _logger.Log(LogType.Error, ex.StackTrace, ex);
            }
        }

        /// <summary>
        /// Loads the default item of the selected format, resolves its video and audio decoders and
        /// bitrate items, then refreshes the lists and output file name.
        /// </summary>
        private void SelectionPlatformType()
        {
            this._logger.Log(LogType.Debug, "set format(" + SelectedFormatType?.Name + ") start.", null);
            try
            {
                if (SelectedFormatType != null)
                {
                    // The default item is used when one exists, otherwise the first; an empty
                    // Items list leaves the working item null and the later lookups throw into the
                    // log.
                    PlatFormTypeItem = SelectedFormatType.Items.Any(s => s.IsDefault) ? SelectedFormatType.Items.FirstOrDefault(s => s.IsDefault) : SelectedFormatType.Items.FirstOrDefault();
                }
                // The settings button is offered only for video formats.
                IsSetting = IsVideo;
                var videoDecoder = ExportConfig.VideoDecoders.Where(t => t.Name == PlatFormTypeItem.VideoDecoder || t.DecodeAccelName == PlatFormTypeItem.VideoDecoder).ToList();
                _itemVideoDecoder = videoDecoder.FirstOrDefault();

                // A hardware decoder, when present among the matches, wins, and the working item
                // is replaced by a new one naming that decoder.
                if (videoDecoder.Any(t => t.IsHWDecode))
                {
                    _itemVideoDecoder = videoDecoder.FirstOrDefault(t => t.IsHWDecode);
                    if (PlatFormTypeItem != null && _itemVideoDecoder != null)
                    {
                        PlatFormTypeItem = new TypeItem
                        {
                            AudioDecoder = PlatFormTypeItem.AudioDecoder,
                            FameRate = PlatFormTypeItem.FameRate,
                            Level = PlatFormTypeItem.Level,
                            Resolution = PlatFormTypeItem.Resolution,
                            VideoDecoder = _itemVideoDecoder.Name
                        };
                    }
                }

                // Same chain as in SetDefaultDecoderBit: matching resolution, then default
                // quality, then default item; null if any step is missing.
                VideoDecoderItem = _itemVideoDecoder?.Resolutions
                .FirstOrDefault(t => t.value == PlatFormTypeItem.Resolution)?.Qualities
                .FirstOrDefault(t => t.IsDefault)?.Items.FirstOrDefault(t => t.IsDefault);

                AudioDecoder = ExportConfig.AudioDecoders
                    .FirstOrDefault(t => t.Name == PlatFormTypeItem.AudioDecoder);

                // Audio bitrate is the default entry of the "normal" level of the item's audio
                // decoder.
                AudioDecoderItem = AudioDecoder?.Levels
                    .FirstOrDefault(t => t.Name == _defaultAudioDecoderLevel)?.Bitrates
                    .FirstOrDefault(t => t.IsDefault);

                // set user default config
                if (PlatFormTypeItem != null)
                {
                    // Keeps the frame-rate entry picked so far when changing format; with none
                    // picked yet, the project default is used.
                    PlatFormTypeItem.FameRate = _selectedDecoderFame == null ? _projectDefaultFrameRate : _selectedDecoderFame.Value;
                }
                // Runs before the file name is rebuilt so the lists reflect the new item.
                InitialSelectList();
                CombineExportFullName();
            }
            catch (Exception ex)
            {
                _logger.Log(LogType.Error, ex.StackTrace, ex);
            }

            this._logger.Log(LogType.Debug, "set format(" + SelectedFormatType?.Name + ") end.", null);
        }

        /// <summary>
        /// GIF shows no size estimate; other formats ask the engine using the working item and the
        /// current, possibly trimmed, duration.
        /// </summary>
        private void CalcExportSize()
        {
            try
            {
                if (SelectedFormatType.Name == "GIF")
                {
                    IsShowSize = false;
                    return;
                }

                ExportSize = ApiClient.CalcExportSize(PlatFormTypeItem, ExportDuration);
                IsShowSize = true;
            }
            catch (Exception ex)
            {
                _logger.Log(LogType.Error, ex.StackTrace, ex);
            }
        }

        /// <summary>
        /// Output folder precedence: folder of the current output path, then the stored export
        /// folder, then an output folder under the user's Personal folder, which is created if
        /// missing.
        /// </summary>
        private void CombineExportFullName()
        {
            try
            {
                string savePath = LoadExportPath();
                if (!string.IsNullOrEmpty(ExportFullName))
                {
                    savePath = Path.GetDirectoryName(ExportFullName);
                }
                if (string.IsNullOrWhiteSpace(savePath))
                {
                    savePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "SolreVio MovieMaker", "output");
                }
                if (!Directory.Exists(savePath) && savePath != null)
                {
                    Directory.CreateDirectory(savePath);
                }
                // E.g. name "My Movie", format "mp4" and folder "D:\Videos" give "D:\Videos\My
                // Movie.mp4".
                ExportFullName = Path.Combine(savePath, _exportName + "." + SelectedFormatType.Format);
            }
            catch (Exception ex)
            {
                _logger.Log(LogType.Error, ex.StackTrace, ex);
            }
        }

        /// <summary>
        /// Resets progress, stores the callbacks, locks the window, then hands all current choices
        /// to the engine; results arrive later through the callbacks set in SetExportEvent.
        /// </summary>
        public void ExportProcess(AspectRatioModel aspectRatio, Action<string> actionMessage, Action exportCompleteAction)
        {
            ExportUsedTime = "00:00:00";
            ExportProgressPercentage = 0;
            _showDialogMessageAction = actionMessage;
            _exportCompleteAction = exportCompleteAction;
            IsExporting = true;
            IsExportEnabled = false;
            // MP3, the audio-only format, is exported without video, by this flag; every other
            // format, GIF included, has it.
            bool hasVideo = SelectedFormatType.Name != "MP3";
            // ExportSize is the last estimate and ExportDuration the trimmed or full duration,
            // matching what the window shows.
            ApiClient.Export(_ePort, ExportFullName, _selectedFormatType, PlatFormTypeItem, AudioDecoder, VideoDecoderItem, ExportSize, ExportDuration, IsTemplateExport, hasVideo, aspectRatio, IsTrimAudio);
        }

        /// <summary>
        /// Takes a screenshot of the first frame as the cover image, loads it into
        /// ConverterImageSource and deletes the file.
        /// </summary>
        private void ConverterImage(MaterialModel materialModel)
        {
            string imagePath = string.Empty;
            try
            {
                // A failed screenshot leaves the previous cover image in place.
                if (!ApiClient.Screenshot(_exportCover))
                {
                    return;
                }

                // The engine is expected to write the screenshot as OutName plus ".bmp" inside
                // OutPath.
                imagePath = Path.Combine(_exportCover.OutPath, _exportCover.OutName + ".bmp");
                if (File.Exists(imagePath))
                {
                    ConverterImageSource = ImageSourceUtil.GetImageSource(imagePath);
                    // The image is loaded before the file is deleted; a failure at any step is
                    // logged as a warning with the file path.
                    File.Delete(imagePath);
                }
            }
            catch (Exception ex)
            {
                _logger.Log(LogType.Warn, "delete " + imagePath + " fail.", ex);
            }
        }
    }
}
