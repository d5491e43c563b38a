/*
 * Builds one airlock photo file for a pad device. It reads the source photo's raw bytes from the
 * device or from a local file, decodes them, crops the image to a square and scales it to about
 * 300 pixels, then makes up to five thumbnails from that image. CreateSyncImage writes a new
 * device file holding the raw source bytes, then the enabled thumbnail blocks, then a fixed
 * 124-byte trailer of four-byte fields. The trailer gives each block's length, type code and end
 * offset, the airlock image id and the total length. UpdateSyncPhotoItem or UpdateSyncPhotoPath
 * must run first, because CreateSyncImage checks the id and source path they set.
 * ReadOriginalImageData leaves the raw bytes and their length in fields that the writing steps
 * then use.
 */
using System;
using System.Text;
using IPhoneConnector;
using SyncLibrary.Parsers.iTunesCDB.Sync;
using System.Drawing;
using System.IO;
using SyncLibrary.Transfer.MediaTrans;
using ToolsHelper.SysLog;

namespace SyncLibrary.Transfer.Util.Photo
{
    /// <summary>
    /// _isToDevice decides which device is read and which is written. When it is false, the source
    /// is a local file and _ipod receives the result. When it is true, _ipod holds the source and
    /// _targetIPod receives the result.
    /// </summary>
    public class PhotoSpecialAirlock_ipad1:AbstractPhotoThmb
    {

        /// <summary>
        /// Set by ReadOriginalImageData to the raw byte count. The 3141 block starts right after
        /// the raw bytes, so the trailer's end offsets are counted up from this value.
        /// </summary>
        private int sourceoffset = 0;
        /// <summary>
        /// Raw, undecoded source bytes. They are written unchanged at the start of the output file,
        /// and their length appears twice in the trailer.
        /// </summary>
        private byte[] imgByte;
        private string _sourceImgPath = "";
        /// <summary>
        /// Comes from GetAirLockImageId. Zero counts as unset, and CreateSyncImage fails on it.
        /// </summary>
        private int _airlockImgId;
        private AirSync _photoSync;
        private PhotoAirSync _photoAirSync;
        private PhotoModel _photoItem;


        /// <summary>
        /// _isToDevice stays false here, so the source path is read locally and the file is written
        /// to ipod, which is marked as a pad device.
        /// </summary>
        public PhotoSpecialAirlock_ipad1(IPhone ipod, AirSync airSync)
            : base(ipod)
        {
            IsPadDevices = true;
            _photoSync = airSync;
        }

        /// <summary>
        /// Same as the AirSync constructor, except the sync object is kept as a PhotoAirSync.
        /// </summary>
        public PhotoSpecialAirlock_ipad1(IPhone ipod, PhotoAirSync airSync)
            : base(ipod)
        {
            IsPadDevices = true;
            _photoAirSync = airSync;
        }

        /// <summary>
        /// Device-to-device mode: the source is read from ipod and the output goes to targetiPod.
        /// IsPadDevices is not set by this constructor.
        /// </summary>
        public PhotoSpecialAirlock_ipad1(IPhone ipod, IPhone targetiPod, AirSync airSync)
            : base(ipod, targetiPod)
        {
            _photoSync = airSync;
            _isToDevice = true;
        }

        /// <summary>
        /// Leaves _isToDevice as the constructor set it, so PhotoPath is a local file unless the
        /// device-to-device constructor was used.
        /// </summary>
        public override void UpdateSyncPhotoItem(PhotoModel photoItem, string AssetID)
        {
            _airlockImgId = GetAirLockImageId(AssetID);
            _photoItem = photoItem;
            _sourceImgPath = photoItem.PhotoPath;
        }

        /// <summary>
        /// Switches to reading the source from the device itself. It points _targetIPod at _ipod,
        /// so the result is written back to that same device.
        /// </summary>
        public override void UpdateSyncPhotoPath(string photoSource, string AssetID)
        {
            _airlockImgId = GetAirLockImageId(AssetID);
            _sourceImgPath = photoSource;
            _isToDevice = true;
            _targetIPod = _ipod;
        }

