/*
 * Turns one photo into a device photo file for the sync layer. An UpdateSyncPhotoItem or
 * UpdateSyncPhotoPath call must come first, because it sets the asset id and the source path and
 * clears the per-photo buffers that CreateSyncImage reads. CreateSyncImage then has
 * ReadOriginalImageData load the raw bytes into imgByte and decode a small preview. It tries a WPF
 * downscale-and-crop to a square JPEG first, and falls back to a full GDI+ decode. The preview is
 * cut to a centered square of at most 200x200, the 4031 and 120 thumbnails are built from it as
 * thumbDict allows, and everything is written through one IPhoneFile.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Text;
using System.IO;
using System.Drawing.Imaging;
using System.Windows.Media.Imaging;
using System.Diagnostics;

using ToolsHelper.SysLog;
using IPhoneConnector;
using SyncLibrary.Parsers.iTunesCDB.Sync;
using SyncLibrary.Transfer.MediaTrans;

namespace SyncLibrary.Transfer.Util.Photo
{
    /// <summary>
    /// Builds a single device photo file: the original bytes, the 4031 and 120 thumbnails, then a
    /// fixed big-endian header with the trailing tag "imth".
    /// </summary>
    public class PhotoSpecialAirlock : AbstractPhotoThmb
    {
        /// <summary>
        /// Holds a local file path when _isToDevice is false and a device path when it is true; the
        /// device form is normalized by FilterImagePath before it is opened.
        /// </summary>
        private string _sourceImgPath = "";
        /// <summary>
        /// Byte length of the original image, set by ReadOriginalImageData and used as the start of
        /// the thumbnail data when the 120 offset is computed; it stays zero until a read succeeds.
        /// </summary>
        private int sourceoffset = 0;
        /// <summary>
        /// Raw bytes of the source file, written unchanged at the start of the output;
        /// CreateSyncImage sets it back to null after writing.
        /// </summary>
        private byte[] imgByte = null;
        /// <summary>
        /// Numeric id derived from the asset id string; CreateSyncImage refuses to run while it is
        /// 0.
        /// </summary>
        private int _airlockImgId;
        private AirSync _photoSync;
        private PhotoAirSync _photoAirSync;

        private PhotoModel _photoItem;
        /// <summary>
        /// The base constructor builds thumbDict from this device's version before _photoSync is
        /// stored.
        /// </summary>
        public PhotoSpecialAirlock(IPhone ipod, AirSync airSync)
            : base(ipod)
        {
            this._photoSync = airSync;
            // False means the source is read from the local disk and the file is written to _ipod.
            this._isToDevice = false;
        }
        /// <summary>
        /// Same setup as the AirSync constructor, keeping a PhotoAirSync instead.
        /// </summary>
        public PhotoSpecialAirlock(IPhone ipod, PhotoAirSync airSync)
            : base(ipod)
        {
            this._photoAirSync = airSync;
            this._isToDevice = false;
        }
        /// <summary>
        /// Copy mode between two devices: the source photo is read from ipod, the file is written
        /// to targetiPod, and thumbDict follows targetiPod's version.
        /// </summary>
        public PhotoSpecialAirlock(IPhone ipod, IPhone targetiPod, AirSync airSync)
            : base(ipod, targetiPod)
        {
            this._photoSync = airSync;
            this._isToDevice = true;
        }
        /// <summary>
        /// 设置photoitem信息
        /// </summary>
        /// <param name="photoItem"></param>
        public override void UpdateSyncPhotoItem(PhotoModel photoItem, string AssetID)
        {
            // An empty or unparsable asset id gives 0, which later makes CreateSyncImage return
            // false.
            _airlockImgId = GetAirLockImageId(AssetID);
            _photoItem = photoItem;
            // The path is read according to the current _isToDevice, so a PhotoModel path must be
            // local for the single-device constructors and a device path for the two-device one.
            this._sourceImgPath = photoItem.PhotoPath;
            // Resetting the offset and buffer keeps data from the previous photo out of the next
            // file.
            this.sourceoffset = 0;
            this.imgByte = null;
        }
        /// <summary>
        /// 更新同步图片路径
        /// </summary>
        /// <param name="photoSource"></param>
        /// <param name="AssetID"></param>
        public override void UpdateSyncPhotoPath(string photoSource, string AssetID)
        {
            _airlockImgId = GetAirLockImageId(AssetID);
            this._sourceImgPath = photoSource;
            this.sourceoffset = 0;
            this.imgByte = null;
            // This switches any instance into device mode, whichever constructor was used;
            // thumbDict is not rebuilt and keeps the table made at construction.
            this._isToDevice = true;
            // From here on the source is read from _ipod and the file is written back to the same
            // device.
            this._targetIPod = _ipod;
        }
        /// <summary>
        /// 生成空气锁
        /// </summary>
        public override bool CreateSyncImage(string targetPath)
        {
            #region 检查传入参数
            // Device mode needs both ends, because it reads from _ipod and writes to _targetIPod;
            // local mode only needs _ipod.
            if (this._isToDevice)
            {
                if (this._ipod == null)
                {
                    LogMessager.WriteInfo("Error:CreatePhotoAirlock[WriterImage] - iphone IsNull!");
                    return false;
                }
                if (this._targetIPod == null)
                {
                    LogMessager.WriteInfo("Error:CreatePhotoAirlock[WriterImage] - target iphone IsNull!");
                    return false;
                }
            }
            else
            {
                if (this._ipod == null)
                {
                    LogMessager.WriteInfo("Error:CreatePhotoAirlock[WriterImage] - iphone IsNull!");
                    return false;
                }
            }
            // A zero id also covers an empty or unparsable AssetID from GetAirLockImageId.
            if (_airlockImgId == 0)
            {
                LogMessager.WriteInfo("Error:CreatePhotoAirlock[WriterImage] - AirlockImgId IsNull!");
                return false;
            }
            if (string.IsNullOrEmpty(this._sourceImgPath))
            {
                LogMessager.WriteInfo("Error:CreatePhotoAirlock[WriterImage] - SourceImgPath IsNull!");
                return false;
            }
            #endregion
            //读取原始图片
            Image compressImage = ReadOriginalImageData();
            // Null covers a missing or empty source file, a read error and a decode failure, each
            // logged in ReadOriginalImageData.
            if (compressImage == null)
            {
                return false;
            }
            // A center-cropped square, scaled to 200x200 when the source is larger.
            Image scalImage = GetOriginalCutScalingThumb(compressImage, 200, 200);
            if (scalImage == null)
            {
                return false;
            }
            // Empty rather than null, so the Length sums below stay valid when a type is skipped.
            byte[] AirlockImageTypeNewdata_4031 = new byte[0];
            byte[] AirlockImageTypeNewdata_120 = new byte[0];
            // When the entry is false, as for iOS 7 and later, no 4031 data is written and its
            // size field in the header becomes 0.
            if (thumbDict[4031])
            {
                //生成type4031缩略图
                AirlockImageTypeNewdata_4031 = Createithmb_4031_Image(scalImage);
                if (AirlockImageTypeNewdata_4031 == null || AirlockImageTypeNewdata_4031.Length == 0)
                {
                    LogMessager.WriteInfo("Error:CreatePhotoAirlock[WriterImage] - Formatted image '4031' failure!");
                    return false;
                }
            }
            if (thumbDict[120])
            {
                //生成120X120图片新
                AirlockImageTypeNewdata_120 = Createithmb_120_Image(scalImage);
                if (AirlockImageTypeNewdata_120 == null || AirlockImageTypeNewdata_120.Length == 0)
                {
                    LogMessager.WriteInfo("Error:CreatePhotoAirlock[WriterImage] - Formatted image '120X120' failure!");
                    return false;
                }
            }
            // Only the byte arrays are needed from here on.
            scalImage.Dispose();
            compressImage.Dispose();
            // Deleting first makes OpenMode.WriteNew start from an empty file.
            if (_isToDevice)
            {
                if (_targetIPod.ItemExists(targetPath))
                {
                    _targetIPod.DeleteFile(targetPath);
                }
            }
            else
            {
                if (_ipod.ItemExists(targetPath))
                {
                    _ipod.DeleteFile(targetPath);
                }
            }
            // The path is normalized only after the delete step, so ItemExists and DeleteFile see
            // the path as passed in, while the new file is opened at the normalized one.
            targetPath = FilterImagePath(targetPath);
            IPhoneFile airlock = null;
            if (_isToDevice)
            {
                airlock = new IPhoneFile(_targetIPod, targetPath, OpenMode.WriteNew);
            }
            else
            {
                airlock = new IPhoneFile(_ipod, targetPath, OpenMode.WriteNew);
            }
            // Any nonzero open state counts as failure, and the method returns before writing
            // anything.
            if (airlock._openState != 0)
            {
                return false;
            }

            //1.写入原始图片字节流
            airlock.Write(imgByte, 0, imgByte.Length);
            // The three progress reports add up to imgByte.Length in total.
            OnWritePhotoProgressEvent(imgByte.Length - AirlockImageTypeNewdata_4031.Length - AirlockImageTypeNewdata_120.Length);
            //3.写入 type 4031 fimage 集
            airlock.Write(AirlockImageTypeNewdata_4031, 0, AirlockImageTypeNewdata_4031.Length);
            OnWritePhotoProgressEvent(AirlockImageTypeNewdata_4031.Length);
            airlock.Write(AirlockImageTypeNewdata_120, 0, AirlockImageTypeNewdata_120.Length);
            OnWritePhotoProgressEvent(AirlockImageTypeNewdata_120.Length);
            //2.写入 image list 标识符 4036/fmia
            byte[] imagelist = ReverseByte(4036, 4);
            airlock.Write(imagelist, 0, imagelist.Length);
            //4.写入 image list 图片 offset
            byte[] imageListOffset = new byte[4];
            airlock.Write(imageListOffset, 0, imageListOffset.Length);

            byte[] imgbytelength = ReverseByte(this.imgByte.Length, 4);
            airlock.Write(imgbytelength, 0, imgbytelength.Length);

            //3.写入 image list 字段 图片数 3041/lmai
            byte[] imageimagecount = ReverseByte(3041, 4);
            airlock.Write(imageimagecount, 0, imageimagecount.Length);



            byte[] imglength = ReverseByte(this.imgByte.Length, 4);
            airlock.Write(imglength, 0, imglength.Length);

            // Written as 0 when thumbDict skips the 4031 thumbnail.
            byte[] imgFTbytelength = ReverseByte(AirlockImageTypeNewdata_4031.Length, 4);
            airlock.Write(imgFTbytelength, 0, imgFTbytelength.Length);

            byte[] value = ReverseByte(4031, 4);
            airlock.Write(value, 0, value.Length);

            // The byte offset right after the original image and the 4031 data, which is where the
            // 120 data starts.
            int thumbnail120Offset = this.sourceoffset + AirlockImageTypeNewdata_4031.Length;

            // For a 2,000,000-byte original with the 4031 data built, this is 2,012,640, written
            // as 00 1E B5 E0.
            byte[] offsethex = ReverseByte(thumbnail120Offset, 4);
            airlock.Write(offsethex, 0, offsethex.Length);

            // Size of a 120x120 thumbnail at 2 bytes per pixel: 28800.
            int width = 120 * 120 * 2;
            byte[] formatWidth = ReverseByte(width, 4);
            byte[] rotationAngle = new byte[4];

            int formatheight = 32;
            byte[] formatHeigth = ReverseByte(formatheight, 4);

            byte[] unknownFlag = new byte[4];

            int imgenid = 3;
            byte[] ent_flag = ReverseByte(imgenid, 4);

            int imgorder = 12;
            byte[] ent_order = ReverseByte(imgorder, 4);

            // The file layout follows this write order, not the order the arrays were built in:
            // 28800, four zero bytes, 32, four zero bytes, 3 and 12.
            airlock.Write(formatWidth, 0, formatWidth.Length);
            airlock.Write(rotationAngle, 0, rotationAngle.Length);
            airlock.Write(formatHeigth, 0, formatHeigth.Length);
            airlock.Write(unknownFlag, 0, unknownFlag.Length);
            airlock.Write(ent_flag, 0, ent_flag.Length);
            airlock.Write(ent_order, 0, ent_order.Length);

            // The total file size, as the data plus an 88-byte header; the header written below
            // adds up to 88 bytes.
            int imageproperty = imgByte.Length + AirlockImageTypeNewdata_4031.Length + AirlockImageTypeNewdata_120.Length + 88;
            // This is the data length without the header; with a 2,000,000-byte original and both
            // thumbnails it is 2,041,440, and imageproperty is 2,041,528.
            int imageList = imageproperty - 88;
            byte[] CurIImgByte = ReverseByte(imageList, 4);
            // Counting the writes gives 32 bytes for the eight fields before the six-field block,
            // 24 for that block, then this 4, an 8-byte zero block and five more 4-byte fields
            // ending in the tag, 88 in all.
            airlock.Write(CurIImgByte, 0, CurIImgByte.Length);

            int imageUniqueId = _airlockImgId;
            byte[] currentNumByte = new byte[8];
            airlock.Write(currentNumByte, 0, currentNumByte.Length);

            byte[] uts_gpmh = new byte[4];
            airlock.Write(uts_gpmh, 0, uts_gpmh.Length);

            // For the asset id "00-1a2b" the id is 6699, written as 00 00 1A 2B.
            byte[] imagesUniueId = ReverseByte(imageUniqueId, 4);
            airlock.Write(imagesUniueId, 0, imagesUniueId.Length);

            byte[] CurIMTotalLenByte = ReverseByte(imageproperty, 4);
            airlock.Write(CurIMTotalLenByte, 0, CurIMTotalLenByte.Length);

            int ft = 2;
            byte[] list_flag = ReverseByte(ft, 4);
            airlock.Write(list_flag, 0, list_flag.Length);

            // Default encoding is fine because the tag is ASCII.
            byte[] iphmhdr = System.Text.Encoding.Default.GetBytes("imth");
            airlock.Write(iphmhdr, 0, iphmhdr.Length);

            airlock.Close();
            // Releases the large buffers so a reused instance holds no old image.
            imgByte = null;
            AirlockImageTypeNewdata_4031 = null;
            AirlockImageTypeNewdata_120 = null;

            imagelist = null;
            imageListOffset = null;
            imgbytelength = null;
            imageimagecount = null;
            imglength = null;
            imgFTbytelength = null;
            value = null;
            offsethex = null;
            return true;
        }
        /// <summary>
        /// 读取原始图片数据
        /// </summary>
        /// <returns></returns>
        private Image ReadOriginalImageData()
        {
            Image bmp;
            try
            {
                // Local mode reads the source from disk and device mode reads it from _ipod; in
                // both cases the whole file goes into imgByte.
                if (!this._isToDevice)
                {
                    #region 读取原始图片
                    if (!File.Exists(_sourceImgPath))
                    {
                        LogMessager.WriteInfo("Error:CreatePhotoAirlock[WriterImage] - SourceImgPath No Exists. failed 1");
                        return null;
                    }
                    // Reads the whole file into imgByte; files over 2 GB overflow the int cast.
                    FileStream fs = new FileStream(_sourceImgPath, System.IO.FileMode.Open, System.IO.FileAccess.Read);
                    BinaryReader reader = new BinaryReader(fs);
                    imgByte = reader.ReadBytes((int)reader.BaseStream.Length);
                    reader.Close();
                    fs.Close();
                    #endregion
                }
                else
                {
                    // Existence is tested with the path as stored, and the path is normalized only
                    // afterwards for the open.
                    if (!_ipod.ItemExists(this._sourceImgPath))
                    {
                        LogMessager.WriteInfo("Error:CreatePhotoAirlock[WriterImage] - SourceImgPath No Exists. failed 2!");
                        return null;
                    }
                    this._sourceImgPath = FilterImagePath(_sourceImgPath);
                    IPhoneFile sourcefile = new IPhoneFile(_ipod, this._sourceImgPath, OpenMode.Read);
                    //创建存储图片的字节流
                    imgByte = new byte[sourcefile.Length];
                    sourcefile.Read(imgByte, 0, imgByte.Length);
                    sourcefile.Close();
                }

                if (imgByte != null && imgByte.Length != 0)
                {
                    // Records where the thumbnail data starts in the output file.
                    sourceoffset = imgByte.Length;
                }
                else
                {
                    LogMessager.WriteInfo("Error:CreatePhotoAirlock[WriterImage] - Source Image Read Faild!");
                    return null;
                }
            }
            catch (Exception ex)
            {
                // Clearing imgByte makes the check below return null for any read error.
                imgByte = null;
                LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message), LogMessager.LogMessageType.Error);
            }
            if (imgByte == null)
            {
                return null;
            }
            bmp = null;
            try
            {
                //使用thumb  缩小image
                MemoryStream ms = GetThumbnailDataFromStream(imgByte);
                if (ms != null)
                {
                    ms.Position = 0;
                    using (Image tmp = Image.FromStream(ms))
                    {
                        // Copying into a new Bitmap lets the decoded image outlive the stream,
                        // which is closed right after.
                        bmp = new Bitmap(tmp);
                    }
                    ms.Close();
                    ms.Dispose();
                }
                else
                {
                    // Fallback: decodes the original bytes at full size, so the crop and scaling
                    // later work on the whole image.
                    using (MemoryStream newMs = new MemoryStream(imgByte))
                    using (Image tmp = Image.FromStream(newMs))
                    {
                        bmp = new Bitmap(tmp);
                    }
                }
            }
            catch (Exception err)
            {
                bmp = null;
                LogMessager.WriteInfo("Convet Byte To Image Is Failed. 3141 - UsuallyAirlock, Exception:" + err.Message);
            }
            return bmp;
        }
        /// <summary>
        /// 获得缩略图 
        /// </summary>
        /// <param name="originalImage"></param>
        /// <param name="controlWidth"></param>
        /// <param name="controlHeight"></param>
        /// <returns></returns>
        private Image GetOriginalCutScalingThumb(Image originalImage, int controlWidth, int controlHeight)
        {
            //裁剪原图
            Image cutImage = CutOriginalImage(originalImage);
            // GenerateResizedImage returns null on error, which CreateSyncImage reports as
            // failure.
            if (cutImage == null)
            {
                return null;

            }
            //根据原始图片Ipad影响范围按比例生成
            Image resimage;
            // Tests the uncropped size, and returns the square cut itself when it is small enough.
            if (originalImage.Width > controlWidth || originalImage.Height > controlHeight)
            {
                // With the 200x200 size that CreateSyncImage passes, stretching the square cut
                // keeps its proportions.
                resimage = iPadSuchAsScalingImage(cutImage, controlWidth, controlHeight);
                // Only the new bitmap is returned, so the cut is released here; in the other
                // branch the cut is the result and stays alive.
                cutImage.Dispose();
            }
            else
            {
                // A 4000x3000 photo reaches here as 180x180 from the WPF route, so it takes this
                // branch; a 3000x4000 one arrives as 240x240 and is scaled above.
                resimage = cutImage;
            }
            return resimage;
        }

        /// <summary>
        /// Produces a centered square at the source's short side in RGB555, with no scaling.
        /// </summary>
        private Image CutOriginalImage(Image originalImage)
        {
            // This debug path is also used by Createithmb_120_Image, so with IsOutPut set one
            // image overwrites the other.
            string cutFilePath = string.Format(OutPutFolder, "4032_120X120.jpg");
            Image compressImage;
            // Landscape images take the "H" branch with a side of their height, and others the "W"
            // branch with a side of their width; a 300x200 image gives a 200x200 cut starting 50
            // columns in.
            if (originalImage.Width > originalImage.Height)
            {
                compressImage = GenerateResizedImage(originalImage, originalImage.Height, originalImage.Height, cutFilePath, PixelFormat.Format16bppRgb555, "H", false);
            }
            else
            {
                compressImage = GenerateResizedImage(originalImage, originalImage.Width, originalImage.Width, cutFilePath, PixelFormat.Format16bppRgb555, "W", false);
            }
            return compressImage;
        }
        /// <summary>
        /// 创建4031 缩略image
        /// </summary>
        /// <param name="compressImage"></param>
        /// <returns></returns>
        private byte[] Createithmb_4031_Image(Image compressImage)
        {
            string confFilePath4031 = string.Format(OutPutFolder, "4031_168X168.jpg");
            byte[] AirlockImageTypeNewdata;
            int newWidth;
            int newHeight;
            newWidth = 79;
            newHeight = 79;
            // Makes a 79x79 RGB555 thumbnail, giving 79*160 = 12640 bytes including stride
            // padding.
            Bitmap bmp = SuchAsScalingImage(compressImage, newWidth, newHeight, false);
            if (bmp != null)
            {
                //输出图片
                if (IsOutPut)
                {
                    bmp.Save(confFilePath4031);
                }
                // Pixels are copied before the bitmap is disposed, because GetByteData locks the
                // live bitmap.
                AirlockImageTypeNewdata = GetByteData(bmp);
                bmp.Dispose();
            }
            else
            {
                return null;
            }
            return AirlockImageTypeNewdata;
        }
        /// <summary>
        /// 创建 120X120 image
        /// </summary>
        /// <param name="compressImage"></param>
        /// <returns></returns>
        private byte[] Createithmb_120_Image(Image compressImage)
        {

            string confFilePath4031 = string.Format(OutPutFolder, "4032_120X120.jpg");
            byte[] AirlockImageTypeNewdata;
            int newWidth;
            int newHeight;
            newWidth = 120;
            newHeight = 120;
            // Makes a 120x120 RGB555 thumbnail, 240 bytes per row, 28800 bytes in all, which
            // matches the size in the header.
            Bitmap bmp = SuchAsScalingImage(compressImage, newWidth, newHeight, false);
            if (bmp != null)
            {
                //输出图片
                if (IsOutPut)
                {
                    bmp.Save(confFilePath4031);
                }
                AirlockImageTypeNewdata = GetByteData(bmp);
                bmp.Dispose();
            }
            else
            {
                return null;
            }
            return AirlockImageTypeNewdata;
        }
        /// <summary>
        /// 根据原图生成小图片
        /// </summary>
        /// <returns></returns>
        private MemoryStream GetThumbnailDataFromStream(byte[] buffer)
        {
            MemoryStream result = null;
            // Created outside the try, so a failure during decode leaves result null and is only
            // logged.
            BitmapImage bitMap = new System.Windows.Media.Imaging.BitmapImage();
            try
            {
                using (MemoryStream ms = new MemoryStream(buffer))
                {
                    bitMap.BeginInit();
                    bitMap.StreamSource = ms;
                    // Decodes at a width of 240, with the height scaled to keep the aspect ratio,
                    // to save memory on large photos.
                    bitMap.DecodePixelWidth = 240;
                    bitMap.EndInit();
                    // Frozen after EndInit so the bitmap no longer depends on the stream, which is
                    // disposed next.
                    bitMap.Freeze();//冻结
                    result = ConvertThumbnailImage(bitMap);
                    ms.Close();
                }
            }
            catch (Exception err)
            {
                LogMessager.WriteInfo("Convert ThumbnailImage byte count: " + buffer.Count<byte>().ToString());
                LogMessager.WriteInfo("Convert ThumbnailImage Exception 2:" + err.Message + "\r\n" + err.StackTrace);
            }
            return result;
        }

        /// <summary>
        /// Cuts the centered square of the decoded bitmap at its short side and returns it
        /// JPEG-encoded in a new stream.
        /// </summary>
        private MemoryStream ConvertThumbnailImage(BitmapImage sourceBitmap)
        {
            MemoryStream thumbnailImgByte = null;
            System.Windows.Int32Rect rect = new System.Windows.Int32Rect();
            // A 240x180 decode gives X = 30 and a 180x180 rectangle; a 240x320 one gives Y = 40
            // and 240x240.
            if (sourceBitmap.PixelWidth > sourceBitmap.PixelHeight)
            {
                // Integer division happens before the conversion to double, so an odd difference
                // rounds down.
                double marginwidth = (sourceBitmap.PixelWidth - sourceBitmap.PixelHeight) / 2;
                rect.X = Convert.ToInt32(marginwidth);
                rect.Y = 0;
                rect.Width = Convert.ToInt32(sourceBitmap.PixelHeight);
                rect.Height = Convert.ToInt32(sourceBitmap.PixelHeight);
            }
            else
            {
                double marginheight = (sourceBitmap.PixelHeight - sourceBitmap.PixelWidth) / 2;
                rect.X = 0;
                rect.Y = Convert.ToInt32(marginheight);
                rect.Width = Convert.ToInt32(sourceBitmap.PixelWidth);
                rect.Height = Convert.ToInt32(sourceBitmap.PixelWidth);
            }
            ///获取Stride--跨距，一行数据的字节数
            var stride = (sourceBitmap.Format.BitsPerPixel * rect.Width) / 8;
            ///创建字节数组缓冲区byte[]用来存储数据
            var pixels = new byte[rect.Height * stride];
            // For a 32-bit decode of a 180-wide square, stride is 720 bytes and the buffer is
            // 129,600 bytes.
            try
            {
                ///复制位图指定像素到字节数组中
                sourceBitmap.CopyPixels(rect, pixels, stride, 0);
                if (pixels == null || stride == 0)
                {
                    return null;
                }
                // The copied rows are wrapped as a 96 dpi Bgra32 image of the crop's size.
                BitmapSource CutEyesWebImg = BitmapSource.Create(rect.Width, rect.Height, 96, 96, System.Windows.Media.PixelFormats.Bgra32, null, pixels, stride);
                JpegBitmapEncoder jpegEncoder = new JpegBitmapEncoder();
                jpegEncoder.Frames.Add(BitmapFrame.Create(CutEyesWebImg));
                thumbnailImgByte = new MemoryStream();
                // Save leaves the stream positioned at its end, which is why ReadOriginalImageData
                // rewinds it before decoding.
                jpegEncoder.Save(thumbnailImgByte);
                CutEyesWebImg = null;
                sourceBitmap = null;
            }
            catch (Exception ex)
            {
                // Errors are only logged; a failure before the stream is created returns null.
                LogMessager.WriteInfo("get photo data error:" + ex.ToString());
            }
            return thumbnailImgByte;
        }
    }
}
