/*
 * Base class for builders that make photo thumbnails and sync them to an iOS device. A constructor
 * stores the device or devices and then fills thumbDict once, based on the iOS version, to record
 * which thumbnail kinds this code creates itself. Derived classes implement the three abstract
 * sync methods and use the shared helpers. The image helpers draw a decoded Image into new
 * fixed-size Bitmaps by cropping, stretching or centring it, and GetByteData turns a Bitmap into
 * raw pixel bytes. The other helpers parse asset ID strings into integers, write integers as
 * big-endian byte slices, classify the source device and put paths into device form.
 */
using System;
using System.Drawing;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Drawing.Imaging;
using System.Text;

using ToolsHelper.SysLog;
using IPhoneConnector;
using SyncLibrary.IPodDevice.FileSystems;
using SyncLibrary.Parsers.iTunesCDB.Sync;

namespace SyncLibrary.Transfer.Util.Photo
{
    public abstract class AbstractPhotoThmb
    {
        /// <summary>
        /// 输出路径
        /// </summary>
        public string OutPutFolder = @"C:\Users\devuser\Desktop\Out Put\{0}";
        /// <summary>
        /// 源设备
        /// </summary>
        public IPhone _ipod;
        /// <summary>
        /// 目标设备
        /// </summary>
        public IPhone _targetIPod;
        /// <summary>
        /// 是否输出
        /// </summary>
        public bool IsOutPut;
        /// <summary>
        /// 是否是pad 设备
        /// </summary>
        public bool IsPadDevices;
        /// <summary>
        /// 是否生成thmbimage data
        /// </summary>
        public bool IsCreateThumData;

        /// <summary>
        /// Maps each of nine thumbnail type codes to true when this code creates that thumbnail
        /// itself, or false when it is left to be set elsewhere.
        /// </summary>
        public Dictionary<Int32, bool> thumbDict = new Dictionary<int, bool>();

        /// <summary>
        /// Stays true for a null device, an empty or unparseable ProductVersion, and versions below
        /// 7.0; any parsed version from 7.0 up sets it false.
        /// </summary>
        public bool isFullCreate = true;
        /// <summary>
        /// 传输到设备
        /// </summary>
        protected bool _isToDevice;

        /// <summary>
        /// The source device drives both the version check and CheckDeviceType; the output folder
        /// is created only if IsOutPut is already true at this point.
        /// </summary>
        public AbstractPhotoThmb(IPhone ipod)
        {
            _ipod = ipod;
            CreateDeviceThumType(ipod);
            if (IsOutPut)
            {
                string OutFolder = string.Format(OutPutFolder, "");
                if (!Directory.Exists(OutFolder))
                {
                    Directory.CreateDirectory(OutFolder);
                }
            }
        }

