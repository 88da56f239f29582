/*
 * Routes export, preview and aspect-ratio requests through Entry.Instance.CallApi. Each request is
 * a RequestEntity whose dotted Path names the target and whose Data carries the arguments, often
 * packed into one entity object. Methods that read a reply treat Code 1 as success. Any other code
 * gives a fixed fallback: 0, null, an empty string, Size.Empty or false. SetExportEvent, Export,
 * CancelExport, StartConsumer, StopConsumer and SendFullScreenBound discard the reply, so callers
 * learn nothing from them directly.
 */
using MovieMaker.Bridge;
using MovieMaker.Communication;
using MovieMaker.Models;
using MovieMaker.Models.JsonModels;
using MovieMaker.Models.Model.Export;
using MovieMaker.Models.Model.RatioModel;
using MovieMaker.Models.OperationFlow;
using System;
using System.Collections.Generic;
using System.Windows;

namespace MovieMaker.ExportModule
{
    internal class ApiClient
    {
        /// <summary>
        /// Packs the four callbacks into one ExportEventEntity. The reply is ignored, so a refused
        /// registration is not reported here.
        /// </summary>
        public static void SetExportEvent(Action<bool> exportComplete, Action<string> exportErrorAction, Action<double> exportPercentageAction, Action<string> exportTakeTimeAction)
        {
            Entry.Instance.CallApi(new RequestEntity()
            {
                Path = "Export.SetExportEvent",
                Data = new ExportEventEntity()
                {
                    ExportComplete = exportComplete,
                    ExportErrorAction = exportErrorAction,
                    ExportPercentageAction = exportPercentageAction,
                    ExportTakeTimeAction = exportTakeTimeAction
                }
            });
        }

        public static Tuple<string, string> GetDefaultFrameRate()
        {
            // Stays 0.0 on failure, so the method then returns ("0", "0 fps") rather than null.
            var rate = 0.0;
            var response = Entry.Instance.CallApi(new RequestEntity()
            {
                Path = "Export.GetDefauleFrameRate"
            });
            if (response.Code == 1)
            {
                // Unboxing: with Code 1, Data must be a boxed double, or the cast throws.
                rate = (double)response.Data;
            }
            // For 29.97 this gives ("29.97", "29.97 fps"); both strings use the current culture,
            // so some locales write a decimal comma.
            return Tuple.Create(rate.ToString(), $"{rate} fps");
        }

        /// <summary>
        /// Returns null both when Code is not 1 and when Data is not an ExportConfig, because of
        /// the as cast.
        /// </summary>
        public static ExportConfig LoadExportConfig(AspectRatioModel aspectRatio)
        {
            var response = Entry.Instance.CallApi(new RequestEntity()
            {
                Path = "Export.LoadExportConfig",
                Data = aspectRatio
            });

            if (response.Code == 1)
            {
                return response.Data as ExportConfig;
            }

            return null;
        }

        /// <summary>
        /// Null marks failure or a wrong Data type, which callers must tell apart from an empty
        /// list.
        /// </summary>
        public static List<ExportConfigVideoDecoder> GetPlatformVideoDecoder(ExportConfigPlatformType platformType)
        {
            var response = Entry.Instance.CallApi(new RequestEntity()
            {
                Path = "Export.GetPlatformVideoDecoder",
                Data = platformType
            });

            if (response.Code == 1)
            {
                return response.Data as List<ExportConfigVideoDecoder>;
            }

            return null;
        }

        /// <summary>
        /// The duration string is forwarded unparsed. A result of 0 can mean failure as well as a
        /// zero size.
        /// </summary>
        public static double CalcExportSize(TypeItem platFormTypeItem, string duration)
        {
            var response = Entry.Instance.CallApi(new RequestEntity()
            {
                Path = "Export.CalcExportSize",
                Data = new ExportConfigEntity()
                {
                    PlatFormTypeItem = platFormTypeItem,
                    ExportDuration = duration
                }
            });

            if (response.Code == 1)
            {
                return (double)response.Data;
            }

            return 0;
        }

