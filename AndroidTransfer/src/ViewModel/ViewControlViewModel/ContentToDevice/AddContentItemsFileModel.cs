/*
 * Holds one file chosen for sending to the device as a bindable row, with its name, path, type
 * from the extension, size and duration. Setting FileSize recomputes FileSizeString and
 * FileSizeUnit through GetFileSizeString. Setting FileClassify rebuilds TimeText from the current
 * Time, so Time must be set before FileClassify for the duration to appear. Setting IsChecked
 * raises IsCheckedChangedEvent so that an owner can keep per-category totals in step.
 */
#region NameSpaces

using System;
using AndroidTransfer.Utilities;
using System.Windows.Media;
using SyncLibrary;
using System.Windows;
using AndroidTransfer.View.CustomControl;
using System.Windows.Controls;

using ToolsHelper.MediaInfo;
using ToolsHelper.Tool;
using AndroidTransfer.View.ViewControl.AllToiTunesPC;
using AndroidTransfer.ViewModel.ControlViewModel;
#endregion

namespace AndroidTransfer.ViewModel.ViewControlViewModel.ContentToDevice
{
    public class AddContentItemsFileModel : ViewModelBase
    {
        private string _fileName;

        public string FilePath { get; set; }

        /// <summary>
        /// Signature of the callback the owning view model subscribes to; it receives the row whose
        /// IsChecked was just assigned.
        /// </summary>
        public delegate void IsCheckedChangedHandel(AddContentItemsFileModel model);

        public event IsCheckedChangedHandel IsCheckedChangedEvent;

        /// <summary>
        /// Rows start checked, so a new file counts as selected until something clears it.
        /// </summary>
        private bool _isChecked = true;

        private long _fileSize;

        private string _timeText;

        private string _type;

        private long _time;

        private string _fileClassify;

        private string _fileSizeString;

        private string _fileSizeUnit;

        /// <summary>
        /// Shown as a placeholder until a count is assigned.
        /// </summary>
        private string _fileCount = "-";

        private ImageSource _fileImage;

        public AddContentItemsFileModel()
        {

        }

        //文件名
        public string FileName
        {
            get { return _fileName; }
            set
            {
                _fileName = value;
                OnPropertyChanged("FileName");
            }
        }


        //选中
        public bool IsChecked
        {
            get { return _isChecked; }
            set
            {
                _isChecked = value;
                // The event fires on every assignment, even when the value is unchanged, and
                // before the IsChecked change notification, so handlers already read the new value
                // while bindings update afterwards.
                if (IsCheckedChangedEvent != null)
                {
                    IsCheckedChangedEvent(this);
                }
                OnPropertyChanged("IsChecked");
            }
        }

        //文件大小
        public long FileSize
        {
            get { return _fileSize; }
            set
            {
                _fileSize = value;
                // The display size and unit are recomputed before FileSize itself is announced.
                GetFileSizeString();
                OnPropertyChanged("FileSize");
            }
        }

        //音频视频时间文本
        public string TimeText
        {
            get { return _timeText; }
            set
            {
                _timeText = value;
                OnPropertyChanged("TimeText");
            }
        }

        //文件类型
        public string Type
        {
            get { return _type; }
            set
            {
                _type = value;
                OnPropertyChanged("Type");
            }
        }

        //时间
        public long Time
        {
            get { return _time; }
            set
            {
                _time = value;
                OnPropertyChanged("Time");
            }
        }
        /// <summary>
        /// 分类类型
        /// </summary>
        public string FileClassify
        {
            get
            {
                return _fileClassify;
            }
            set
            {
                _fileClassify = value;
                // No change notification is raised for FileClassify; it only rebuilds TimeText
                // from the current Time, which therefore has to be assigned first.
                SetTimeText();
            }
        }

        /// <summary>
        /// 文件大小字符串
        /// </summary>
        public string FileSizeString
        {
            get
            {
                return _fileSizeString;
            }
            set
            {
                _fileSizeString = value;
                OnPropertyChanged("FileSizeString");
            }
        }