        /// <summary>
        /// Thumbnail kinds follow the target device's iOS version, while CheckDeviceType still
        /// reads the source device; this constructor creates no output folder.
        /// </summary>
        public AbstractPhotoThmb(IPhone ipod, IPhone targetIpod)
        {
            this._ipod = ipod;
            this._targetIPod = targetIpod;
            CreateDeviceThumType(this._targetIPod);
        }
        /// <summary>
        /// 创建设备缩略图
        /// </summary>
        /// <param name="ipod"></param>
        private void CreateDeviceThumType(IPhone ipod)
        {
            // A null device leaves thumbDict empty and isFullCreate at its default of true.
            if (ipod == null)
            {
                return;
            }
            string model = ipod.ProductVersion;
            try
            {
                if (!string.IsNullOrEmpty(model))
                {
                    // Adds all nine kinds as false before parsing; if parsing then throws or the
                    // version is below 7.0, the full-create branch below replaces them with true.
                    SetNoCreateType();
                    // Version needs at least major.minor, so a one-part string such as "9" throws
                    // ArgumentException and the catch picks full creation; "6.1.3" picks full
                    // creation too, while "10.3.1" does not.
                    Version version = new Version(model);
                    //ios9
                    if (version >= new Version("9.0.0"))
                    {
                        isFullCreate = false;
                    }
                    else if (version >= new Version("8.0.0") && version < new Version("9.0.0"))
                    {
                        //ios8
                        isFullCreate = false;
                    }
                    else if (version >= new Version("7.0.0") && version < new Version("8.0.0"))
                    {
                        //相对 ios7 版本
                        isFullCreate = false;
                    }
                    else if (version < new Version("7.0.0"))
                    {
                        isFullCreate = true;
                    }
                }
            }
            catch (Exception ex)
            {

                isFullCreate = true;
            }

            //设备创建全部缩略图
            if (isFullCreate)
            {
                // Clear is needed because SetNoCreateType may already have added these keys, and
                // Dictionary.Add throws on a duplicate key.
                thumbDict.Clear();
                thumbDict.Add(3141, true);
                thumbDict.Add(4040, true);
                thumbDict.Add(4031, true);
                thumbDict.Add(4032, true);
                thumbDict.Add(32, true);
                thumbDict.Add(120, true);
                thumbDict.Add(4140, true);
                thumbDict.Add(4131, true);
                thumbDict.Add(4132, true);
            }
        }
        /// <summary>
        /// 设置所有需要外部设定的缩略图
        /// </summary>
        private void SetNoCreateType()
        {
            thumbDict.Add(3141, false);
            thumbDict.Add(4040, false);
            thumbDict.Add(4031, false);
            thumbDict.Add(4032, false);
            thumbDict.Add(32, false);
            thumbDict.Add(120, false);
            thumbDict.Add(4140, false);
            thumbDict.Add(4131, false);
            thumbDict.Add(4132, false);
        }

        /// <summary>
        /// Left to derived classes; nothing in this class calls these three methods.
        /// </summary>
        public abstract bool CreateSyncImage(string targetPath);

        public abstract void UpdateSyncPhotoItem(PhotoModel photoItem, string AssetID);

        public abstract void UpdateSyncPhotoPath(string photoSource, string AssetID);

        /// <summary>
        /// 传输进度
        /// </summary>
        public delegate void WritePhotoProgressHandler(long writeByte);
        /// <summary>
        /// 传输进度事件
        /// </summary>
        public event WritePhotoProgressHandler WritePhotoProgressEvent;
        /// <summary>
        /// Raises WritePhotoProgressEvent with the byte count only when a handler is attached.
        /// </summary>
        public void OnWritePhotoProgressEvent(long writeByte)
        {
            if (WritePhotoProgressEvent != null)
            {
                WritePhotoProgressEvent(writeByte);
            }
        }

