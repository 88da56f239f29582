/*
 * Backs the export settings dialog, where the user picks a video encoder, a resolution, a bit-rate
 * item, a best, better or good quality level and a frame rate from lists the caller supplies. The
 * selections form a cascade: setting SelectedVideoDecoder replaces ResolutionList, which picks a
 * resolution, which refills DecoderBitList and picks a bit rate for the checked quality. A chosen
 * bit rate in turn checks the quality whose range contains it. At construction the saved settings
 * are restored by writing backing fields directly, so the cascade does not override them, and
 * DefaultCommand resets every selection to its flagged default.
 */
using MovieMaker.ExportModule.Model;
using MovieMaker.LogFactory;
using MovieMaker.LogFactory.ITF;
using MovieMaker.Models.Base;
using MovieMaker.Models.Model.Export;
using MovieMaker.Translation;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;

namespace MovieMaker.ExportModule.ViewModels
{
    public class ExportSettingVM : TranslationViewModel
    {
        /// <summary>
        /// Frame-rate value matched against FameRateConfig.Value when DefaultCommand resets the
        /// frame rate.
        /// </summary>
        private readonly string _defaultFrameRate;
        private Visibility _frameRateVisibility;
        private ObservableCollection<ExportConfigDecoderItem> _decoderBitList;

        /// <summary>
        /// Quality flags set together by SetQualityChooseByName and read back as a name by
        /// GetQualityName.
        /// </summary>
        private bool _isBest, _isBetter, _isGood;
        private readonly ILog _logger;

        private List<VideoDecoderResolution> _resolutionList;

        private ExportConfigDecoderItem _selectedDecoderBit;
        private FameRateConfig _selectedDecoderFame;


        private VideoDecoderResolution _selectedResolution;

        private ExportConfigVideoDecoder _selectedVideoDecoder;
        private List<ExportConfigVideoDecoder> _videoDecoderList;

        private string _windowTitle;
        private string _quality;
        private string _best;
        private string _better;
        private string _good;
        private string _video;
        private string _encoder;
        private string _resolution;
        private string _bitRate;
        private string _frameRateText;
        private string _defaultButton;
        private string _ok;
        private string _cancel;

        /// <summary>
        /// The initializer's empty list is replaced by the constructor argument, so the property
        /// holds whatever the caller passed, including null.
        /// </summary>
        public List<FameRateConfig> FameRateCollection { get; } = new List<FameRateConfig>();

        public ExportSettingVM(List<ExportConfigVideoDecoder> videoDecoderList, TypeItem platFormTypeItem, ExportConfigDecoderItem videoDecoderItem, List<FameRateConfig> fameRateCollection, string defaultFrameRate, ILog logger)
        {
            // Assigned before the try so the catch block can log failures from the rest of the
            // constructor.
            _logger = logger;

            try
            {
                FameRateCollection = fameRateCollection;
                _defaultFrameRate = defaultFrameRate;

                _videoDecoderList = videoDecoderList;

                PlatFormTypeItem = platFormTypeItem;
                VideoDecoderItem = videoDecoderItem;

                // InitialSelectList depends on the decoder list, PlatFormTypeItem and
                // VideoDecoderItem assigned just above.
                InitialCommand();
                InitialSelectList();
            }
            catch (Exception ex)
            {
                // Exceptions are logged and not rethrown, so a failed setup still yields a view
                // model, with only part of its selections set.
                _logger.Log(LogType.Error, ex.StackTrace, ex);
            }
        }

        #region properties

        public Visibility FrameRateVisibility
        {
            get => _frameRateVisibility;
            set => SetProperty(ref _frameRateVisibility, value, nameof(FrameRateVisibility));
        }

        /// <summary>
        ///     是否最優
        /// </summary>
        public bool IsBest
        {
            get => _isBest;
            set => SetProperty(ref _isBest, value);
        }

        /// <summary>
        ///     是否較優
        /// </summary>
        public bool IsBetter
        {
            get => _isBetter;
            set => SetProperty(ref _isBetter, value);
        }

        /// <summary>
        ///     是否良好
        /// </summary>
        public bool IsGood
        {
            get => _isGood;
            set => SetProperty(ref _isGood, value);
        }

        /// <summary>
        ///     Video 品質
        /// </summary>
        public List<ExportConfigVideoDecoder> VideoDecoderList
        {
            get => _videoDecoderList;
            set => SetProperty(ref _videoDecoderList, value, nameof(VideoDecoderList));
        }