        /// <summary>
        /// Sends every setting as one ExportConfigEntity under "Export.Export". The reply is
        /// discarded, so this call reports no outcome itself.
        /// </summary>
        public static void Export(EPort ePort,
            string savePath,
            ExportConfigPlatformType platformType,
            TypeItem platFormTypeItem,
            ExportConfigAudioDecoder audioDecoder,
            ExportConfigDecoderItem videoDecoderItem,
            double exportSize, string duration, bool isTemplateExport,
            bool isVideo, AspectRatioModel aspectRatio, bool isTrimAudio)
        {
            Entry.Instance.CallApi(new RequestEntity()
            {
                Path = "Export.Export",
                Data = new ExportConfigEntity()
                {
                    SavePath = savePath,
                    PlatformType = platformType,
                    PlatFormTypeItem = platFormTypeItem,
                    AudioDecoder = audioDecoder,
                    VideoDecoderItem = videoDecoderItem,
                    IsTemplateExport = isTemplateExport,
                    IsVideo = isVideo,
                    Port = ePort,
                    ExportSize = exportSize,
                    ExportDuration = duration,
                    RatioModel = aspectRatio,
                    IsTrimAudio = isTrimAudio
                }
            });

        }

        public static void CancelExport()
        {
            Entry.Instance.CallApi(new RequestEntity()
            {
                Path = "Export.Cancel"
            });
        }

        /// <summary>
        /// The EPort picks the consumer; StopConsumer takes the same value to stop it.
        /// </summary>
        public static void StartConsumer(EPort ePort)
        {
            Entry.Instance.CallApi(new RequestEntity()
            {
                Path = "Export.StartConsumer",
                Data = ePort
            });
        }

        public static void StopConsumer(EPort ePort)
        {
            Entry.Instance.CallApi(new RequestEntity()
            {
                Path = "Export.StopConsumer",
                Data = ePort
            });
        }

        public static string ConvertImage(MaterialModel materialModel)
        {
            var response = Entry.Instance.CallApi(new RequestEntity()
            {
                Path = "Export.ConverImage",
                Data = materialModel
            });

            if (response.Code == 1)
            {
                // Data is only turned into a string on success; a null Data here would throw.
                return response.Data.ToString();
            }

            return string.Empty;
        }

        public static bool Screenshot(PalyerViewScreenshot screenshot)
        {
            // A null screenshot returns false without sending any request.
            if (screenshot == null)
            {
                return false;
            }

            // The player id is always the name of EPort.PreviewMPE, whatever screenshot is passed.
            var requestEntity = new RequestEntity()
            {
                Path = "Preview.TakePalyerViewImage",
                Data = new PreviewScreenshotEntity()
                {
                    PlayerId = EPort.PreviewMPE.ToString(),
                    Info = screenshot
                }
            };

            var response = Entry.Instance.CallApi(requestEntity);
            // The && stops Data from being cast unless Code is 1; Data must then be a boxed bool.
            return response.Code == 1 && (bool)response.Data;
        }

        public static Size ConverterRect(Size srcSize, Size ratioSize)
        {
            var srcRectangle = Size.Empty;
            // Converts the WPF double sizes to System.Drawing int sizes by truncation, so a width
            // of 1279.8 is sent as 1279.
            var requestEntity = new RatioResolutionRequestEntity()
            {
                SrcSize = new System.Drawing.Size((int)srcSize.Width, (int)srcSize.Height),
                RatioSize = new System.Drawing.Size((int)ratioSize.Width, (int)ratioSize.Height),
            };
            var response = Entry.Instance.CallApi(new RequestEntity()
            {
                Path = "AspectRatio.ConvertSize",
                Data = requestEntity
            });
            if (response.Code == 1)
            {
                // The reply must be a boxed System.Windows.Size. On failure the method returns
                // Size.Empty, whose width and height are negative infinity, not zero.
                srcRectangle = (Size)response.Data;
            }

            return srcRectangle;
        }

        public static void SendFullScreenBound(string playerID, int width, int height)
        {
            // Forwards the player id and the two integers as given; the reply is ignored.
            Entry.Instance.CallApi(new RequestEntity()
            {
                Path = "Preview.SendFullScreenBound",
                Data = new FullScreenBoundEntity()
                {
                    PlayerId = playerID,
                    Width = width,
                    Height = height
                }
            });
        }

        /// <summary>
        /// Unlike the other methods this does not check Code. A null or wrong-typed Data reports
        /// that trimming is not allowed, with a maxTime of 0.
        /// </summary>
        public static bool CanTrimAudio(EPort ePort, out int maxTime)
        {
            var res = Entry.Instance.CallApi(new RequestEntity()
            {
                Path = "Export.CanTrimAudio",
                Data = ePort,
            });

            var resData = res.Data as ExportCanTrimAudioResponse;

            maxTime = resData?.MaxTime ?? 0;

            return resData?.CanTrim ?? false;
        }
    }
}