        /// <summary>
        /// 文件大小单位字符串
        /// </summary>
        public string FileSizeUnit
        {
            get
            {
                return _fileSizeUnit;
            }
            set
            {
                _fileSizeUnit = value;
                OnPropertyChanged("FileSizeUnit");
            }
        }

        /// <summary>
        /// 文件个数统计
        /// </summary>
        public string FileCount
        {
            get
            {
                return _fileCount;
            }
            set
            {
                _fileCount = value;
                OnPropertyChanged("FileCount");
            }
        }

        /// <summary>
        /// 文件图片
        /// </summary>
        public ImageSource FileImage
        {
            get
            {
                return _fileImage;
            }
            set
            {
                _fileImage = value;
                OnPropertyChanged("FileImage");
            }
        }
        /// <summary>
        /// Formats Time as a duration in milliseconds: Time 3725000 gives 3725 seconds, m 62 and s
        /// 5; the hour split turns that into h 1 and m 2, and TimeText ends as 01:02:05.
        /// </summary>
        private void SetTimeText()
        {
            long h = 0;
            long m = 0;
            long s = 0;
            // With Time zero or negative, h, m and s stay 0, so a media row without a duration
            // shows 00:00.
            if (Time > 0)
            {
                var totalTime = Time / 1000;
                m = totalTime / 60;
                s = totalTime % 60;
                // Minutes carry into hours only from an hour upward, which leaves m in 0 to 59.
                if (m >= 60)
                {
                    h = m / 60;
                    m = m % 60;
                }
                this.TimeText = h + ":" + m + ":" + s;
            }
            // Applications, books, photos and contacts have no play length, so they show --
            // whatever Time holds.
            if (FileClassify == ContentEnum.Application.ToString() || FileClassify == ContentEnum.Book.ToString() ||
                FileClassify == ContentEnum.Photo.ToString() || FileClassify == ContentEnum.Contact.ToString())
            {
                this.TimeText = "--";
                return;
            }
            // Under an hour only minutes and seconds are shown, each padded to two digits, as in
            // 05:09.
            if (h == 0)
            {
                //minute及second不为0
                this.TimeText = m.ToString("00") + ":" + s.ToString("00");
            }
            else
            {
                this.TimeText = h.ToString("00") + ":" + m.ToString("00") + ":" + s.ToString("00");
            }
        }

        //文件大小转换
        public void GetFileSizeString()
        {
            double _doublebyte;

            // Scales by 1024 per step and picks the localized unit: 1572864 bytes becomes 1536 KB,
            // then 1.5, so the unit is the MB text and FileSizeString is 1.50; under 1024 bytes
            // the value stays unscaled, so 500 shows as 500.00.
            if (FileSize < 1024)
            {

                _doublebyte = (double)FileSize;
                // Each unit is padded with a space on both sides for placement next to the number.
                FileSizeUnit = " " + LanguageResManager.GetResourceValue("MSG_Size_B") + " ";
            }
            else
            {
                _doublebyte = (double)FileSize / 1024;
                if (_doublebyte >= 1024)
                {
                    _doublebyte = _doublebyte / 1024;
                    if (_doublebyte >= 1024)
                    {
                        _doublebyte = _doublebyte / 1024;
                        if (_doublebyte < 1024)
                        {
                            FileSizeUnit = " " + LanguageResManager.GetResourceValue("MSG_Size_GB") + " ";
                        }
                    }
                    else
                    {
                        FileSizeUnit = " " + LanguageResManager.GetResourceValue("MSG_Size_MB") + " ";
                    }
                }
                else
                {
                    FileSizeUnit = " " + LanguageResManager.GetResourceValue("MSG_Size_KB") + " ";
                }

            }
            // Rounds to two places with midpoints going away from zero, then always prints exactly
            // two decimals.
            _doublebyte = Math.Round(_doublebyte, 2, MidpointRounding.AwayFromZero);
            FileSizeString = _doublebyte.ToString("0.00");
        }

    }
}