        /// <summary>
        /// Returns false on any failed check, read, decode or thumbnail step, or when the target
        /// cannot be opened. It returns true once every block and the trailer have been written.
        /// </summary>
        public override bool CreateSyncImage(string targetPath)
        {
            #region Check Data

            // Device-to-device writes need both devices; the other mode needs only the one that is
            // written.
            if (_isToDevice)
            {
                if (_ipod == null)
                {
                    LogMessager.WriteInfo("Error:CreatePhotoAirlock[WriterImage] - iphone IsNull!");
                    return false;
                }
                if (_targetIPod == null)
                {
                    LogMessager.WriteInfo("Error:CreatePhotoAirlock[WriterImage] - target iphone IsNull!");
                    return false;
                }
            }
            else
            {
                if (_ipod == null)
                {
                    LogMessager.WriteInfo("Error:CreatePhotoAirlock[WriterImage] - iphone IsNull!");
                    return false;
                }
            }

            if (_airlockImgId == 0)
            {
                LogMessager.WriteInfo("Error:CreatePhotoAirlock[WriterImage] - AirlockImgId IsNull!");
                return false;
            }
            if (string.IsNullOrEmpty(_sourceImgPath))
            {
                LogMessager.WriteInfo("Error:CreatePhotoAirlock[WriterImage] - SourceImgPath IsNull!");
                return false;
            }

            #endregion

            // Besides the decoded image, this fills imgByte and sourceoffset, which every write
            // below depends on.
            Image originalImage = ReadOriginalImageData();
            if (originalImage == null)
            {
                return false;
            }

            // Every thumbnail is made from this one square image, normally 300 by 300.
            Image imgTemp = GetOriginalCutScalingThumb(originalImage, 300, 300);
            if (imgTemp == null)
            {
                return false;
            }

            // A disabled thumbnail stays an empty array. It adds no bytes to the file, and its
            // trailer entry gets length zero with the same end offset as the entry before it.
            byte[] ithmb_3141_data = new byte[0];
            byte[] ithmb_4040_data = new byte[0];
            byte[] ithmb_4031_data = new byte[0];
            byte[] ithmb_4032_data = new byte[0];
            byte[] ithmb_32_data = new byte[0];

            // thumbDict comes from the base class and chooses which of the five thumbnail types to
            // build. A null or empty result for an enabled type stops the whole write before
            // anything is deleted or opened.
            if (thumbDict[3141])
            {
                ithmb_3141_data = Createithmb_3141_Image(imgTemp);
                if ((ithmb_3141_data == null) || (ithmb_3141_data.Length == 0))
                {
                    LogMessager.WriteInfo("Error:CreatePhotoAirlock[WriterImage] - Formatted image '3141' failure!");
                    return false;
                }
            }

            if (thumbDict[4040])
            {
                ithmb_4040_data = Createithmb_4040_Image(imgTemp);
                if ((ithmb_4040_data == null) || (ithmb_4040_data.Length == 0))
                {
                    LogMessager.WriteInfo("Error:CreatePhotoAirlock[WriterImage] - Formatted image '4040' failure!");
                    return false;
                }
            }

            if (thumbDict[4031])
            {
                ithmb_4031_data = Createithmb_4031_Image(imgTemp);
                if ((ithmb_4031_data == null) || (ithmb_4031_data.Length == 0))
                {
                    LogMessager.WriteInfo("Error:CreatePhotoAirlock[WriterImage] - Formatted image '4031' failure!");
                    return false;
                }
            }

            if (thumbDict[4032])
            {
                ithmb_4032_data = Createithmb_4032_Image(imgTemp);
                if ((ithmb_4032_data == null) || (ithmb_4032_data.Length == 0))
                {
                    LogMessager.WriteInfo("Error:CreatePhotoAirlock[WriterImage] - Formatted image '4032' failure!");
                    return false;
                }
            }

            if(thumbDict[32])
            {
                ithmb_32_data = Createithmb_32_Image(imgTemp);
                if ((ithmb_32_data == null) || (ithmb_32_data.Length == 0))
                {
                    LogMessager.WriteInfo("Error:CreatePhotoAirlock[WriterImage] - Formatted image '32X32' failure!");
                    return false;
                }
            }
           
            // The decoded images can be released here, because only the raw imgByte and the
            // encoded thumbnail bytes go into the file.
            imgTemp.Dispose();
            imgTemp = null;
            originalImage.Dispose();
            originalImage = null;

            // Any existing file at the target is deleted first, so the WriteNew open below starts
            // from nothing. The check and delete use the path as it is before FilterImagePath
            // runs.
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

            // The filtered path is the one that gets opened.
            targetPath = FilterImagePath(targetPath);

            IPhoneFile fileStream = null;
            if (_isToDevice)
                fileStream = new IPhoneFile(_targetIPod, targetPath, OpenMode.WriteNew);
            else
                fileStream = new IPhoneFile(_ipod, targetPath, OpenMode.WriteNew);

            // A nonzero open state means the file could not be opened. Nothing is written, and the
            // result is false.
            if (fileStream._openState != 0)
                return false;

            #region Write Original Image Data

            fileStream.Write(imgByte, 0, imgByte.Length);
            // Together the three progress calls add up to imgByte.Length. For example, with 50000
            // raw bytes, a 6000-byte 3141 block and a 20000-byte 4040 block, they report 24000,
            // 6000 and 20000. The 4031, 4032 and 32 blocks report no progress.
            OnWritePhotoProgressEvent(imgByte.Length - ithmb_3141_data.Length - ithmb_4040_data.Length);

            #endregion

            #region Write Thumb Image Source
            // The thumbnail blocks follow the raw bytes back to back in the fixed order 3141,
            // 4040, 4031, 4032, 32, and the trailer offsets assume this order.
            fileStream.Write(ithmb_3141_data, 0, ithmb_3141_data.Length);
            OnWritePhotoProgressEvent(ithmb_3141_data.Length);

            fileStream.Write(ithmb_4040_data, 0, ithmb_4040_data.Length);
            OnWritePhotoProgressEvent(ithmb_4040_data.Length);

            fileStream.Write(ithmb_4031_data, 0, ithmb_4031_data.Length);
            fileStream.Write(ithmb_4032_data, 0, ithmb_4032_data.Length);

            fileStream.Write(ithmb_32_data , 0 ,ithmb_32_data.Length);
            #endregion

            #region Write Thumb Image Header

            // The trailer starts here, with each ReverseByte field four bytes wide. Counted field
            // by field, it is 12 + 8 + 48 + 24 + 32 = 124 bytes, the constant used in the suffix
            // below.
            byte[] imgTotalByte = ReverseByte(4035, 4);
            fileStream.Write(imgTotalByte, 0, imgTotalByte.Length);

            byte[] unknown197 = new byte[4];
            fileStream.Write(unknown197, 0, unknown197.Length);

            // sourceLen is written again in the 3041 entry that follows.
            byte[] sourceLen = ReverseByte(imgByte.Length, 4);
            fileStream.Write(sourceLen, 0, sourceLen.Length);

            #endregion

            #region Write Thumb Image info

            byte[] ifdId_ref = ReverseByte(3041, 4);
            fileStream.Write(ifdId_ref, 0, ifdId_ref.Length);
            fileStream.Write(sourceLen, 0, sourceLen.Length);

            #region Thumb Image 3141

            // Each thumbnail entry is three fields: block length, type code, and the file offset
            // where the block ends.
            byte[] ithmb_3141_Len = ReverseByte(ithmb_3141_data.Length, 4);
            fileStream.Write(ithmb_3141_Len, 0, ithmb_3141_Len.Length);
            byte[] ithmb_3141_Type = ReverseByte(3141, 4);
            fileStream.Write(ithmb_3141_Type, 0, ithmb_3141_Type.Length);

            // With 50000 raw bytes and a 6000-byte 3141 block, this end offset is 56000.
            int nextOffset = sourceoffset + ithmb_3141_data.Length;
            byte[] nextOffsetByte = ReverseByte(nextOffset, 4);
            fileStream.Write(nextOffsetByte, 0, nextOffsetByte.Length);

            #endregion

            #region Thumb Image 4040

            byte[] ithmb_4040_Len = ReverseByte(ithmb_4040_data.Length, 4);
            fileStream.Write(ithmb_4040_Len, 0, ithmb_4040_Len.Length);

            byte[] ithmb_4040_Type = ReverseByte(4040, 4);
            fileStream.Write(ithmb_4040_Type, 0, ithmb_4040_Type.Length);

            // Continuing the example, a 20000-byte 4040 block ends at 76000.
            int tempLen = nextOffset + ithmb_4040_data.Length;
            byte[] beginByte_4040 = ReverseByte(tempLen, 4);
            fileStream.Write(beginByte_4040, 0, beginByte_4040.Length);

            #endregion

            #region Thumb Image 4031

            byte[] ithmb_4031_Len = ReverseByte(ithmb_4031_data.Length, 4);
            fileStream.Write(ithmb_4031_Len, 0, ithmb_4031_Len.Length);

            byte[] ithmb_4031_type = ReverseByte(4031, 4);
            fileStream.Write(ithmb_4031_type, 0, ithmb_4031_type.Length);

            // A 25000-byte 4031 block would end at 101000.
            int offset4031 = tempLen + ithmb_4031_data.Length;
            byte[] beginByte4031 = ReverseByte(offset4031, 4);
            fileStream.Write(beginByte4031, 0, beginByte4031.Length);

            #endregion

            #region Thumb Image 4032

            byte[] ithmb_4032_Len = ReverseByte(ithmb_4032_data.Length, 4);
            fileStream.Write(ithmb_4032_Len, 0, ithmb_4032_Len.Length);

            byte[] ithmb_4032_type = ReverseByte(4032, 4);
            fileStream.Write(ithmb_4032_type, 0, ithmb_4032_type.Length);

            // A 12000-byte 4032 block would end at 113000.
            int offset4032 = offset4031 + ithmb_4032_data.Length;
            byte[] beginByte4032 = ReverseByte(offset4032, 4);
            fileStream.Write(beginByte4032, 0, beginByte4032.Length);

            #endregion

            #region Thumb Image 32X32
            // Unlike the four entries above, the 32 by 32 entry is six fixed values and carries
            // neither the block's length nor its offset.
            int width = 2048;
            byte[] ihmb_32_width = ReverseByte(width, 4);
            fileStream.Write(ihmb_32_width, 0, ihmb_32_width.Length);

            byte[] null_32 = new byte[4];
            fileStream.Write(null_32, 0, null_32.Length);

            int ihmb_32_height = 32;
            byte[] ihmb_32_height_ = ReverseByte(ihmb_32_height, 4);
            fileStream.Write(ihmb_32_height_, 0, ihmb_32_height_.Length);

            byte[] null_32_4 = new byte[4];
            fileStream.Write(null_32_4, 0, null_32_4.Length);

            int ihmb_32_iPodAdd = 6;
            byte[] ihmb_32_iPodAdd_ = ReverseByte(ihmb_32_iPodAdd, 4);
            fileStream.Write(ihmb_32_iPodAdd_, 0, ihmb_32_iPodAdd_.Length);

            int ihmb_32_normalAdd = 12;
            byte[] ihmb_32_normalAdd_ = ReverseByte(ihmb_32_normalAdd, 4);
            fileStream.Write(ihmb_32_normalAdd_, 0, ihmb_32_normalAdd_.Length);

            #endregion

            #endregion

            #region Write suffix

            // tempLenByte is the size of the whole file: every data block plus the 124-byte
            // trailer. In the example, a 2000-byte 32 block makes the data 115000 bytes and the
            // file 115124.
            int tempLenByte = imgByte.Length + ithmb_3141_data.Length + ithmb_4040_data.Length + ithmb_4031_data.Length + ithmb_4032_data.Length + ithmb_32_data.Length + 124;
            // This data-only length is also the offset where the trailer begins.
            int headImg4035LenByte = tempLenByte - 124;
            byte[] headImg4035LenByte_ = ReverseByte(headImg4035LenByte, 4);
            fileStream.Write(headImg4035LenByte_, 0, headImg4035LenByte_.Length);

            int AirlockImgId = _airlockImgId;
            // Twelve zero bytes come before the airlock image id and the total file length.
            byte[] tempByte = new byte[8];
            fileStream.Write(tempByte, 0, tempByte.Length);
            byte[] zero_4_4 = new byte[4];
            fileStream.Write(zero_4_4, 0, zero_4_4.Length);
            byte[] AirlockImgId_ = ReverseByte(AirlockImgId, 4);
            fileStream.Write(AirlockImgId_, 0, AirlockImgId_.Length);
            byte[] TotalLength_ = ReverseByte(tempLenByte, 4);
            fileStream.Write(TotalLength_, 0, TotalLength_.Length);

            int unknown5 = 2;
            byte[] unknown5_ = ReverseByte(unknown5, 4);
            fileStream.Write(unknown5_, 0, unknown5_.Length);

            // These four ASCII characters close the file, right after the fixed value 2.
            byte[] formatId = System.Text.Encoding.Default.GetBytes("imth");
            fileStream.Write(formatId, 0, formatId.Length);

            #endregion

            fileStream.Close();

            ithmb_3141_data = null;
            ithmb_4040_data = null;
            ithmb_4031_data = null;
            ithmb_4032_data = null;
            ithmb_32_data = null;
            unknown197 = null;
            ihmb_32_width = null;
            null_32 = null;
            ihmb_32_height_ = null;
            ihmb_32_iPodAdd_ = null;
            ihmb_32_normalAdd_ = null;
            tempByte = null;
            zero_4_4 = null;
            AirlockImgId_ = null;
            TotalLength_ = null;
            unknown5_ = null;
            formatId = null;
            fileStream = null;

            return true;
        }