        /// <summary>
        /// 获取空气锁ID
        /// </summary>
        /// <param name="AssetID"></param>
        /// <returns></returns>
        public int GetAirLockImageId(string AssetID)
        {
            // Strips leading zeros and dashes, then parses all-digit text as decimal and anything
            // else as hex: "00123" gives 123 and "-00A1" gives 161. Input made only of zeros and
            // dashes becomes "", which CheckIsNumber accepts, so Convert.ToInt32 throws and the
            // catch logs the error and returns 0, as it does for any other failed parse.
            int resultid = 0;
            try
            {
                if (string.IsNullOrEmpty(AssetID))
                    resultid = 0;
                else
                {
                    AssetID = GetNumberAssetID(AssetID);
                    if (AssetID == "0")
                    {
                        resultid = 0;
                    }

                    if (!CheckIsNumber(AssetID))
                    {
                        AssetID = "0x" + AssetID;
                        // Base-16 conversion accepts the 0x prefix, so "1F" becomes "0x1F" and
                        // then 31.
                        resultid = Convert.ToInt32(AssetID, 16);
                    }
                    else
                    {
                        // char.IsNumber also accepts non-ASCII digit characters, which
                        // Convert.ToInt32 rejects; such input ends in the catch with 0.
                        resultid = Convert.ToInt32(AssetID);
                    }
                }
            }
            catch (Exception ex)
            {
                resultid = 0;
                LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message), LogMessager.LogMessageType.Error);

            }
            return resultid;
        }
        /// <summary>
        /// 获取asset id数字
        /// </summary>
        /// <param name="FormatString"></param>
        /// <returns></returns>
        private string GetNumberAssetID(string FormatString)
        {
            // Returns an empty string when no character counts, because startIndex stays
            // -1; for example "00" gives "".
            string result = "";
            if (!string.IsNullOrEmpty(FormatString))
            {
                int startIndex = -1;
                // Finds the first character that is neither '0' nor '-' and keeps everything from
                // there unchanged, so later zeros or dashes stay: "0-0120" gives "120".
                for (int i = 0; i < FormatString.Length; i++)
                {
                    if (FormatString[i].ToString() != "0")
                    {
                        if (FormatString[i].ToString() != "-")
                        {
                            startIndex = i;
                            break;
                        }
                    }
                }
                if (startIndex >= 0)
                {
                    result = FormatString.Substring(startIndex, FormatString.Length - startIndex);
                }
            }
            return result;
        }
        /// <summary>
        /// 检查是不是数值
        /// </summary>
        /// <param name="CheckValues"></param>
        /// <returns></returns>
        public bool CheckIsNumber(string CheckValues)
        {
            // Starts as true, so null or empty input counts as a number; otherwise every character
            // must pass char.IsNumber.
            bool result = true;
            if (!string.IsNullOrEmpty(CheckValues))
            {
                int len = CheckValues.Length;
                for (int i = 0; i < len; i++)
                {
                    if (char.IsNumber(CheckValues[i]) == false)
                    {
                        result = false;
                        break;
                    }
                }
            }
            return result;
        }
        /// <summary>
        /// 逆向8位byte数据
        /// </summary>
        /// <returns></returns>
        public byte[] ReverseByte(int Values, int length)
        {
            // Convert.ToUInt64 throws OverflowException for a negative Values. On a little-endian
            // host the reversed array is big-endian, and the copy takes length bytes starting at
            // index length, so Values 0x01020304 with length 4 gives 01 02 03 04. A length above 4
            // runs past the eight bytes, and Array.Copy throws.
            byte[] bytes = BitConverter.GetBytes(Convert.ToUInt64(Values));
            byte[] reverse = Enumerable.Reverse(bytes).ToArray();
            byte[] newBytes = new byte[length];
            Array.Copy(reverse, length, newBytes, 0, length);
            return newBytes;
        }
        /// <summary>
        /// 将Bitmap的数据转化为Byte[]
        /// </summary>
        /// <param name="bmp"></param>
        /// <returns></returns>
        public byte[] GetByteData(Bitmap bmp)
        {
            // Rows can be padded so that Stride is larger than Width times the bytes per pixel;
            // the array holds Stride*Height bytes, padding included, in the bitmap's own pixel
            // format.
            var data = bmp.LockBits(new Rectangle(0, 0, bmp.Width, bmp.Height), ImageLockMode.ReadOnly, bmp.PixelFormat);
            //创建byte
            var bytes = new byte[data.Stride * data.Height];
            //通过Marshal 类的 Copy 方法直接获取数据，速度远远大于GetPixel
            System.Runtime.InteropServices.Marshal.Copy(data.Scan0, bytes, 0, bytes.Length);
            //解锁内存区域
            bmp.UnlockBits(data);
            return bytes;
        }

        /// <summary>
        /// 检测设备类型
        /// </summary>
        /// <returns></returns>
        public DeviceTypeEnum CheckDeviceType()
        {
            // Reads the source device's family name; any name that contains neither "iPad" nor
            // "iPhone" is reported as iPod.
            string DeviceType = this._ipod.DeviceInfo.Family.ToString();
            if (DeviceType.Contains("iPad"))
            {
                return DeviceTypeEnum.iPad;
            }
            else if (DeviceType.Contains("iPhone"))
            {
                return DeviceTypeEnum.iPhone;
            }
            else
            {
                return DeviceTypeEnum.iPod;
            }

        }
        /// <summary>
        /// 生成按裁剪比调整的Bitmap
        /// </summary>
        /// <param name="originalImage">原始图片</param>
        /// <returns></returns>
        public Bitmap GenerateResizedImage(Image originalImage, int formatWidth, int formatHeigth, string outputPath, PixelFormat pixelformat, string cuttype, bool IsAddline)
        {
            try
            {
                // Crops a centred region of the source and scales it into a new formatWidth by
                // formatHeigth bitmap.
                int thumbnailWidth = formatWidth;
                int thumbnailHeight = formatHeigth;
                Bitmap bmp = new Bitmap(thumbnailWidth, thumbnailHeight, pixelformat);
                Graphics g = Graphics.FromImage(bmp);
                g.CompositingQuality = System.Drawing.Drawing2D.CompositingQuality.HighSpeed;
                g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighSpeed;
                g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.High;
                g.DrawRectangle(new Pen(Color.Black), 0, 0, bmp.Width, bmp.Height);
                int newWidth = thumbnailWidth;
                int newHeight = thumbnailHeight;
                Rectangle rect;
                // With IsAddline the image goes one pixel in from the top-left and three pixels
                // smaller, so a strip of the black fill shows around it.
                if (IsAddline)
                {
                    rect = new Rectangle(1, 1, newWidth - 3, newHeight - 3);
                }
                else
                {
                    rect = new Rectangle(0, 0, newWidth, newHeight);
                }
                // 重复绘制图片
                g.FillRectangle(Brushes.Black, 0, 0, thumbnailWidth, thumbnailWidth);

                int newOffset;
                int oldOffset;
                int drafWidth = 0;
                // For "H" the crop is Height wide and moved right by (Width-Height)/2; otherwise
                // it is Width wide and moved down by (Height-Width)/2; its height is the crop
                // width scaled by the target's height-to-width ratio. For example, a 4000x3000
                // source into 120x120 with "H" reads (500,0,3000,3000).
                if (cuttype == "H")
                {
                    // newOffset is the x and oldOffset the y of the source crop.
                    newOffset = (originalImage.Width - originalImage.Height) / 2;
                    oldOffset = 0;
                    drafWidth = originalImage.Height;
                    newHeight = (originalImage.Height) * newHeight / newWidth;
                }
                else
                {
                    newOffset = 0;
                    oldOffset = (originalImage.Height - originalImage.Width) / 2;
                    drafWidth = originalImage.Width;
                    newHeight = (originalImage.Width) * newHeight / newWidth;
                }
                // 复制到指定大小的画板中
                g.DrawImage(originalImage, rect,
                    new Rectangle(newOffset, oldOffset, drafWidth, newHeight), GraphicsUnit.Pixel);

                // 保存
                if (IsOutPut && !string.IsNullOrEmpty(outputPath))
                {
                    if (File.Exists(outputPath))
                    {
                        File.Delete(outputPath);
                    }
                    bmp.Save(outputPath);
                }
                return bmp;
            }
            catch (Exception ex)
            {
                LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message), LogMessager.LogMessageType.Error);
                return null;
            }
        }
        /// <summary>
        /// 生成按划定比例缩放的Bitmap
        /// </summary>
        /// <param name="originalImage"></param>
        /// <param name="scalwidth"></param>
        /// <param name="scalheight"></param>
        /// <returns></returns>
        public Bitmap SuchAsScalingImage(Image originalImage, int scalwidth, int scalheight, bool isFillRectangle)
        {
            // Stretches the whole source into the target rectangle on a 16-bit RGB555 canvas,
            // without keeping the aspect ratio.
            Bitmap bmp = new Bitmap(scalwidth, scalheight, PixelFormat.Format16bppRgb555);
            Graphics g = Graphics.FromImage(bmp);
            g.CompositingQuality = System.Drawing.Drawing2D.CompositingQuality.HighSpeed;
            g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighSpeed;
            g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.High;
            g.DrawRectangle(new Pen(Color.White), 0, 0, scalwidth, scalheight);
            // 重复绘制图片
            Rectangle rect;
            // With isFillRectangle the canvas is painted white and the image goes into an area at
            // the top-left that is 9 pixels narrower and 8 shorter, leaving a white margin on the
            // right and bottom; on a 100x100 canvas it draws into 91x92.
            if (isFillRectangle == true)
            {
                g.FillRectangle(Brushes.White, 0, 0, bmp.Width, bmp.Height);
                rect = new Rectangle(0, 0, scalwidth - 9, scalheight - 8);
            }
            else
            {
                rect = new Rectangle(0, 0, scalwidth, scalheight);
            }
            g.DrawImage(originalImage, rect,
                     new Rectangle(0, 0, originalImage.Width, originalImage.Height), GraphicsUnit.Pixel);
            return bmp;
        }
        /// <summary>
        /// Paints the canvas black for pad devices and white otherwise, then copies the source
        /// centred at 1:1 scale.
        /// </summary>
        public Bitmap SuchAsScalingSmallImage(Image originalImage, int scalwidth, int scalheight)
        {
            Bitmap bmp = new Bitmap(scalwidth, scalheight, PixelFormat.Format16bppRgb555);
            Graphics g = Graphics.FromImage(bmp);
            g.CompositingQuality = System.Drawing.Drawing2D.CompositingQuality.HighQuality;
            g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
            g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.High;
            if (this.IsPadDevices == true)
            {
                // 重复绘制图片
                g.DrawRectangle(new Pen(Color.Black), 0, 0, scalwidth, scalheight);
                g.FillRectangle(Brushes.Black, 0, 0, scalwidth, scalheight);
            }
            else
            {
                g.DrawRectangle(new Pen(Color.White), 0, 0, scalwidth, scalheight);
                g.FillRectangle(Brushes.White, 0, 0, scalwidth, scalheight);
            }

            // These offsets centre the source: an 80x60 image on a 100x100 canvas starts at
            // (10,20). A source larger than the canvas gives negative offsets, so only its middle
            // stays on the canvas.
            int offsetx = (scalwidth - originalImage.Width) / 2;
            int offsety = (scalheight - originalImage.Height) / 2;

            // 重复绘制图片
            Rectangle rect = new Rectangle(offsetx, offsety, scalwidth, scalwidth);

            // Source and destination rectangles are the same square with scalwidth sides, so
            // nothing is scaled and at most that square of the source is copied.
            g.DrawImage(originalImage, rect,
                     new Rectangle(0, 0, scalwidth, scalwidth), GraphicsUnit.Pixel);
            return bmp;
        }
        /// <summary>
        /// 生成适配Ipad的缩略图
        /// </summary>
        /// <param name="originalImage"></param>
        /// <param name="scalwidth"></param>
        /// <param name="scalheight"></param>
        /// <returns></returns>
        public Bitmap iPadSuchAsScalingImage(Image originalImage, int scalwidth, int scalheight)
        {
            // Stretches the whole source to fill the canvas exactly, with no background fill and
            // no aspect-ratio correction.
            Bitmap bmp = new Bitmap(scalwidth, scalheight, PixelFormat.Format16bppRgb555);
            Graphics g = Graphics.FromImage(bmp);
            g.CompositingQuality = System.Drawing.Drawing2D.CompositingQuality.HighSpeed;
            g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighSpeed;
            g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.High;
            Rectangle rect = new Rectangle(0, 0, scalwidth, scalheight);

            g.DrawImage(originalImage, rect,
                     new Rectangle(0, 0, originalImage.Width, originalImage.Height), GraphicsUnit.Pixel);
            return bmp;
        }

        /// <summary>
        /// 过滤系统发向设备的数据路径
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        public string FilterImagePath(string path)
        {
            // Turns backslashes into forward slashes and makes sure the path starts with a slash,
            // so "Photos\\a.jpg" gives "/Photos/a.jpg"; null or empty input gives "", not null.
            if (string.IsNullOrEmpty(path))
            {
                return "";
            }
            path = path.Replace("\\", "/");
            if (path[0].ToString() != "/")
            {
                path = "/" + path;
            }
            return path;
        }
    }
}
