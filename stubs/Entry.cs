// Stand-in for the editor's engine, a renderer that is not rebuilt here. It answers the calls of the
// export module from a timeline of its own (a 60 s video under 75 s of audio at 30 fps) and the
// export config in ExportConfig.json beside it; an export writes a placeholder file.
using MovieMaker.Common.Utls;
using MovieMaker.Communication;
using MovieMaker.Models;
using MovieMaker.Models.Model.Export;
using Newtonsoft.Json;
using System;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace MovieMaker.Bridge
{
    public class Entry
    {
        private const double FrameRate = 30;
        private const int VideoLength = 60000;
        private const int AudioLength = 75000;

        private readonly Lazy<ExportConfig> _exportConfig = new Lazy<ExportConfig>(() =>
            JsonConvert.DeserializeObject<ExportConfig>(File.ReadAllText(Path.Combine(Path.GetDirectoryName(typeof(Entry).Assembly.Location), "ExportConfig.json"))));
        private ExportEventEntity _exportEvent;
        private CancellationTokenSource _exportCancel;

        public static Entry Instance { get; } = new Entry();

        /// <summary>
        /// Code 1 with the answer for each path the module sends; Code 0 for any other path.
        /// </summary>
        public ResponseEntity CallApi(RequestEntity request)
        {
            switch (request.Path)
            {
                case "Export.SetExportEvent":
                    _exportEvent = (ExportEventEntity)request.Data;
                    return Answer(true);
                case "Export.GetDefauleFrameRate":
                    return Answer(FrameRate);
                case "Export.LoadExportConfig":
                    return Answer(_exportConfig.Value);
                case "Export.GetPlatformVideoDecoder":
                    var items = ((ExportConfigPlatformType)request.Data).Items;
                    return Answer(CloneUtl.DeepClone(_exportConfig.Value.VideoDecoders.Where(d => items.Any(i => i.VideoDecoder == d.Name || i.VideoDecoder == d.DecodeAccelName)).ToList()));
                case "Export.CalcExportSize":
                    return Answer(CalcExportSize((ExportConfigEntity)request.Data));
                case "Export.Export":
                    Export(((ExportConfigEntity)request.Data).SavePath);
                    return Answer(true);
                case "Export.Cancel":
                    _exportCancel?.Cancel();
                    return Answer(true);
                case "Export.StartConsumer":
                case "Export.StopConsumer":
                    // The stand-in has no player whose frames would compete with an export.
                    return Answer(true);
                case "Export.CanTrimAudio":
                    return Answer(new ExportCanTrimAudioResponse { CanTrim = AudioLength > VideoLength, MaxTime = VideoLength });
                case "Preview.TakePalyerViewImage":
                    return Answer(TakePalyerViewImage(((PreviewScreenshotEntity)request.Data).Info));
                case "AspectRatio.ConvertSize":
                    return Answer(ConvertSize((RatioResolutionRequestEntity)request.Data));
                default:
                    return new ResponseEntity { Code = 0 };
            }
        }

        private static ResponseEntity Answer(object data)
        {
            return new ResponseEntity { Code = 1, Data = data };
        }

        /// <summary>
        /// MB for the duration at the default video bit rate of the item's encoder and resolution
        /// plus the default audio bit rate of its audio encoder and level, both in kbps.
        /// </summary>
        private double CalcExportSize(ExportConfigEntity request)
        {
            var item = request.PlatFormTypeItem;
            var videoKbps = _exportConfig.Value.VideoDecoders.FirstOrDefault(d => d.Name == item.VideoDecoder)?.Resolutions
                .FirstOrDefault(r => r.value == item.Resolution)?.Qualities.FirstOrDefault(q => q.IsDefault)?.Items.FirstOrDefault(i => i.IsDefault)?.BitRate ?? 0;
            var audioKbps = _exportConfig.Value.AudioDecoders.FirstOrDefault(a => a.Name == item.AudioDecoder)?.Levels
                .FirstOrDefault(l => l.Name == item.Level)?.Bitrates.FirstOrDefault(b => b.IsDefault)?.BitRate ?? 0;
            var seconds = TimeSpan.Parse(request.ExportDuration, CultureInfo.InvariantCulture).TotalSeconds;
            return Math.Round((videoKbps + audioKbps) * seconds / 8 / 1024, 2);
        }

        /// <summary>
        /// On a worker, writes the file in twenty steps, reporting the percentage and the elapsed
        /// time after each, then completes; a cancel deletes the partial file and completes false.
        /// The callbacks reach the caller's synchronization context when it has one.
        /// </summary>
        private void Export(string savePath)
        {
            var events = _exportEvent;
            var context = SynchronizationContext.Current;
            var cancel = _exportCancel = new CancellationTokenSource();
            void Report(Action callback)
            {
                if (context == null)
                {
                    callback();
                }
                else
                {
                    context.Post(state => callback(), null);
                }
            }

            Task.Run(() =>
            {
                var watch = Stopwatch.StartNew();
                try
                {
                    using (var file = File.Create(savePath))
                    {
                        for (var step = 1; step <= 20 && !cancel.IsCancellationRequested; step++)
                        {
                            var percent = step * 5.0;
                            file.Write(new byte[1024], 0, 1024);
                            cancel.Token.WaitHandle.WaitOne(100);
                            Report(() => events.ExportPercentageAction(percent));
                            Report(() => events.ExportTakeTimeAction(watch.Elapsed.ToString(@"hh\:mm\:ss")));
                        }
                    }

                    if (cancel.IsCancellationRequested)
                    {
                        File.Delete(savePath);
                    }

                    Report(() => events.ExportComplete(!cancel.IsCancellationRequested));
                }
                catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
                {
                    Report(() => events.ExportErrorAction(ex.Message));
                }
            });
        }

        /// <summary>
        /// A blank frame saved as OutPath\OutName.bmp.
        /// </summary>
        private static bool TakePalyerViewImage(PalyerViewScreenshot screenshot)
        {
            using (var frame = new Bitmap(160, 90))
            {
                frame.Save(Path.Combine(screenshot.OutPath, screenshot.OutName + ".bmp"), ImageFormat.Bmp);
            }

            return true;
        }

        /// <summary>
        /// The largest size of the ratio that fits inside the source size.
        /// </summary>
        private static System.Windows.Size ConvertSize(RatioResolutionRequestEntity request)
        {
            var scale = Math.Min((double)request.SrcSize.Width / request.RatioSize.Width, (double)request.SrcSize.Height / request.RatioSize.Height);
            return new System.Windows.Size(request.RatioSize.Width * scale, request.RatioSize.Height * scale);
        }
    }
}