        #region Create Image

        /// <summary>
        /// Returns the decoded source image, or null after logging. On success imgByte holds the
        /// file's raw bytes and sourceoffset holds their length. A missing file, an empty read or
        /// an exception all lead to null.
        /// </summary>
        private Image ReadOriginalImageData()
        {
            #region Read Data

            try
            {
                // In device-read mode the source is on _ipod; otherwise _sourceImgPath is a local
                // path.
                if (_isToDevice)
                {
                    //check file
                    if (_ipod.ItemExists(_sourceImgPath) == false)
                    {
                        LogMessager.WriteInfo("Error:CreatePhotoAirlock[WriterImage] - SourceImgPath No Exists. failed 2!");
                        return null;
                    }
                    // FilterImagePath runs only after the existence check, and the filtered path
                    // replaces _sourceImgPath.
                    _sourceImgPath = FilterImagePath(_sourceImgPath);

                    IPhoneFile sourceFile = new IPhoneFile(_ipod, _sourceImgPath, OpenMode.Read);
                    // The buffer is sized from the device file's reported length and filled by one
                    // Read call.
                    imgByte = new byte[sourceFile.Length];
                    sourceFile.Read(imgByte, 0, imgByte.Length);
                    sourceFile.Close();
                }
                else
                {
                    //check file
                    if (File.Exists(_sourceImgPath) == false)
                    {
                        LogMessager.WriteInfo("Error:CreatePhotoAirlock[WriterImage] - SourceImgPath No Exists. failed 2!");
                        return null;
                    }

                    FileStream fs = new FileStream(_sourceImgPath, FileMode.Open, FileAccess.Read);
                    BinaryReader br = new BinaryReader(fs);

                    imgByte = br.ReadBytes((int)br.BaseStream.Length);

                    br.Close();
                    fs.Close();
                }

               

                // An empty source file is rejected here, before any decode is tried.
                if (imgByte == null || imgByte.Length == 0)
                {
                    LogMessager.WriteInfo("Error:CreatePhotoAirlock[WriterImage] - Source Image Read Faild!");
                    return null;
                }
                else
                {
                    sourceoffset = imgByte.Length;
                }
            }
            catch (Exception ex)
            {
                // Any exception while reading is logged and clears imgByte, so the check below
                // returns null.
                LogMessager.Write(String.Format("StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message), LogMessager.LogMessageType.Error);
                imgByte = null;
            }

            #endregion

            if (imgByte == null)
            {
                return null;
            }

            Image img = null;
            try
            {
                // imgByte is kept as a field after decoding, because CreateSyncImage writes these
                // raw bytes to the file. The stream is left open, because the decoded image reads
                // from it for its lifetime.
                MemoryStream byteStream = new MemoryStream(imgByte);
                img = Image.FromStream(byteStream);
            }
            catch (Exception e)
            {
                // Bytes that Image.FromStream cannot decode are logged here and give null, which
                // CreateSyncImage treats as failure.
                img = null;
                LogMessager.WriteInfo("Convet Byte To Image Is Failed. 3141 - UsuallyAirlock, Exception:" + e.Message);
            }

            return img;

        }

        /// <summary>
        /// Crops the photo to a square whose side is its shorter dimension, then scales the crop.
        /// </summary>
        private Image GetOriginalCutScalingThumb(Image originalImage, int controlWidth, int controlHeight)
        {

            Image tempImg = CutOriginalImage(originalImage);
            if (tempImg == null)
            {
                return null;
            }

            Image newImg = null;
            // The branch is chosen from the uncropped size, but it is the crop that gets scaled.
            if (originalImage.Width > controlWidth)		// 宽度比控件宽  
            {
                //缩放  
                int newWidth = controlWidth;

                // The height term cancels, so newHeigth equals controlWidth and the result is
                // square. For example, a 1200 by 800 photo is cropped to 800 by 800 and scaled to
                // 300 by 300.
                int newHeigth = ((tempImg.Height * controlWidth) / tempImg.Height);//宽比高  
                newImg = iPadSuchAsScalingImage(tempImg, newWidth, newHeigth);

            }
            else if (originalImage.Height > controlHeight)  // 高度比控件高  
            {

                // Here newWidth likewise equals controlHeight. A 200 by 400 photo is cropped to
                // 200 by 200 and then enlarged to 300 by 300.
                int newWidth = ((tempImg.Width * controlHeight) / tempImg.Width);//高比宽  
                int newHeigth = controlHeight;
                newImg = iPadSuchAsScalingImage(tempImg, newWidth, newHeigth);
            }
            else
            {
                // When the original already fits within 300 by 300, the square crop itself is
                // returned.
                newImg = tempImg;
            }

            // The crop is disposed only when a scaled copy replaced it. When the crop itself is
            // returned, the caller owns it.
            if (!ReferenceEquals(newImg, tempImg))
                tempImg.Dispose();

            return newImg;
        }

        /// <summary>
        /// Handles inputs no larger than the target box. It scales first to (f_width + 6) by
        /// f_heigth, then to a square of side f_heigth, because the width term cancels. For 3141
        /// that goes 85 by 78, then 78 by 78. Returns null if the first scaling gives nothing.
        /// </summary>
        private Bitmap CreateSmallImg(Image originalImage, int f_width, int f_heigth, string ImageName)
        {
            Bitmap newBmp = null;

            Bitmap smallImg = SuchAsScalingSmallImage(originalImage, f_width + 6, f_heigth);
            if (smallImg != null)
            {
                int newWidth = ((smallImg.Width * f_heigth) / smallImg.Width);//宽比高  
                int newHeigth = f_heigth;


                newBmp = iPadSuchAsScalingImage(smallImg, newWidth, newHeigth);
                smallImg.Dispose();
            }

            return newBmp;
        }

        /// <summary>
        /// The square's side is the shorter dimension: 1200 by 800 gives 800 by 800, and 600 by 900
        /// gives 600 by 600. Square inputs take the second branch. Both branches use the 16-bit
        /// RGB555 pixel format.
        /// </summary>
        private Image CutOriginalImage(Image originalImage)
        {
            Image smallImg = null;
            if (originalImage.Width > originalImage.Height)
            {
                smallImg = GenerateResizedImage(originalImage, originalImage.Height, originalImage.Height, "", System.Drawing.Imaging.PixelFormat.Format16bppRgb555, "H", false);
                
            }
            else
            {
                smallImg = GenerateResizedImage(originalImage, originalImage.Width, originalImage.Width, "", System.Drawing.Imaging.PixelFormat.Format16bppRgb555, "W", false);
            }
            return smallImg;
        }

        /// <summary>
        /// Every branch yields a square. For the usual 300 by 300 input the first branch applies
        /// and gives 78 by 78.
        /// </summary>
        private byte[] Createithmb_3141_Image(Image originalImage)
        {
            string tempFileFullName = string.Format(OutPutFolder, "3141_80X80.jpg");
            byte[] imgByte_result = null;

            int ihmb_3141_width = 79;
            int ihmb_3141_heigth = 78;

            Bitmap newImg_result = null;

            // newWidth reduces to 78, so an input taller than 78 becomes 78 by 78.
            if (originalImage.Height > ihmb_3141_heigth)
            {
                int newWidth = ((originalImage.Width * ihmb_3141_heigth) / originalImage.Width);
                int newHeigth = ihmb_3141_heigth;
                newImg_result = iPadSuchAsScalingImage(originalImage, newWidth, newHeigth);
            }
            else
            {
                // An input no taller than 78 but wider than 79 gets newHeigth of 79, so it becomes
                // 79 by 79.
                if (originalImage.Width > ihmb_3141_width)      // 宽度比控件宽  
                {
                    //缩放  
                    int newWidth = ihmb_3141_width;

                    int newHeigth = ((originalImage.Height * ihmb_3141_width) / originalImage.Height);//宽比高  
                    newImg_result = iPadSuchAsScalingImage(originalImage, newWidth, newHeigth);
                   
                }
                else
                {
                    newImg_result = CreateSmallImg(originalImage, ihmb_3141_width, ihmb_3141_heigth, "3141_80X80.jpg");
                }

            }

            // IsOutPut also saves the bitmap to a file named from the OutPutFolder format string,
            // before it is encoded.
            if (IsOutPut)
            {
                newImg_result.Save(tempFileFullName);
            }
            // A null bitmap leaves the result null, which CreateSyncImage rejects.
            if (newImg_result != null)
            {
                imgByte_result = GetByteData(newImg_result);
                newImg_result.Dispose();
            }


            return imgByte_result;
        }

        /// <summary>
        /// 优先按比例缩放。
        /// </summary>
        private byte[] Createithmb_4040_Image(Image originalImage)
        {
            string tempFileFullName = string.Format(OutPutFolder, "4040_158X158.jpg");

            // Same three-way choice as the 3141 thumbnail, with a 158 box. A 300 by 300 input
            // becomes 158 by 158, a 158-high input wider than 159 becomes 159 by 159, and smaller
            // inputs go through CreateSmallImg to 158 by 158.
            int ihmb_4040_width = 159;
            int ihmb_4040_heigth = 158;

            Bitmap newBmp_result = null;

            if (originalImage.Height > ihmb_4040_heigth)
            {
                int newWidth = ((originalImage.Width * ihmb_4040_heigth) / originalImage.Width);
                int newHeigth = ihmb_4040_heigth;

                newBmp_result = iPadSuchAsScalingImage(originalImage, newWidth, newHeigth);

            }
            else
            {
                if (originalImage.Width > ihmb_4040_width)      // 宽度比控件宽  
                {
                    //缩放  
                    int newWidth = ihmb_4040_width;

                    int newHeigth = ((originalImage.Height * ihmb_4040_width) / originalImage.Height);//宽比高  
                    newBmp_result = iPadSuchAsScalingImage(originalImage, newWidth, newHeigth);

                }
                else
                {
                    newBmp_result = CreateSmallImg(originalImage, ihmb_4040_width, ihmb_4040_heigth, "4040_158X158.jpg");
                }
            }


            if (IsOutPut)
            {
                newBmp_result.Save(tempFileFullName);
            }

            // The encoded bytes come from GetByteData in the base class. The bitmap is disposed
            // afterwards, since only the bytes are kept.
            byte[] result = GetByteData(newBmp_result);
            if (newBmp_result != null) { newBmp_result.Dispose(); }
            return result;
        }

        /// <summary>
        /// Same scheme with a 168 box, so a 300 by 300 input becomes 168 by 168.
        /// </summary>
        private byte[] Createithmb_4031_Image(Image originalImage)
        {
            string tempFileFullName = string.Format(OutPutFolder, "4031_168X168.jpg");

            int ihmb_4031_width = 169;
            int ihmb_4031_heigth = 168;

            Bitmap newBmp_result = null;

            if (originalImage.Height > ihmb_4031_heigth)
            {
                int newWidth = ((originalImage.Width * ihmb_4031_heigth) / originalImage.Width);
                int newHeigth = ihmb_4031_heigth;

                newBmp_result = iPadSuchAsScalingImage(originalImage, newWidth, newHeigth);

            }
            else
            {
                if (originalImage.Width > ihmb_4031_width)      // 宽度比控件宽  
                {
                    //缩放  
                    int newWidth = ihmb_4031_width;

                    int newHeigth = ((originalImage.Height * ihmb_4031_width) / originalImage.Height);//宽比高  
                    newBmp_result = iPadSuchAsScalingImage(originalImage, newWidth, newHeigth);

                }
                else
                {
                    newBmp_result = CreateSmallImg(originalImage, ihmb_4031_width, ihmb_4031_heigth, "4031_168X168.jpg");
                }
            }


            if (IsOutPut)
            {
                newBmp_result.Save(tempFileFullName);
            }

            byte[] result = GetByteData(newBmp_result);
            if (newBmp_result != null) { newBmp_result.Dispose(); }
            return result;
        }

        /// <summary>
        /// The box is 120 by 120, so both scaling branches give 120 by 120 and a 300 by 300 input
        /// takes the first.
        /// </summary>
        private byte[] Createithmb_4032_Image(Image originalImage)
        {
            string tempFileFullName = string.Format(OutPutFolder, "4032_120X120.jpg");

            int ihmb_4032_width = 120;
            int ihmb_4032_heigth = 120;

            Bitmap newBmp_result = null;

            if (originalImage.Height > ihmb_4032_heigth)
            {
                int newWidth = ((originalImage.Width * ihmb_4032_heigth) / originalImage.Width);
                int newHeigth = ihmb_4032_heigth;
                newBmp_result = iPadSuchAsScalingImage(originalImage, newWidth, newHeigth);

            }
            else
            {
                if (originalImage.Width > ihmb_4032_width)      // 宽度比控件宽  
                {
                    //缩放  
                    int newWidth = ihmb_4032_width;

                    int newHeigth = ((originalImage.Height * ihmb_4032_width) / originalImage.Height);//宽比高  
                    newBmp_result = iPadSuchAsScalingImage(originalImage, newWidth, newHeigth);
                }
                else
                {
                    newBmp_result = CreateSmallImg(originalImage, ihmb_4032_width, ihmb_4032_heigth, "4032_120X120.jpg");
                }
            }

            if (IsOutPut)
            {
                newBmp_result.Save(tempFileFullName);
            }

            byte[] result = GetByteData(newBmp_result);
            if (newBmp_result != null) { newBmp_result.Dispose(); }
            return result;
        }

        /// <summary>
        /// Uses a 32 by 32 box, so a 300 by 300 input becomes 32 by 32. Its debug file name shares
        /// the 4032 prefix.
        /// </summary>
        private byte[] Createithmb_32_Image(Image originalImage)
        {
            string tempFileFullName = string.Format(OutPutFolder, "4032_32X32.jpg");

            int ithmb_32_width = 32;
            int ithmb_32_heigth = 32;

            Bitmap newBmp_result = null;

            if(originalImage.Height > ithmb_32_heigth)
            {
                int newWidth = ((originalImage.Width * ithmb_32_heigth) / originalImage.Width);
                int newHeight = ithmb_32_heigth;
                newBmp_result = iPadSuchAsScalingImage(originalImage, newWidth, newHeight);
            }
            else
            {
                if (originalImage.Width > ithmb_32_width)      // 宽度比控件宽  
                {
                    //缩放  
                    int newWidth = ithmb_32_width;

                    int newHeigth = ((originalImage.Height * ithmb_32_width) / originalImage.Height);//宽比高  
                    newBmp_result = iPadSuchAsScalingImage(originalImage, newWidth, newHeigth);
                }
                else
                {
                    newBmp_result = CreateSmallImg(originalImage, ithmb_32_width, ithmb_32_heigth, "4032_32X32.jpg");
                }
            }

            if (IsOutPut)
            {
                newBmp_result.Save(tempFileFullName);
            }

            byte[] result = GetByteData(newBmp_result);
            if (newBmp_result != null) { newBmp_result.Dispose(); }
            return result;
        }

        #endregion

    }
}
