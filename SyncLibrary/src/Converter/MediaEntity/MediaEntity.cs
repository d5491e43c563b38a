/*
 * Declares the format, media kind and quality values used by the conversion config and by media
 * file records. Music has the same underlying value as Audio, so the two compare equal.
 */
using System;
namespace SyncLibrary.Converter.MediaEntity
{
    public enum MediaFormatEnum
    {
        Unknown,
        H264,
        MPEG4,
        MP,
        AAC,
        noMediaConvert,
        noAudiaConvert,
        Gif,
        Mp4
    }

    public enum MediaTypeEnum
    {
        Unknown,
        Audio,
        /// <summary>The name the program gives Audio.</summary>
        Music = Audio,
        Video,
        Ringtone
    }

    public enum QualityTypeEnum
    {
        LowQuality,
        HighQuality,
        Normal,
        High
    }
}