        /// <summary>
        ///     Video 品質
        /// </summary>
        public ExportConfigVideoDecoder SelectedVideoDecoder
        {
            get => _selectedVideoDecoder;
            set
            {
                // Only a real change cascades; assigning null sets ResolutionList to null, which
                // leaves the previous SelectedResolution in place.
                if (SetProperty(ref _selectedVideoDecoder, value, nameof(SelectedVideoDecoder)))
                {
                    ResolutionList = value?.Resolutions;
                }
            }
        }


        /// <summary>
        ///     解析度
        /// </summary>
        public List<VideoDecoderResolution> ResolutionList
        {
            get => _resolutionList;
            set
            {
                if (SetProperty(ref _resolutionList, value, nameof(ResolutionList)) && value != null)
                {
                    // Prefers the resolution flagged IsDefault, else the first one; an empty list
                    // gives null. Going through SelectedResolution refills the bit-rate list.
                    SelectedResolution = value.Any(t => t.IsDefault) ? value.FirstOrDefault(t => t.IsDefault) : value.FirstOrDefault();
                }
            }
        }

        /// <summary>
        ///     選擇的解析度
        /// </summary>
        public VideoDecoderResolution SelectedResolution
        {
            get => _selectedResolution;
            set
            {
                if (SetProperty(ref _selectedResolution, value, nameof(SelectedResolution)))
                {
                    // The collection is cleared and refilled in place rather than replaced, so the
                    // same instance stays bound. Items from every quality of the resolution are
                    // merged in quality order.
                    DecoderBitList.Clear();
                    value?.Qualities.ForEach(q =>
                    {
                        q.Items.ForEach(t =>
                        {
                            DecoderBitList.Add(t);
                        });
                    });

                    // Picks the default item of the quality that is now checked; with IsBetter
                    // set, for example, it takes the IsDefault item of the quality named "better".
                    UpdateSelectedBitRate();
                }
            }
        }
        /// <summary>
        ///     Decoder 流量
        /// </summary>
        public ObservableCollection<ExportConfigDecoderItem> DecoderBitList
        {
            get => _decoderBitList;
            set => SetProperty(ref _decoderBitList, value, nameof(DecoderBitList));
        }

        /// <summary>
        ///     選擇的 Decoder 流量
        /// </summary>
        public ExportConfigDecoderItem SelectedDecoderBit
        {
            get => _selectedDecoderBit;
            set
            {
                if (SetProperty(ref _selectedDecoderBit, value, nameof(SelectedDecoderBit)))
                {
                    if (value != null)
                    {
                        // Finds the quality whose inclusive bit-rate range holds the item. For
                        // example, an item of 8000 under a "better" range of 5000 to 10000 checks
                        // Better. When no range matches, all three flags are cleared.
                        var q = _selectedResolution.Qualities.FirstOrDefault(t => t.GetMaxBitRate() >= value.BitRate && t.GetMinBitRate() <= value.BitRate);
                        SetQualityChooseByName(q?.Name);
                    }
                }
            }
        }

        /// <summary>
        ///     平台類型
        /// </summary>
        public TypeItem PlatFormTypeItem { get; }

        /// <summary>
        ///     現在的 Video 編碼器
        /// </summary>
        public ExportConfigDecoderItem VideoDecoderItem { get; }

        #endregion

        #region FameRate

        /// <summary>
        ///     選擇的 FameRate
        /// </summary>
        public FameRateConfig SelectedDecoderFame
        {
            get => _selectedDecoderFame;
            set
            {
                // A plain selection with no cascade.
                SetProperty(ref _selectedDecoderFame, value, nameof(SelectedDecoderFame));
            }
        }

        #endregion

        #region Language Translation

        /// <summary>
        ///     [標題]設定
        /// </summary>
        [Translation("Common_Settings")]
        public string WindowTitle
        {
            // Each text property in this region carries a Translation resource key and only stores
            // the string it is given; this class does not look the text up itself.
            get => _windowTitle;
            set => SetProperty(ref _windowTitle, value);
        }

        /// <summary>
        ///     [標題]品質
        /// </summary>
        [Translation("SettingsView_Quality")]
        public string Quality
        {
            get => _quality;
            set => SetProperty(ref _quality, value);
        }

        /// <summary>
        ///     [畫質]最優
        /// </summary>
        [Translation("SettingsView_Best")]
        public string Best
        {
            get => _best;
            set => SetProperty(ref _best, value);
        }

