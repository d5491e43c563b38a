using System;
using System.Collections.Generic;
using System.Text;

namespace SyncLibrary.Parsers
{
    /// <summary>
    /// Date and text conversions shared by the database parsers.
    /// </summary>
    public static class Helpers
    {
        private static readonly DateTime MacEpoch = new DateTime(1904, 1, 1);
        private static readonly DateTime UnixEpoch = new DateTime(1970, 1, 1);
        private static readonly DateTime CocoaEpoch = new DateTime(2001, 1, 1);

        /// <summary>
        /// iTunesDB time: seconds since 1904-01-01, local time.
        /// </summary>
        public static DateTime GetDateTimeFromTimeStamp(uint timestamp)
        {
            return MacEpoch.AddSeconds(timestamp);
        }

        public static uint GetTimeStampFromDate(DateTime date)
        {
            return (uint)(date - MacEpoch).TotalSeconds;
        }

        /// <summary>
        /// Seconds since 1970-01-01 UTC, moved by the device's offset from UTC in seconds.
        /// </summary>
        public static DateTime GetDateTimeFromTimeStamp1970(uint timestamp, long timeOffset)
        {
            return UnixEpoch.AddSeconds(timestamp + timeOffset);
        }

        /// <summary>
        /// Seconds since 2001-01-01 UTC (the device databases' time), as local time.
        /// </summary>
        public static DateTime GetDateTimeFromTimeStamp2001(uint timestamp)
        {
            return DateTime.SpecifyKind(CocoaEpoch.AddSeconds(timestamp), DateTimeKind.Utc).ToLocalTime();
        }

        private static readonly Dictionary<string, string> FormatExtensions = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            { "MPEG Audio", "mp3" }, { "MPEG-4", "mp4" }, { "AAC", "m4a" }, { "ADTS", "aac" }, { "ALAC", "m4a" },
            { "Wave", "wav" }, { "AIFF", "aiff" }, { "QuickTime", "mov" }, { "AVI", "avi" }, { "Windows Media", "wmv" },
            { "Matroska", "mkv" }, { "Flash Video", "flv" }, { "FLAC", "flac" }, { "Ogg", "ogg" },
            { "JPEG", "jpg" }, { "PNG", "png" }, { "GIF", "gif" }, { "BMP", "bmp" }, { "TIFF", "tif" }
        };

        /// <summary>
        /// The file extension of a MediaInfo container format name; empty when unknown.
        /// </summary>
        public static string GetFileExtension(string format)
        {
            string extension;
            return FormatExtensions.TryGetValue(format.Trim(), out extension) ? extension : "";
        }

        /// <summary>
        /// Drops the control characters a tag may carry (they break the database strings and the
        /// plists) and trims the text.
        /// </summary>
        public static string CheckEncode(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return "";
            }
            StringBuilder builder = new StringBuilder(text.Length);
            foreach (char c in text)
            {
                if (!char.IsControl(c))
                {
                    builder.Append(c);
                }
            }
            return builder.ToString().Trim();
        }

        /// <summary>
        /// A string child (mhod) of an iTunesDB section, UTF-16.
        /// </summary>
        internal static byte[] CreateStringSection(int type, string value)
        {
            byte[] text = Encoding.Unicode.GetBytes(value);
            byte[] section = new byte[0x28 + text.Length];
            Encoding.ASCII.GetBytes("mhod").CopyTo(section, 0);
            BitConverter.GetBytes(0x18).CopyTo(section, 4);
            BitConverter.GetBytes(section.Length).CopyTo(section, 8);
            BitConverter.GetBytes(type).CopyTo(section, 12);
            BitConverter.GetBytes(1).CopyTo(section, 0x18);
            BitConverter.GetBytes(text.Length).CopyTo(section, 0x1C);
            BitConverter.GetBytes(1).CopyTo(section, 0x20);
            text.CopyTo(section, 0x28);
            return section;
        }

        /// <summary>A duration in seconds as "mm:ss", or "h:mm:ss" from an hour on.</summary>
        public static string GetTimeString(long seconds)
        {
            TimeSpan time = TimeSpan.FromSeconds(Math.Max(0, seconds));
            return time.TotalHours >= 1 ? string.Format("{0}:{1:00}:{2:00}", (int)time.TotalHours, time.Minutes, time.Seconds)
                : string.Format("{0:00}:{1:00}", time.Minutes, time.Seconds);
        }

        /// <summary>A duration in seconds of any number type (a voice memo's) as GetTimeString gives it; "00:00" when it is no number.</summary>
        public static string FormatTime(object seconds)
        {
            double value;
            return seconds != null && double.TryParse(seconds.ToString(), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out value)
                ? GetTimeString((long)value) : "00:00";
        }
    }
}
