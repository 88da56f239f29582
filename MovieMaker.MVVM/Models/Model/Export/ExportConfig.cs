using System.Collections.Generic;
using System.Linq;

namespace MovieMaker.Models.Model.Export
{
    /// <summary>
    /// The engine's export options: platforms with their formats, and the encoders they use.
    /// </summary>
    public class ExportConfig
    {
        public List<ExportConfigPlatform> Platforms { get; set; }

        public List<ExportConfigVideoDecoder> VideoDecoders { get; set; }

        public List<ExportConfigAudioDecoder> AudioDecoders { get; set; }
    }

    public class ExportConfigPlatform
    {
        public string Name { get; set; }

        public List<ExportConfigPlatformType> Types { get; set; }
    }

    /// <summary>
    /// A format of a platform; Format is the file extension.
    /// </summary>
    public class ExportConfigPlatformType
    {
        public string Name { get; set; }

        public string Format { get; set; }

        public bool IsDefault { get; set; }

        public List<TypeItem> Items { get; set; }
    }

    /// <summary>
    /// One export setting of a format: encoders by name, resolution and frame rate.
    /// </summary>
    public class TypeItem
    {
        public string VideoDecoder { get; set; }

        public string AudioDecoder { get; set; }

        public string Resolution { get; set; }

        public string FameRate { get; set; }

        public string Level { get; set; }

        public bool IsDefault { get; set; }

        public bool IsNotTemplate { get; set; }

        public bool IsOnlyHardExport { get; set; }
    }

    /// <summary>
    /// A video encoder; DecodeAccelName is the encoder that a hardware one accelerates.
    /// </summary>
    public class ExportConfigVideoDecoder
    {
        public string Name { get; set; }

        public string DecodeAccelName { get; set; }

        public bool IsHWDecode { get; set; }

        public bool IsDefault { get; set; }

        public List<VideoDecoderResolution> Resolutions { get; set; }
    }

    public class VideoDecoderResolution
    {
        public string value { get; set; }

        public bool IsDefault { get; set; }

        public List<ExportConfigQuality> Qualities { get; set; }
    }

    /// <summary>
    /// A quality band ("best", "better" or "good") and the bit rates it offers.
    /// </summary>
    public class ExportConfigQuality
    {
        public string Name { get; set; }

        public bool IsDefault { get; set; }

        public List<ExportConfigDecoderItem> Items { get; set; }

        public int GetMaxBitRate()
        {
            return Items.Max(t => t.BitRate);
        }

        public int GetMinBitRate()
        {
            return Items.Min(t => t.BitRate);
        }
    }

    /// <summary>
    /// A bit rate in kbps.
    /// </summary>
    public class ExportConfigDecoderItem
    {
        public int BitRate { get; set; }

        public bool IsDefault { get; set; }
    }

    public class ExportConfigAudioDecoder
    {
        public string Name { get; set; }

        public List<AudioDecoderLevel> Levels { get; set; }
    }

    public class AudioDecoderLevel
    {
        public string Name { get; set; }

        public List<ExportConfigDecoderItem> Bitrates { get; set; }
    }
}