        /// <summary>
        ///     [畫質]較優
        /// </summary>
        [Translation("SettingsView_Better")]
        public string Better
        {
            get => _better;
            set => SetProperty(ref _better, value);
        }

        /// <summary>
        ///     [畫質]良好
        /// </summary>
        [Translation("SettingsView_Good")]
        public string Good
        {
            get => _good;
            set => SetProperty(ref _good, value);
        }

        /// <summary>
        ///     [Display]影片
        /// </summary>
        [Translation("SettingsView_Video")]
        public string Video
        {
            get => _video;
            set => SetProperty(ref _video, value);
        }

        /// <summary>
        ///     [Display]編碼器
        /// </summary>
        [Translation("SettingsView_Encoder")]
        public string Encoder
        {
            get => _encoder;
            set => SetProperty(ref _encoder, value);
        }

        /// <summary>
        ///     [Display]解析度
        /// </summary>
        [Translation("Common_Resolution")]
        public string ResolutionText
        {
            get => _resolution;
            set => SetProperty(ref _resolution, value);
        }

        /// <summary>
        ///     [Display]位元速率
        /// </summary>
        [Translation("SettingsView_Bit_Rate")]
        public string BitRate
        {
            get => _bitRate;
            set => SetProperty(ref _bitRate, value);
        }

        /// <summary>
        ///     [Display]影格速率
        /// </summary>
        [Translation("Common_Frame_Rate")]
        public string FrameRateText
        {
            get => _frameRateText;
            set => SetProperty(ref _frameRateText, value);
        }

        /// <summary>
        ///     [Button]預設
        /// </summary>
        [Translation("SettingsView_Default")]
        public string DefaultButton
        {
            get => _defaultButton;
            set => SetProperty(ref _defaultButton, value);
        }

        /// <summary>
        ///     [按鈕]確認
        /// </summary>
        [Translation("Common_OK")]
        public string OK
        {
            get => _ok;
            set => SetProperty(ref _ok, value);
        }

        /// <summary>
        ///     [按鈕]取消
        /// </summary>
        [Translation("Common_Cancel")]
        public string Cancel
        {
            get => _cancel;
            set => SetProperty(ref _cancel, value);
        }

        #endregion

        #region Command

        public ICommand DefaultCommand { get; private set; }

        public ICommand QualitySelectionChangedCommand { get; private set; }

        public override void Dispose(bool disposing)
        {
            // Base disposal runs first; the lists and commands are released only when disposing is
            // true.
            base.Dispose(disposing);

            if (disposing)
            {
                if (_videoDecoderList != null)
                {
                    // Clear empties the caller's own list, because the field holds the same
                    // reference that was passed to the constructor.
                    _videoDecoderList.Clear();
                    _videoDecoderList = null;
                }

                if (_resolutionList != null)
                {
                    // This field holds the selected decoder's Resolutions list, so clearing it
                    // also empties that decoder's resolutions.
                    _resolutionList.Clear();
                    _resolutionList = null;
                }

                if (_decoderBitList != null)
                {
                    _decoderBitList.Clear();
                    _decoderBitList = null;
                }
                DefaultCommand = null;
                QualitySelectionChangedCommand = null;
            }
        }

        private void InitialCommand()
        {
            // Both handlers ignore the command parameter.
            DefaultCommand = new CommandBase(ExecuteDefault);
            QualitySelectionChangedCommand = new CommandBase(ExecuteQualitySelectionChanged);
        }

        #endregion

        #region Initial ComboBox List

