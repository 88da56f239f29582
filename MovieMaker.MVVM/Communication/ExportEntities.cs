using MovieMaker.Models;
using MovieMaker.Models.Model.Export;
using MovieMaker.Models.Model.RatioModel;
using System;

namespace MovieMaker.Communication
{
    /// <summary>
    /// The callbacks through which the engine reports an export.
    /// </summary>
    public class ExportEventEntity
    {
        public Action<bool> ExportComplete { get; set; }

        public Action<string> ExportErrorAction { get; set; }

        public Action<double> ExportPercentageAction { get; set; }

        public Action<string> ExportTakeTimeAction { get; set; }
    }

    /// <summary>
    /// What to export and how; ExportSize is in MB and ExportDuration is "hh:mm:ss".
    /// </summary>
    public class ExportConfigEntity
    {
        public string SavePath { get; set; }

        public ExportConfigPlatformType PlatformType { get; set; }

        public TypeItem PlatFormTypeItem { get; set; }

        public ExportConfigAudioDecoder AudioDecoder { get; set; }

        public ExportConfigDecoderItem VideoDecoderItem { get; set; }

        public bool IsTemplateExport { get; set; }

        public bool IsVideo { get; set; }

        public EPort Port { get; set; }

        public double ExportSize { get; set; }

        public string ExportDuration { get; set; }

        public AspectRatioModel RatioModel { get; set; }

        public bool IsTrimAudio { get; set; }
    }

    /// <summary>
    /// MaxTime is the video's length in ms, to which the audio can be trimmed.
    /// </summary>
    public class ExportCanTrimAudioResponse
    {
        public bool CanTrim { get; set; }

        public int MaxTime { get; set; }
    }

    public class PreviewScreenshotEntity
    {
        public string PlayerId { get; set; }

        public PalyerViewScreenshot Info { get; set; }
    }

    public class RatioResolutionRequestEntity
    {
        public System.Drawing.Size SrcSize { get; set; }

        public System.Drawing.Size RatioSize { get; set; }
    }

    public class FullScreenBoundEntity
    {
        public string PlayerId { get; set; }

        public int Width { get; set; }

        public int Height { get; set; }
    }
}
