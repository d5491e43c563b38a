using System;
using System.Runtime.InteropServices;

namespace ToolsHelper.MediaInfo
{
    /// <summary>
    /// Stream kinds of the MediaInfo library, in its numbering.
    /// </summary>
    public enum StreamKind
    {
        General,
        Video,
        Audio,
        Text,
        Other,
        Image,
        Menu
    }

    /// <summary>
    /// The kind of media a file holds; VISIBLE is set for kinds that are shown on screen.
    /// </summary>
    [Flags]
    public enum MediaTypes
    {
        General = 0,
        Audio = 1,
        VISIBLE = 2,
        Video = 3,
        Image = 6
    }

    /// <summary>
    /// The MediaInfo library (MediaInfo.dll), reached by P/Invoke: opens a file and reads its
    /// tags and stream parameters.
    /// </summary>
    public class MediaTypeDll
    {
        [DllImport("MediaInfo.dll")]
        private static extern IntPtr MediaInfo_New();
        [DllImport("MediaInfo.dll")]
        private static extern void MediaInfo_Delete(IntPtr handle);
        [DllImport("MediaInfo.dll", CharSet = CharSet.Unicode)]
        private static extern IntPtr MediaInfo_Open(IntPtr handle, string fileName);
        [DllImport("MediaInfo.dll")]
        private static extern void MediaInfo_Close(IntPtr handle);
        [DllImport("MediaInfo.dll", CharSet = CharSet.Unicode)]
        private static extern IntPtr MediaInfo_Get(IntPtr handle, IntPtr streamKind, IntPtr streamNumber, string parameter, IntPtr kindOfInfo, IntPtr kindOfSearch);
        [DllImport("MediaInfo.dll", CharSet = CharSet.Unicode)]
        private static extern IntPtr MediaInfo_Option(IntPtr handle, string option, string value);
        [DllImport("MediaInfo.dll")]
        private static extern IntPtr MediaInfo_Count_Get(IntPtr handle, IntPtr streamKind, IntPtr streamNumber);

        private IntPtr _handle;

        public MediaTypeDll()
        {
            try
            {
                _handle = MediaInfo_New();
            }
            catch (Exception)
            {
                _handle = IntPtr.Zero;
            }
        }

        ~MediaTypeDll()
        {
            if (_handle != IntPtr.Zero)
            {
                MediaInfo_Delete(_handle);
            }
        }

        public int Open(string fileName)
        {
            return _handle == IntPtr.Zero ? 0 : (int)MediaInfo_Open(_handle, fileName);
        }

        public void Close()
        {
            if (_handle != IntPtr.Zero)
            {
                MediaInfo_Close(_handle);
            }
        }

        /// <summary>
        /// A parameter of a stream as text, for example Get(StreamKind.Audio, 0, "BitRate").
        /// </summary>
        public string Get(StreamKind streamKind, int streamNumber, string parameter)
        {
            if (_handle == IntPtr.Zero)
            {
                return "";
            }
            return Marshal.PtrToStringUni(MediaInfo_Get(_handle, (IntPtr)streamKind, (IntPtr)streamNumber, parameter, (IntPtr)1, IntPtr.Zero));
        }

        /// <summary>
        /// Sets or reads a library option; "Info_Version" gives the version, empty when the library
        /// is not there.
        /// </summary>
        public string Option(string option, string value = "")
        {
            if (_handle == IntPtr.Zero)
            {
                return "";
            }
            return Marshal.PtrToStringUni(MediaInfo_Option(_handle, option, value));
        }

        public int Count_Get(StreamKind streamKind)
        {
            return _handle == IntPtr.Zero ? 0 : (int)MediaInfo_Count_Get(_handle, (IntPtr)streamKind, (IntPtr)(-1));
        }

        /// <summary>
        /// Video when the open file has a video stream, else Audio when it has an audio stream,
        /// else Image when it has an image stream; General when none.
        /// </summary>
        public MediaTypes MediaKind
        {
            get
            {
                if (Count_Get(StreamKind.Video) > 0)
                {
                    return MediaTypes.Video;
                }
                if (Count_Get(StreamKind.Audio) > 0)
                {
                    return MediaTypes.Audio;
                }
                if (Count_Get(StreamKind.Image) > 0)
                {
                    return MediaTypes.Image;
                }
                return MediaTypes.General;
            }
        }
    }
}