        private void InitialSelectList()
        {
            try
            {
                // Backing fields are set directly so the property cascade does not replace the
                // saved choices with defaults; as a result, no change notifications are raised
                // here.
                _decoderBitList = new ObservableCollection<ExportConfigDecoderItem>();

                // For hardware-only platforms the saved encoder is matched by Name alone.
                // Otherwise either DecodeAccelName or Name may match, and the first match wins.
                _selectedVideoDecoder = PlatFormTypeItem.IsOnlyHardExport
                                            ? VideoDecoderList.FirstOrDefault(t => t.Name == PlatFormTypeItem.VideoDecoder)
                                            : VideoDecoderList.FirstOrDefault(t => t.DecodeAccelName == PlatFormTypeItem.VideoDecoder || t.Name == PlatFormTypeItem.VideoDecoder);

                if (_selectedVideoDecoder != null)
                {
                    _resolutionList = _selectedVideoDecoder.Resolutions;
                }

                // An unknown encoder, or a resolution that is not in its list, ends setup here.
                // The bit-rate list is left empty, no bit rate or frame rate is selected, and all
                // quality flags stay false.
                _selectedResolution = ResolutionList?.FirstOrDefault(t => t.value == PlatFormTypeItem.Resolution);

                if (_selectedResolution == null)
                {
                    return;
                }

                // The saved quality is not stored by name; it is inferred from the range that
                // contains the saved bit rate.
                var savedQuality = _selectedResolution.Qualities.FirstOrDefault(t => t.GetMaxBitRate() >= VideoDecoderItem.BitRate && t.GetMinBitRate() <= VideoDecoderItem.BitRate);
                _selectedResolution.Qualities.ForEach(q =>
                {
                    q.Items.ForEach(t =>
                    {
                        _decoderBitList.Add(t);
                    });
                });

                // Only an exact bit-rate match is selected. A saved rate that falls between item
                // values selects no item, although its quality flag can still be set.
                _selectedDecoderBit = DecoderBitList?.FirstOrDefault(t => t.BitRate == VideoDecoderItem.BitRate);
                _selectedDecoderFame = FameRateCollection?.FirstOrDefault(t => t.Value == PlatFormTypeItem.FameRate);

                SetQualityChooseByName(savedQuality?.Name);
            }
            catch (Exception ex)
            {
                _logger.Log(LogType.Error, ex.StackTrace, ex);
            }
        }

        #endregion

        #region COMMAND EVENT

        /// <summary>
        ///     預設畫質的按鈕
        /// </summary>
        /// <param name="parameter"></param>
        private void ExecuteDefault(object parameter)
        {
            try
            {
                // Fields are cleared without notification so the assignments below always count as
                // changes and run the full cascade, even when the defaults equal the current
                // selection. If the default decoder has no resolutions, the bit-rate list stays
                // empty.
                _resolutionList = null;
                _decoderBitList.Clear();

                _selectedVideoDecoder = null;
                _selectedResolution = null;
                _selectedDecoderBit = null;

                // 預設 Video 解碼器
                SelectedVideoDecoder = VideoDecoderList.Any(t => t.IsDefault) ? VideoDecoderList.FirstOrDefault(t => t.IsDefault) : VideoDecoderList.FirstOrDefault();

                // Setting SelectedVideoDecoder above already picked a bit rate for the currently
                // checked quality. This line overrides it with the default item of the IsDefault
                // quality, and the setter then checks that quality's flag.
                SelectedDecoderBit = SelectedResolution?.Qualities
                                                       .FirstOrDefault(t => t.IsDefault)
                                                         ?.Items.FirstOrDefault(t => t.IsDefault);

                // 預設 FameRate
                SelectedDecoderFame = FameRateCollection.FirstOrDefault(t => t.Value == _defaultFrameRate);
            }
            catch (Exception ex)
            {
                _logger.Log(LogType.Error, ex.StackTrace, ex);
            }
        }

        /// <summary>
        ///     Quality 改變時
        /// </summary>
        /// <param name="parameter"></param>
        private void ExecuteQualitySelectionChanged(object parameter)
        {
            // Runs when the user changes the quality choice, moving the bit-rate selection to the
            // default item of the newly checked quality.
            UpdateSelectedBitRate();
        }

        #endregion

        #region Quality

        /// <summary>
        ///     根據 CheckButton 判斷 Quality String
        /// </summary>
        public string GetQualityName()
        {
            // Better wins over Good. Best is returned when neither is set, which includes the case
            // where all three flags are false.
            return IsBetter ? "better" : IsGood ? "good" : "best";
        }

        /// <summary>
        ///     根據 Quality String 判斷 CheckButton
        /// </summary>
        private void SetQualityChooseByName(string qualityName)
        {
            // A null or unrecognized name sets all three flags to false.
            IsBest = qualityName == "best";
            IsBetter = qualityName == "better";
            IsGood = qualityName == "good";
        }

        /// <summary>
        ///     根據畫質更新選擇的 Decoder 流量
        /// </summary>
        private void UpdateSelectedBitRate()
        {
            try
            {
                // When the resolution is null or no quality has the checked name,
                // SelectedDecoderBit becomes null.
                SelectedDecoderBit = SelectedResolution?.Qualities
                                                       ?.FirstOrDefault(t => t.Name == GetQualityName())
                                                         ?.Items.FirstOrDefault(t => t.IsDefault);
            }
            catch (Exception ex)
            {
                _logger.Log(LogType.Error, ex.StackTrace, ex);
            }
        }

        #endregion
    }
}
