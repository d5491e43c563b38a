/*
 * Builds a photo file on an iOS device with its thumbnails appended to it. The source photo is
 * copied to the target path, up to five small thumbnails are rendered from it, and their bytes are
 * appended to the copy. A trailer of offsets, lengths, ids and a closing "imth" tag follows them.
 * A caller first sets the source and the airlock image id with UpdateSyncPhotoItem or
 * UpdateSyncPhotoPath, then calls CreateSyncImage. The source comes from a local file or, in
 * device mode, from the source device, and decoding goes through WPF first and GDI+ second.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Drawing;
using SyncLibrary.Transfer.MediaTrans;
using IPhoneConnector;
using SyncLibrary.Parsers.iTunesCDB.Sync;
using System.Windows.Media.Imaging;
using System.Windows.Media;
using ToolsHelper.SysLog;
using System.Drawing.Imaging;
using Ionic.Zlib;
using SyncLibrary.Transfer.Util;
using SyncLibrary.Parsers.iTunesCDB;
using System.Security.Cryptography;
using SysLog = ToolsHelper.SysLog;

namespace SyncLibrary.Transfer.Util.Photo
{
    /// <summary>
    /// Holds the state of one photo at a time: the Update methods overwrite the id and source path,
    /// so each CreateSyncImage call works on whichever photo was set last.
    /// </summary>
    public class PhotoUsuallyAirlock : AbstractPhotoThmb
    {
        /// <summary>
        /// A local file path when _isToDevice is false, otherwise a path on the source device
        /// _ipod; an empty value makes CreateSyncImage return false.
        /// </summary>
        String _sourceImgPath = "";
        /// <summary>
        /// Length of the target file right after the photo copy, which is also the offset where the
        /// first appended thumbnail begins; set in CreateSyncImage and reused for every offset in
        /// the trailer.
        /// </summary>
        int sourceoffset;
        /// <summary>
        /// Raw bytes of the source photo as last loaded by ReadOriginalImageData; set to null when
        /// that load throws.
        /// </summary>
        private byte[] imgByte;

        /// <summary>
        /// Id returned by GetAirLockImageId; zero makes CreateSyncImage fail, and any other value
        /// is written into the trailer.
        /// </summary>
        private int _airlockImgId;

        PhotoModel _photoItem;
        /// <summary>
        /// Receives file-copy progress through FileCopyProgress; when it is null, progress is not
        /// forwarded anywhere.
        /// </summary>
        AirSync _photoSync;

        PhotoAirSync _photoAirSync;


        #region 构造器
        /// <summary>
        /// Local-to-device mode: _isToDevice is left unchanged, so with it false the source is read
        /// from disk and written to ipod.
        /// </summary>
        public PhotoUsuallyAirlock(IPhone ipod, AirSync airSync)
            : base(ipod)
        {
            this._photoSync = airSync;
        }
        /// <summary>
        /// Only stores the PhotoAirSync; _photoSync stays null here, so copy progress is not
        /// forwarded for objects built this way.
        /// </summary>
        public PhotoUsuallyAirlock(IPhone ipod, PhotoAirSync airSync)
            : base(ipod)
        {
            this._photoAirSync = airSync;
        }
        /// <summary>
        /// Device-to-device mode: the photo is read from ipod and the output file is written on
        /// targetiPod.
        /// </summary>
        public PhotoUsuallyAirlock(IPhone ipod, IPhone targetiPod, AirSync airSync)
            : base(ipod, targetiPod)
        {
            this._photoSync = airSync;
            this._isToDevice = true;
        }
        #endregion

        #region 公共函数
        /// <summary>
        /// iTunes同步设备格式化iThmbs文件
        /// </summary>
        /// <param name="photoItem"></param>
        /// <param name="AssetID"></param>
        /// <returns></returns>
        public override void UpdateSyncPhotoItem(PhotoModel photoItem, String AssetID) {
            // Only records the id, the model and its path; it leaves _isToDevice as the
            // constructor set it, so the source is read locally or from a device according to that
            // constructor.
            _airlockImgId = GetAirLockImageId(AssetID);
            this._photoItem = photoItem;
            _sourceImgPath = photoItem.PhotoPath;
        }
        /// <summary>
        /// Airsync格式化iThmbs文件
        /// </summary>
        /// <param name="photoSource"></param>
        /// <param name="AssetID"></param>
        /// <returns></returns>
        public override void UpdateSyncPhotoPath(String photoSource, String AssetID) {
            // Switches to device mode with the target set to the source device, so a photo already
            // on _ipod is copied within that same device and its thumbnails are appended to the
            // copy.
            _airlockImgId = GetAirLockImageId(AssetID);
            this._sourceImgPath = photoSource;
            this._isToDevice = true;
            this._targetIPod = this._ipod;
        }
        /// <summary>
        /// 格式化创建Image文件
        /// </summary>
        /// <param name="targetPath">图片在目的地创建的路径</param>
        /// <returns></returns>
        public override Boolean CreateSyncImage(String targetPath)
        {
            // Device mode needs both devices; local mode needs only _ipod. Each failed check logs
            // and returns false before anything on the device is touched.
            if (this._isToDevice)
            {
                if (this._ipod == null) {
                    SysLog.LogMessager.WriteInfo("Error:PhotoUsuallyAirlock[WriterImage] - iphone IsNull!");
                    return false;
                }
                if (this._targetIPod == null)
                {
                    SysLog.LogMessager.WriteInfo("Error:PhotoUsuallyAirlock[WriterImage] - target iphone IsNull!");
                    return false;
                }
            }
            else {
                if (this._ipod == null)
                {
                    SysLog.LogMessager.WriteInfo("Error:PhotoUsuallyAirlock[WriterImage] - iphone IsNull!");
                    return false;
                }
            }
            // A zero id is treated as unset, for example when neither Update method has been
            // called yet.
            if (this._airlockImgId == 0)
            {
                SysLog.LogMessager.WriteInfo("Error:PhotoUsuallyAirlock[WriterImage] - AirlockImgId IsNull!");
                return false;
            }
            if (String.IsNullOrEmpty(this._sourceImgPath)) {
                SysLog.LogMessager.WriteInfo("Error:PhotoUsuallyAirlock[WriterImage] - SourceImgPath IsNull!");
                return false;
            }
            // The target path is filtered before the existence check, so the check, the delete,
            // the copy and the reopen below all use the same path.
            targetPath = FilterImagePath(targetPath);
            // Any existing file at the target is removed first, so the photo copied next starts on
            // a path with no earlier file there.
            if (this._isToDevice)
            {
                if (this._targetIPod.ItemExists(targetPath))
                {
                    this._targetIPod.DeleteFile(targetPath);
                }
            }
            else {
                if (this._ipod.ItemExists(targetPath)) {
                    this._ipod.DeleteFile(targetPath);
                }
            }
            // This copies the source photo to targetPath, and the thumbnails are appended to that
            // copy. It returns false when the source is missing or the copy fails.
            if (!ReadSourceImageByte(targetPath))
            {
                return false;
            }

            #region 创建片数据
            // The buffers start empty rather than null. A renderer returning null or empty makes
            // the method return, so past this block no buffer is ever null, and skipped or
            // disabled sizes are written as zero bytes.
            Byte[] Createithmb_4032_Data = new Byte[] { };
            Byte[] Createithmb_32_Data = new Byte[] { };
            Byte[] Createithmb_4031_Data = new Byte[] { };
            Byte[] Createithmb_4040_Data = new Byte[] { };
            Byte[] Createithmb_3141_Data = new Byte[] { };

            // When isFullCreate is false no image is decoded; all five buffers stay empty, and
            // only the trailer with zero-length entries is appended to the copied photo.
            if(isFullCreate)
            {
                Image originalImage = ReadOriginalImageData();
                if (originalImage == null)
                {
                    return false;
                }
                // One 200x200 centre-square image feeds the 3141, 4031, 4032 and 32 renderers. The
                // 4040 renderer gets the uncropped original instead.
                Image compressImage = GetOriginalCutScalingThumb(originalImage, 200, 200);
                if (compressImage == null)
                {
                    return false;
                }

                // Each size is produced only when its thumbDict flag is set. The first one that
                // fails logs and returns false, which leaves the copied photo on the device with
                // nothing appended.
                if (thumbDict[3141])
                {
                    Createithmb_3141_Data = Createithmb_3141_Image(compressImage);
                    if (Createithmb_3141_Data == null || Createithmb_3141_Data.Length == 0)
                    {
                        SysLog.LogMessager.WriteInfo("Error:CreatePhotoAirlock[WriterImage] - Formatted image '3141' failure!");
                        return false;
                    }
                }
                if (thumbDict[4040])
                {
                    Createithmb_4040_Data = Createithmb_4040_Image(originalImage);
                    if (Createithmb_4040_Data == null || Createithmb_4040_Data.Length == 0)
                    {
                        SysLog.LogMessager.WriteInfo("Error:CreatePhotoAirlock[WriterImage] - Formatted image '4040' failure!");
                        return false;
                    }
                }
                if (thumbDict[4031])
                {
                    Createithmb_4031_Data = Createithmb_4031_Image(compressImage);
                    if (Createithmb_4031_Data == null || Createithmb_4031_Data.Length == 0)
                    {
                        SysLog.LogMessager.WriteInfo("Error:CreatePhotoAirlock[WriterImage] - Formatted image '4031' failure!");
                        return false;
                    }
                }
                if (thumbDict[4032])
                {
                    Createithmb_4032_Data = Createithmb_4032_Image(compressImage);
                    if (Createithmb_4032_Data == null || Createithmb_4032_Data.Length == 0)
                    {
                        SysLog.LogMessager.WriteInfo("Error:CreatePhotoAirlock[WriterImage] - Formatted image '4032' failure!");
                        return false;
                    }
                }
                if (thumbDict[32])
                {
                    Createithmb_32_Data = Createithmb_32_Image(compressImage);
                    if (Createithmb_32_Data == null || Createithmb_32_Data.Length == 0)
                    {
                        SysLog.LogMessager.WriteInfo("Error:CreatePhotoAirlock[WriterImage] - Formatted image '32X32' failure!");
                        return false;
                    }
                }
                // Both GDI+ images are released before the device file is opened, since the
                // thumbnails now exist only as byte arrays.
                compressImage.Dispose();
                compressImage = null;
                originalImage.Dispose();
                originalImage = null;
            }
            #endregion

            // The copy made by ReadSourceImageByte is reopened for read-write on whichever device
            // received it.
            IPhoneFile DeviceFileInfo = null;
            if (this._isToDevice)
            {
                DeviceFileInfo = new IPhoneFile(this._targetIPod, targetPath, OpenMode.ReadWrite);
            }
            else {
                DeviceFileInfo = new IPhoneFile(this._ipod, targetPath, OpenMode.ReadWrite);
            }
            //打开失败
            if (DeviceFileInfo._openState != 0)
            {
                return false;
            }
            //指向文件未尾
            this.sourceoffset = (int)DeviceFileInfo.Length;
            DeviceFileInfo.Position = DeviceFileInfo.Length;
            if (Createithmb_3141_Data != null)
            {
                DeviceFileInfo.Write(Createithmb_3141_Data, 0, Createithmb_3141_Data.Length);
                // Progress is reported only for the 3141 and 4040 blocks. The three smaller blocks
                // are written without an event.
                OnWritePhotoProgressEvent(Createithmb_3141_Data.Length);
            }
            if (Createithmb_4040_Data != null)
            {
                DeviceFileInfo.Write(Createithmb_4040_Data, 0, Createithmb_4040_Data.Length);
                OnWritePhotoProgressEvent(Createithmb_4040_Data.Length);
            }
            if (Createithmb_4031_Data != null)
            {
                DeviceFileInfo.Write(Createithmb_4031_Data, 0, Createithmb_4031_Data.Length);
            }
            if(Createithmb_4032_Data != null)
            {
                DeviceFileInfo.Write(Createithmb_4032_Data, 0, Createithmb_4032_Data.Length);
            }
            if(Createithmb_32_Data != null)
            {
                DeviceFileInfo.Write(Createithmb_32_Data, 0, Createithmb_32_Data.Length); 
            }

            //写入头x数据
            Byte[] sizehead = ReverseByte(0x0fc3, 4);
            DeviceFileInfo.Write(sizehead, 0, sizehead.Length);

            Byte[] nullsize = new Byte[4];
            DeviceFileInfo.Write(nullsize, 0, nullsize.Length);

            // The same sourceoffset bytes are written twice, once before and once after
            // formatId3041.
            Byte[] offsetsize = ReverseByte(sourceoffset, 4);
            DeviceFileInfo.Write(offsetsize, 0, offsetsize.Length);

            Byte[] formatId3041 = ReverseByte(0x0be1, 4);
            DeviceFileInfo.Write(formatId3041, 0, formatId3041.Length);

            DeviceFileInfo.Write(offsetsize, 0, offsetsize.Length);
            // Each record writes a block length, a format id and the running offset where the next
            // block starts. For example, sourceoffset 250000 and a 3141 block of 3000 bytes give
            // offset2 = 253000, the end of the 3141 data and the start of the 4040 data.
            int offset2 = 0;
            if (Createithmb_3141_Data != null)
            {
                Byte[] size2 = ReverseByte(Createithmb_3141_Data.Length, 4);
                DeviceFileInfo.Write(size2, 0, size2.Length);
                Byte[] formatId3141 = ReverseByte(0x0c45, 4);
                DeviceFileInfo.Write(formatId3141, 0, formatId3141.Length);
                offset2 = sourceoffset + Createithmb_3141_Data.Length;
                Byte[] offsetsize2 = ReverseByte(offset2, 4);
                DeviceFileInfo.Write(offsetsize2, 0, offsetsize2.Length);
            }
            int offset3 = 0;
            if (Createithmb_4040_Data != null)
            {
                Byte[] size3 = ReverseByte(Createithmb_4040_Data.Length, 4);
                DeviceFileInfo.Write(size3, 0, size3.Length);
                Byte[] formatId4040 = ReverseByte(0x0fc8, 4);
                DeviceFileInfo.Write(formatId4040, 0, formatId4040.Length);
                // offset3 is chained from offset2, which is correct here because the 3141 branch
                // always runs. A 4040 block of 9000 bytes then gives offset3 = 262000.
                offset3 = offset2 + Createithmb_4040_Data.Length;
                Byte[] offsetsize3 = ReverseByte(offset3, 4);
                DeviceFileInfo.Write(offsetsize3, 0, offsetsize3.Length);
            }
            int offset4 = 0;
            if (Createithmb_4031_Data != null)
            {
                Byte[] size4 = ReverseByte(Createithmb_4031_Data.Length, 4);
                DeviceFileInfo.Write(size4, 0, size4.Length);
                Byte[] formatId4031 = ReverseByte(0x0fbf, 4);
                DeviceFileInfo.Write(formatId4031, 0, formatId4031.Length);
                offset4 = offset3 + Createithmb_4031_Data.Length;
                Byte[] offsetsize4 = ReverseByte(offset4, 4);
                DeviceFileInfo.Write(offsetsize4, 0, offsetsize4.Length);
            }
            int offset5 = 0;
            if (Createithmb_4032_Data != null)
            {
                Byte[] size5 = ReverseByte(Createithmb_4032_Data.Length, 4);
                DeviceFileInfo.Write(size5, 0, size5.Length);
                Byte[] formatId4032 = ReverseByte(0x0fc0, 4);
                DeviceFileInfo.Write(formatId4032, 0, formatId4032.Length);
                offset5 = offset4 + Createithmb_4032_Data.Length;
                Byte[] offsetsize5 = ReverseByte(offset5, 4);
                DeviceFileInfo.Write(offsetsize5, 0, offsetsize5.Length);
            }
            // Fixed fields are written next: 0x0800 and 0x20, each followed by four zero bytes,
            // then 6 and 0xc.
            int size1 = 0x0800;

            Byte[] offsetnull = new Byte[4];
            Byte[] sizenull = ReverseByte(size1, 4);
            DeviceFileInfo.Write(sizenull, 0, sizenull.Length);
            DeviceFileInfo.Write(offsetnull, 0, offsetnull.Length);
            int sizenum = 0x20;
            Byte[] sizenumByte = ReverseByte(sizenum, 4);

            Byte[] offsetnullByte = new Byte[4];
            DeviceFileInfo.Write(sizenumByte, 0, sizenumByte.Length);
            DeviceFileInfo.Write(offsetnullByte, 0, offsetnullByte.Length);
            int b1 = 6;
            int b2 = 0xc;
            Byte[] b1byt = ReverseByte(b1, 4);
            Byte[] b2byt = ReverseByte(b2, 4);
            DeviceFileInfo.Write(b1byt, 0, b1byt.Length);
            DeviceFileInfo.Write(b2byt, 0, b2byt.Length);
            // The five block lengths are summed, including the 32x32 block that has no record of
            // its own above.
            int allsize = 0;
            int size3size = Createithmb_3141_Data != null ? Createithmb_3141_Data.Length : 0;
            int size4size = Createithmb_4040_Data != null ? Createithmb_4040_Data.Length : 0;
            int size5size = Createithmb_4031_Data != null ? Createithmb_4031_Data.Length : 0;
            int size6size = Createithmb_4032_Data != null ? Createithmb_4032_Data.Length : 0;
            int size7size = Createithmb_32_Data != null ? Createithmb_32_Data.Length : 0;
            // Counting the fields written, the trailer is 124 bytes (0x7c): 20 in the header, four
            // 12-byte records, then 76 more ending with "imth". So allsize is the final file
            // length, and sizeheadofsize is the offset where the trailer begins. Example: 250000 +
            // 3000 + 9000 + 4000 + 3000 + 500 = 269500 gives allsize 269624.
            allsize = sourceoffset + size3size + size4size + size5size + size6size + size7size + 0x7c;
            int sizeheadofsize = allsize - 0x7c;
            Byte[] sizeheadofsizeByte = ReverseByte(sizeheadofsize, 4);
            DeviceFileInfo.Write(sizeheadofsizeByte, 0, sizeheadofsizeByte.Length);

            // The airlock image id is written after twelve zero bytes, placing it 108 bytes into
            // the trailer.
            int index = this._airlockImgId;
            Byte[] offsetnullIndex1 = new Byte[8];
            DeviceFileInfo.Write(offsetnullIndex1, 0, offsetnullIndex1.Length);
            Byte[] offsetnullIndex = new Byte[4];
            DeviceFileInfo.Write(offsetnullIndex, 0, offsetnullIndex.Length);
            Byte[] Indexofamsize = ReverseByte(index, 4);
            DeviceFileInfo.Write(Indexofamsize, 0, Indexofamsize.Length);


            Byte[] allsizeByte = ReverseByte(allsize, 4);
            DeviceFileInfo.Write(allsizeByte, 0, allsizeByte.Length);

            int end = 0x2;
            Byte[] endByte = ReverseByte(end, 4);
            DeviceFileInfo.Write(endByte, 0, endByte.Length);

            // The tag closes the file; its four ASCII letters make up the last four of the 124
            // trailer bytes.
            Byte[] iamthmb = Encoding.Default.GetBytes("imth");
            DeviceFileInfo.Write(iamthmb, 0, iamthmb.Length);

            // The file is closed before returning true. The nulling that follows only drops local
            // references, and nothing reads them afterwards.
            DeviceFileInfo.Close();

            Createithmb_32_Data = null;
            Createithmb_4032_Data = null;
            Createithmb_4031_Data = null;
            Createithmb_4040_Data = null;
            Createithmb_3141_Data = null;
            sizehead = null;
            nullsize = null;
            offsetsize = null;
            formatId3041 = null;
            sizenull = null;
            offsetnull = null;
            sizenumByte = null;
            offsetnullByte = null;
            b1byt = null;
            b2byt = null;
            sizeheadofsizeByte = null;       
            offsetnullIndex1 = null;
            offsetnullIndex = null;
            Indexofamsize = null;     
            allsizeByte = null;
            endByte = null;
            iamthmb = null;
            DeviceFileInfo = null;
            return true;
        }

        /// <summary>
        /// 读取原参照片
        /// </summary>
        /// <returns></returns>
        private Image ReadOriginalImageData()
        {
            // Loads the source photo, from the source device when copying between devices, else
            // from the local file. Returns null when it cannot be read, and CreateSyncImage then
            // returns false.
            try
            {
                // In device mode the whole file is read into a buffer sized from the device file's
                // Length. In local mode File.ReadAllBytes is used.
                if (this._isToDevice)
                {
                    IPhoneFile sourceFile = new IPhoneFile(this._ipod, FilterImagePath(this._sourceImgPath), OpenMode.Read);
                    this.imgByte = new byte[sourceFile.Length];
                    sourceFile.Read(this.imgByte, 0, this.imgByte.Length);
                    sourceFile.Close();
                }
                else
                {
                    this.imgByte = File.ReadAllBytes(this._sourceImgPath);
                }
            }
            catch (Exception ex)
            {
                this.imgByte = null;
                LogMessager.Write("StackTrace:" + ex.StackTrace + "---Message:" + ex.Message, LogMessager.LogMessageType.Error);
            }
            if (this.imgByte == null)
            {
                return null;
            }
            Image sourceImage = null;
            try
            {
                // The WPF path is tried first and yields a 300-pixel-wide centre-square JPEG. If
                // it returns null, the full original bytes are decoded instead.
                MemoryStream ms = GetThumbnailDataFromStream(this.imgByte);
                if (ms != null)
                {
                    ms.Position = 0;
                    // new Bitmap copies the pixels, because an Image from Image.FromStream needs
                    // its stream for its whole lifetime, and the stream is closed right after.
                    using (Image tmp = Image.FromStream(ms))
                    {
                        sourceImage = new Bitmap(tmp);
                    }
                    ms.Close();
                    ms.Dispose();
                }
                else
                {
                    using (MemoryStream stream = new MemoryStream(this.imgByte))
                    using (Image tmp = Image.FromStream(stream))
                    {
                        sourceImage = new Bitmap(tmp);
                    }
                }
            }
            catch (Exception ex)
            {
                // A decode failure yields null, which makes CreateSyncImage return false before
                // anything is appended.
                sourceImage = null;
                LogMessager.WriteInfo("Convet Byte To Image Is Failed. 3141 - UsuallyAirlock, Exception:" + ex.Message);
            }
            return sourceImage;
        }
        /// <summary>
        /// 读取原来图片
        /// </summary>
        private bool ReadSourceImageByte(String targetPath)
        {
            // Copies the untouched source photo to targetPath; the thumbnails are appended to that
            // copy later.
            try
            {
                if (this._isToDevice)
                {
                    if (this._ipod == null) {
                        return false;
                    }
                    // In device mode the source existence check runs against the source device
                    // _ipod, not the target.
                    if(this._ipod.ItemExists(_sourceImgPath) == false){
                        SysLog.LogMessager.WriteInfo("Error:CreatePhotoAirlock[WriterImage] - SourceImgPath No Exists. failed 2!");
                        return false;
                    }
                    // The handler is attached only for the duration of the copy. Removing a new
                    // delegate for the same method and instance detaches the one added, since
                    // delegates compare by target and method.
                    this._targetIPod.FileCopyProgress += new IPhone.FileCopyProgressHandler(FileCopyProgress);
                    // Both root arguments are "/", and _ipod is passed as the source device. This
                    // branch returns true once the call finishes without throwing.
                    this._targetIPod.CopyFileDeviceBetween(this._sourceImgPath, targetPath, "/", "/", this._ipod);
                    this._targetIPod.FileCopyProgress -= new IPhone.FileCopyProgressHandler(FileCopyProgress);
                }
                else
                {
                    if (File.Exists(_sourceImgPath) == false)
                    {
                        SysLog.LogMessager.WriteInfo("Error:CreatePhotoAirlock[WriterImage] - SourceImgPath No Exists.failed 1!");
                        return false;
                    }
                    this._ipod.FileCopyProgress += new IPhone.FileCopyProgressHandler(FileCopyProgress);
                    // In local mode the result is the return value of AsyncCopyFileToDevice
                    // itself.
                    bool copied = this._ipod.AsyncCopyFileToDevice(this._sourceImgPath, targetPath);
                    this._ipod.FileCopyProgress -= new IPhone.FileCopyProgressHandler(FileCopyProgress);
                    return copied;
                }
                
            }
            catch (Exception ex)
            {
                LogMessager.Write("StackTrace:" + ex.StackTrace + "---Message:" + ex.Message, LogMessager.LogMessageType.Error);
                return false;
            }
            return true;
        }

        /// <summary>
        /// 文件拷贝进度
        /// </summary>
        /// <param name="totalsize"></param>
        /// <param name="copiedsize"></param>
        /// <param name="copysize"></param>
        private void FileCopyProgress(long totalsize, long copiedsize, int copysize)
        {
            // Forwards the three counters unchanged to the AirSync object.
            if (this._photoSync != null)
            {
                this._photoSync.SpecialFileCopyProgress(totalsize, copiedsize, copysize);
            }
        }
        /// <summary>
        /// 按参照图片，生成拟需大小的图片
        /// </summary>
        /// <param name="originalImage"></param>
        /// <returns></returns>
        private Image GetOriginalCutScalingThumb(Image originalImage, int controlWidth, int controlHeight)
        {
            // Crops to a centre square first. The scale decision then checks the original's size,
            // not the cropped one: a 3000x2000 photo is cut to 2000x2000 and scaled toward
            // 200x200, while a 150x100 photo returns its 100x100 crop unscaled.
            Image cutImage =CutOriginalImage(originalImage, false);
            if (cutImage == null)
            {
                return null;
            }
            Image scalingImage = null;
           
            if (originalImage.Height > controlHeight || originalImage.Width > controlWidth)
            {
                scalingImage = SuchAsScalingImage(cutImage, controlWidth, controlHeight, false);
            }
            else
            {
                scalingImage = cutImage;
            }
            return scalingImage;
        }
        /// <summary>
        /// 创建小图部分
        /// </summary>
        /// <param name="originalImage"></param>
        /// <param name="f_width"></param>
        /// <param name="f_heigth"></param>
        /// <param name="ImageName"></param>
        /// <returns></returns>
        private Bitmap CreateSmallImg(Image originalImage, int f_width, int f_heigth, String ImageName, bool IsFill)
        {
            // A two-step resize: SuchAsScalingSmallImage first, then SuchAsScalingImage to the
            // same size with IsFill. If the first step returns null, the result is null.
            Bitmap newImage = null;
            Bitmap img = SuchAsScalingSmallImage(originalImage, f_width, f_heigth);
            if (img != null)
            {
                newImage = SuchAsScalingImage(img, f_width, f_heigth, IsFill);
            }
            return newImage;
        }
        /// <summary>
        /// 直接剪切文件并缩放固定大小
        /// </summary>
        /// <param name="originalImage"></param>
        /// <returns></returns>
        private Image CutOriginalImage(Image originalImage, Boolean isAddLine)
        {
            Image img = null;
            // The square side is the shorter edge, passed twice with the "H" or "W" flag and
            // 16-bit RGB555 format. A 4000x3000 image takes the "H" branch with side 3000.
            if (originalImage.Width > originalImage.Height)
            {
                img = GenerateResizedImage(originalImage, originalImage.Height, originalImage.Height, "", System.Drawing.Imaging.PixelFormat.Format16bppRgb555, "H",isAddLine);
            }
            else
            {
                img = GenerateResizedImage(originalImage, originalImage.Width, originalImage.Width, "", System.Drawing.Imaging.PixelFormat.Format16bppRgb555, "W",isAddLine);
            }
            return img;
        }
        /// <summary>
        /// 组合数据3141,宽度79，高度78
        /// </summary>
        /// <param name="compressImage"></param>
        /// <returns></returns>
        byte[] Createithmb_3141_Image(System.Drawing.Image compressImage)
        {
            // OutPutFolder acts as a format string, and the file name fills its placeholder for
            // the debug copy saved when IsOutPut is set.
            String imageName = String.Format(OutPutFolder, "3141_80X80.jpg");
            Byte[] compress3141Data = null;
            int controlWidth = 79, controlHeight = 78; //3141大小
            Bitmap newImg_3141 = null;
            // Images larger than 79x78 on either side are scaled down without fill. Smaller ones,
            // such as a 60x60 compressImage, go through CreateSmallImg instead.
            if (compressImage.Height > controlHeight || compressImage.Width > controlWidth)
            {
                newImg_3141 = SuchAsScalingImage(compressImage, controlWidth, controlHeight, false);
            }
            else
            {
                newImg_3141 = CreateSmallImg(compressImage, controlWidth, controlHeight, "3141_80X80.jpg",false);
            }
            if (IsOutPut)
            {
                newImg_3141.Save(imageName);
            }
            // If no bitmap was produced the result stays null, which CreateSyncImage treats as a
            // failed 3141 size.
            if (newImg_3141 != null)
            {
                compress3141Data = GetByteData(newImg_3141);
            }
            return compress3141Data;
        }
        /// <summary>
        /// 组合数据4040,宽度159,高度158
        /// </summary>
        /// <param name="originalImage"></param>
        /// <returns></returns>
        byte[] Createithmb_4040_Image(Image originalImage)
        {
            // Works from the full original rather than the 200x200 image, so this 159x158 size is
            // cut and scaled from full resolution.
            String imageName = String.Format(OutPutFolder, "4040_158X158.jpg");
            int controlWidth = 159, controlHeight = 158; //4040大小
            Bitmap newImg_4040 = null;
            if (originalImage.Height > controlHeight || originalImage.Width > controlWidth)
            {
                // Only originals larger than 159x158 are cropped here, with isAddLine set, and
                // then scaled with fill.
                Image CutImage = CutOriginalImage(originalImage, true);
                if (CutImage != null)
                {
                    newImg_4040 = SuchAsScalingImage(CutImage, controlWidth, controlHeight, true);
                }
            }
            else
            {
                newImg_4040 = CreateSmallImg(originalImage, controlWidth, controlHeight, "4040_158X158.jpg", true);
            }
            if (IsOutPut)
            {
                newImg_4040.Save(imageName);
            }
            return GetByteData(newImg_4040);
        }
        /// <summary>
        /// 组合数据4031宽度169高度168
        /// </summary>
        /// <param name="compressImage"></param>
        /// <returns></returns>
        byte[] Createithmb_4031_Image(System.Drawing.Image compressImage)
        {
            // The 169x168 target is larger than the 200x200 source only when that source is
            // smaller, for example from a small original. In that case CreateSmallImg with fill is
            // used instead.
            String imageName = String.Format(OutPutFolder, "4031_168X168.jpg");
            int controlWidth = 169, controlHeight = 168; //4031_168大小
            Bitmap newImg_4031 = null;
            if (compressImage.Height > controlHeight || compressImage.Width > controlWidth)
            {
                newImg_4031 = SuchAsScalingImage(compressImage, controlWidth, controlHeight, true);
            }
            else
            {
                newImg_4031 = CreateSmallImg(compressImage, controlWidth, controlHeight, "4031_168X168.jpg", true);
            }
            if (IsOutPut)
            {
                newImg_4031.Save(imageName);
            }
            return GetByteData(newImg_4031);
        }
        /// <summary>
        /// 组合数据4032,宽度120,高度120
        /// </summary>
        /// <param name="compressImage"></param>
        /// <returns></returns>
        byte[] Createithmb_4032_Image(Image compressImage)
        {
            // A 120x120 target; a 200x200 input takes the scaling branch, without fill.
            String imageName = String.Format(OutPutFolder, "4032_120X120.jpg");
            int controlWidth = 120, controlHeight = 120; //4032_120大小
            Bitmap newImg_4032 = null;
            if (compressImage.Height > controlHeight || compressImage.Width > controlWidth)
            {
                newImg_4032 = SuchAsScalingImage(compressImage, controlWidth, controlHeight, false);
            }
            else
            {
                newImg_4032 = CreateSmallImg(compressImage, controlWidth, controlHeight, "4032_120X120.jpg",false);
            }
            if (IsOutPut)
            {
                newImg_4032.Save(imageName);
            }
            return GetByteData(newImg_4032);
        }
        /// <summary>
        /// data,输出数据流
        /// </summary>
        /// <param name="compressImage"></param>
        /// <returns></returns>
        byte[] Createithmb_32_Image(Image compressImage)
        {
            // The smallest size, 32x32, is rendered from the same 200x200 input without fill. It
            // gets no record in the trailer but counts toward allsize.
            String imageName = String.Format(OutPutFolder, "4032_32X32.jpg");
            int controlWidth = 32, controlHeight = 32; //32X32大小
            Bitmap newImg_32 = null;
            if (compressImage.Height > controlHeight || compressImage.Width > controlWidth)
            {
                newImg_32 = SuchAsScalingImage(compressImage, controlWidth, controlHeight, false);
            }
            else
            {
                newImg_32 = CreateSmallImg(compressImage, controlWidth, controlHeight, "4032_32X32.jpg",false);
            }
            if (IsOutPut)
            {
                newImg_32.Save(imageName);
            }
            return GetByteData(newImg_32);
        }
        /// <summary>
        /// 获取图片流
        /// </summary>
        /// <param name="buffer"></param>
        /// <returns></returns>
        MemoryStream GetThumbnailDataFromStream(byte[] buffer)
        {
            // Decodes at a width of 300 pixels, with the height following the aspect ratio, so
            // large photos are decoded cheaply. Freeze makes the bitmap read-only before it is
            // cropped.
            MemoryStream memoryStream = null;
            BitmapImage sourceBitmap = new BitmapImage();
            try
            {
                using (MemoryStream ms = new MemoryStream(buffer))
                {
                    sourceBitmap.BeginInit();
                    sourceBitmap.StreamSource = ms;
                    sourceBitmap.DecodePixelWidth = 300;
                    sourceBitmap.EndInit();
                    sourceBitmap.Freeze();

                    memoryStream = ConvertThumbnailImage(sourceBitmap);
                    ms.Close();
                }
            }
            catch (Exception e)
            {
                LogMessager.WriteInfo("Convert ThumbnailImage byte count: " + buffer.Count());
                LogMessager.WriteInfo("Convert ThumbnailImage Exception 3:" + e.Message + "\r\n" + e.StackTrace);
            }
            return memoryStream;
        }
        /// <summary>
        /// 转换图片
        /// </summary>
        /// <param name="sourceBitmap"></param>
        /// <returns></returns>
        MemoryStream ConvertThumbnailImage(BitmapImage sourceBitmap)
        {
            MemoryStream memoryStream = null;
            System.Windows.Int32Rect cropRect = new System.Windows.Int32Rect();
            // The crop is a centre square on the shorter side. For 300x200, X = (300-200)/2 = 50
            // and the side is 200. The halving is integer division, so (300-199)/2 gives 50, not
            // 50.5.
            if (sourceBitmap.PixelWidth > sourceBitmap.PixelHeight)
            {
                double captureRectX = (sourceBitmap.PixelWidth - sourceBitmap.PixelHeight) / 2;
                cropRect.X = Convert.ToInt32(captureRectX);
                cropRect.Y = 0;
                cropRect.Width = Convert.ToInt32(sourceBitmap.PixelHeight);
                cropRect.Height = Convert.ToInt32(sourceBitmap.PixelHeight);
            }
            else
            {
                double captureRectY = (sourceBitmap.PixelHeight - sourceBitmap.PixelWidth) / 2;
                cropRect.X = 0;
                cropRect.Y = Convert.ToInt32(captureRectY);
                cropRect.Width = Convert.ToInt32(sourceBitmap.PixelWidth);
                cropRect.Height = Convert.ToInt32(sourceBitmap.PixelWidth);
            }

            // Each row's byte width comes from the source format. For a 32-bit format and a
            // 200-pixel crop the stride is 800 and the buffer holds 200*800 = 160000 bytes.
            int stride = sourceBitmap.Format.BitsPerPixel * cropRect.Width / 8;
            byte[] dst = new byte[cropRect.Height * stride];
            try
            {
                // CopyPixels copies only the crop rectangle, starting at index 0 of the buffer.
                sourceBitmap.CopyPixels(cropRect, dst, stride, 0);
                if (dst == null || stride == 0)
                {
                    return null;
                }
                // The pixels are wrapped as a 96-dpi Bgra32 bitmap and encoded as JPEG. The
                // returned stream is left positioned at its end, so the caller rewinds it.
                BitmapSource bitmapSource = BitmapSource.Create(cropRect.Width, cropRect.Height, 96, 96, PixelFormats.Bgra32, null, dst, stride);
                JpegBitmapEncoder jpgbitEncoder = new JpegBitmapEncoder();
                jpgbitEncoder.Frames.Add(BitmapFrame.Create(bitmapSource));

                memoryStream = new MemoryStream();
                jpgbitEncoder.Save(memoryStream);
                bitmapSource = null;
                sourceBitmap = null;
            }
            catch (Exception e)
            {
                // An encode failure is logged. Then null, or a stream created before the failure,
                // is returned to the caller.
                LogMessager.WriteInfo("get photo data error:" + e);
            }
            return memoryStream;
        }
        #endregion
    }
}
