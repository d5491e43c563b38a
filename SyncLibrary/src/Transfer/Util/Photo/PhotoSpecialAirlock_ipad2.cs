/*
 * Builds a photo file for a pad device. It reads an original image, cuts it to a square and scales
 * it to a 400-pixel working thumbnail. From that it renders up to five fixed-size square
 * thumbnails and writes the result to a path on a device. UpdateSyncPhotoItem or
 * UpdateSyncPhotoPath must run first to set the source path and the id; CreateSyncImage then does
 * the rest. The output is the raw source bytes, three zero bytes, the thumbnail blobs in a fixed
 * order, and a 124-byte trailer recording each blob's offset, length and type tag, the chunk
 * sizes, the id and the "imth" tag. _isToDevice decides whether the source comes from _ipod or
 * local disk, and whether _targetIPod or _ipod receives the file.
 */
using System;
using System.Text;
using System.Drawing.Imaging;
using System.Drawing;
using System.IO;
using IPhoneConnector;
using ToolsHelper.SysLog;
using SyncLibrary.Parsers.iTunesCDB.Sync;
using SyncLibrary.Transfer.MediaTrans;

namespace SyncLibrary.Transfer.Util.Photo
{
    /// <summary>
    /// Holds per-photo state between an Update call and CreateSyncImage, so one instance handles
    /// one photo at a time; the fields are overwritten by each Update call and by
    /// ReadOriginalImageData.
    /// </summary>
    public class PhotoSpecialAirlock_ipad2 : AbstractPhotoThmb
    {
        /// <summary>
        /// Length in bytes of the raw source image, set by ReadOriginalImageData; the trailer uses
        /// it as the start point for every thumbnail offset.
        /// </summary>
        private int sourceoffset;
        /// <summary>
        /// Raw bytes of the source image, filled by ReadOriginalImageData and written unchanged at
        /// the start of the output file.
        /// </summary>
        private byte[] imgByte;
        /// <summary>
        /// Id from GetAirLockImageId; CreateSyncImage refuses to run while it is 0 and writes it
        /// into the trailer.
        /// </summary>
        private int _airlockImgId;
        private string _sourceImgPath = "";
        private PhotoModel _photoItem = null;
        private AirSync _photoSync = null;
        private PhotoAirSync _photoAirSync = null;

        /// <summary>
        /// Used when the photo source is on local disk and the output goes to the given device;
        /// this constructor and the next also mark the instance as a pad device.
        /// </summary>
        public PhotoSpecialAirlock_ipad2(IPhone ipod, AirSync airSync):base(ipod)
        {
            this.IsPadDevices = true;
            this._photoSync = airSync;
        }

        /// <summary>
        /// Same as the AirSync constructor, but keeps a PhotoAirSync instead.
        /// </summary>
        public PhotoSpecialAirlock_ipad2(IPhone ipod, PhotoAirSync airSync)
            : base(ipod)
        {
            this.IsPadDevices = true;
            this._photoAirSync = airSync;
        }

        /// <summary>
        /// 写入至设备
        /// </summary>
        /// <param name="ipod"></param>
        /// <param name="targetiPod"></param>
        /// <param name="airSync"></param>
        public PhotoSpecialAirlock_ipad2(IPhone ipod, IPhone targetiPod, AirSync airSync)
            : base(ipod, targetiPod)
        {
            // With _isToDevice set, the source is read from ipod and the built file is written to
            // targetiPod.
            this._photoSync = airSync;
            this._isToDevice = true;
        }

        public override void UpdateSyncPhotoItem(PhotoModel photoItem, string AssetID)
        {
            // Both Update methods must run before CreateSyncImage, because it checks the id and
            // source path they set.
            this._airlockImgId = GetAirLockImageId(AssetID);
            this._photoItem = photoItem;
            this._sourceImgPath = photoItem.PhotoPath;
        }

        public override void UpdateSyncPhotoPath(string photoSource, string AssetID)
        {
            this._airlockImgId = GetAirLockImageId(AssetID);
            // Unlike UpdateSyncPhotoItem, this makes the photo source a path on the device itself.
            this._sourceImgPath = photoSource;
            this._isToDevice = true;
            // Source and target become the same device, so CreateSyncImage reads from and writes
            // back to _ipod.
            this._targetIPod = _ipod;
        }

        public override bool CreateSyncImage(string targetPath)
        {
            // Device-to-device mode needs both the source and the target connection; local mode
            // only needs the device being written to.
            if (_isToDevice)
            {
                if (_ipod == null)
                {
                    LogMessager.WriteInfo("Error:PhotoSpecialAirlock_ipad2[WriterImage] - iphone IsNull!");
                    return false;
                }

                if (_targetIPod == null)
                {
                    LogMessager.WriteInfo("Error:PhotoSpecialAirlock_ipad2[WriterImage] - target iphone IsNull!");
                    return false;
                }
            }
            else
            {
                if (_ipod == null)
                {
                    LogMessager.WriteInfo("Error:PhotoSpecialAirlock_ipad2[WriterImage] - iphone IsNull!");
                    return false;
                }
            }

            if (_airlockImgId == 0)
            {
                LogMessager.WriteInfo("Error:PhotoSpecialAirlock_ipad2[WriterImage] - AirlockImgId IsNull!");
                return false;
            }

            if (string.IsNullOrEmpty(_sourceImgPath))
            {
                LogMessager.WriteInfo("Error:PhotoSpecialAirlock_ipad2[WriterImage] - SourceImgPath IsNull!");
                return false;
            }
            // Stay 0 if reading the working thumbnail's size throws; the Createithmb methods then
            // skip both scaling branches and use CreateSmallImg.
            int _compressWidth = 0;//压缩图宽
            int _compressHeight = 0;//压缩图高
            //读原图
            Image originalImage = ReadOriginalImageData();
            if (originalImage == null)
            {
                return false;
            }
            try
            {
                int width = originalImage.Width;
                int height = originalImage.Height;
            }
            catch (Exception ex)
            {
                LogMessager.WriteInfo("Get Original Image Format Exception:" + ex.Message);
            }

            // Produces the square working thumbnail that every size below is rendered from; for
            // example, a 1200x900 photo becomes a 900x900 cut, then 400x400.
            Image compressImage = GetOriginalCutScalingThumb(originalImage, 400, 400);
            if (compressImage == null) { return false; }
            try
            {
                _compressWidth = compressImage.Width;
                _compressHeight = compressImage.Height;
            }
            catch (Exception ex)
            {
                LogMessager.WriteInfo("Get Compress Image Format Exception:" + ex.Message);
                _compressWidth = 0;
                _compressHeight = 0;
            }
            // Start as empty arrays so a size switched off in thumbDict writes zero bytes and
            // records length 0, not null.
            byte[] ithmb_4140_Byte = new byte[0];
            byte[] ithmb_4031_Byte = new byte[0];
            byte[] ithmb_4131_Byte = new byte[0];
            byte[] ithmb_4132_Byte = new byte[0];
            byte[] ithmb_32_Byte = new byte[0];
            // Each enabled size must produce data, or the method stops before anything is deleted
            // or written on the device.
            if (thumbDict[4140])
            {
                ithmb_4140_Byte = Createithmb_4140_Image(compressImage, _compressWidth, _compressHeight);
                if (ithmb_4140_Byte == null || ithmb_4140_Byte.Length == 0)
                {
                    LogMessager.WriteInfo("Error:CreatePhotoAirlock[WriterImage] - Formatted image '4140' failure!");
                    return false;
                }
            }
            if (thumbDict[4031])
            {
                ithmb_4031_Byte = Createithmb_4031_Image(compressImage, _compressWidth, _compressHeight);
                if (ithmb_4031_Byte == null || ithmb_4031_Byte.Length == 0)
                {
                    LogMessager.WriteInfo("Error:CreatePhotoAirlock[WriterImage] - Formatted image '4031' failure!");
                    return false;
                }
            }
            if (thumbDict[4131])
            {
                ithmb_4131_Byte = Createithmb_4131_Image(compressImage, _compressWidth, _compressHeight);
                if (ithmb_4131_Byte == null || ithmb_4131_Byte.Length == 0)
                {
                    LogMessager.WriteInfo("Error:CreatePhotoAirlock[WriterImage] - Formatted image '4131' failure!");
                    return false;
                }
            }
            if (thumbDict[4132])
            {
                ithmb_4132_Byte = Createithmb_4132_Image(compressImage, _compressWidth, _compressHeight);
                if (ithmb_4132_Byte == null || ithmb_4132_Byte.Length == 0)
                {
                    LogMessager.WriteInfo("Error:CreatePhotoAirlock[WriterImage] - Formatted image '4132' failure!");
                    return false;
                }
            }
            if (thumbDict[32])
            {
                ithmb_32_Byte = Createithmb_32_Image(compressImage, _compressWidth, _compressHeight);
                if (ithmb_32_Byte == null || ithmb_32_Byte.Length == 0)
                {
                    LogMessager.WriteInfo("Error:CreatePhotoAirlock[WriterImage] - Formatted image '32X32' failure!");
                    return false;
                }
            }

            // The images are freed once every blob is in memory; everything after this works on
            // byte arrays.
            compressImage.Dispose();
            compressImage = null;
            originalImage.Dispose();
            originalImage = null;

            // The old file is removed first because the file is then opened with WriteNew. The
            // existence check and the delete use targetPath as passed; only the opening uses the
            // filtered path.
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


            targetPath = FilterImagePath(targetPath);
            IPhoneFile file = null;
            if (_isToDevice)
            {
                file = new IPhoneFile(this._targetIPod, targetPath, OpenMode.WriteNew);
            }
            else
            {
                file = new IPhoneFile(this._ipod, targetPath, OpenMode.WriteNew);
            }
            // A non-zero open state means the file could not be created, so nothing is written.
            if (file._openState != 0)
            { return false; }

            //**write img data to remote file first**
            file.Write(this.imgByte, 0, this.imgByte.Length);
            // The three progress reports add up to imgByte.Length. The first reports the source
            // size minus the 4140 and 4031 blob sizes; the other two report those blobs. The later
            // blobs are not reported.
            OnWritePhotoProgressEvent((imgByte.Length - ithmb_4140_Byte.Length - ithmb_4031_Byte.Length));
            // Three zero bytes sit between the source data and the first thumbnail; this is why
            // every offset below starts at sourceoffset + 3.
            byte[] images = new byte[3];
            file.Write(images, 0, images.Length);
            file.Write(ithmb_4140_Byte, 0, ithmb_4140_Byte.Length);
            OnWritePhotoProgressEvent(ithmb_4140_Byte.Length);
            file.Write(ithmb_4031_Byte, 0, ithmb_4031_Byte.Length);
            OnWritePhotoProgressEvent(ithmb_4031_Byte.Length);
            file.Write(ithmb_4131_Byte, 0, ithmb_4131_Byte.Length);
            file.Write(ithmb_4132_Byte, 0, ithmb_4132_Byte.Length);
            file.Write(ithmb_32_Byte, 0, ithmb_32_Byte.Length);

            //Ithmb--param1
            byte[] atomType = ReverseByte(4037, 4);//mhod4037
            file.Write(atomType, 0, atomType.Length);

            byte[] states = new byte[4];//state=0
            file.Write(states, 0, states.Length);

            // Equals the source image length, set in ReadOriginalImageData, so it also marks where
            // the three zero bytes begin.
            byte[] sourceOffset = ReverseByte(sourceoffset, 4);
            file.Write(sourceOffset, 0, sourceOffset.Length);//write this.Offset
            byte[] reserved1 = ReverseByte(3141, 4);//reserved1 is 3141
            file.Write(reserved1, 0, reserved1.Length);

            // First byte of the 4140 blob. For a 100000-byte source it is 100003; with a 5000-byte
            // 4140 blob, the 4031 offset below is 105003.
            int newSourceOffset = sourceoffset + 3;
            byte[] newOffset = ReverseByte(newSourceOffset, 4);
            file.Write(newOffset, 0, newOffset.Length);//write newOffset

            byte[] ithmb_4140_Length = ReverseByte(ithmb_4140_Byte.Length, 4);
            file.Write(ithmb_4140_Length, 0, ithmb_4140_Length.Length);     //write ithmb_4140_Length

            byte[] ithmb_4140_Type = ReverseByte(4140, 4);
            file.Write(ithmb_4140_Type, 0, ithmb_4140_Type.Length);   //write ithmb_4140_Type

            // Each offset is the previous offset plus the previous blob's length, so a disabled
            // size gives the next size the same offset.
            int ithmb_4031_Offset = newSourceOffset + ithmb_4140_Byte.Length;
            byte[] ithmb_4031_Offset_Write = ReverseByte(ithmb_4031_Offset, 4);
            file.Write(ithmb_4031_Offset_Write, 0, ithmb_4031_Offset_Write.Length);//write ithmb_4031_Offset

            byte[] ithmb_4031_Length = ReverseByte(ithmb_4031_Byte.Length, 4);
            file.Write(ithmb_4031_Length, 0, ithmb_4031_Length.Length);     //write ithmb_4031_Length

            byte[] ithmb_4031_Type = ReverseByte(4031, 4);
            file.Write(ithmb_4031_Type, 0, ithmb_4031_Type.Length);  //write ithmb_4031_Type

            int ithmb_4131_Offset = ithmb_4031_Offset + ithmb_4031_Byte.Length;
            byte[] ithmb_4131_Offset_Write = ReverseByte(ithmb_4131_Offset, 4);
            file.Write(ithmb_4131_Offset_Write, 0, ithmb_4131_Offset_Write.Length);//write ithmb_4131_Offset

            byte[] ithmb_4131_Length = ReverseByte(ithmb_4131_Byte.Length, 4);
            file.Write(ithmb_4131_Length, 0, ithmb_4131_Length.Length);     //write ithmb_4131_Length

            byte[] ithmb_4131_Type = ReverseByte(4131, 4);
            file.Write(ithmb_4131_Type, 0, ithmb_4131_Type.Length);   //write ithmb_4131_Type

            int ithmb_4132_Offset = ithmb_4131_Offset + ithmb_4131_Byte.Length;
            byte[] ithmb_4132_Offset_Write = ReverseByte(ithmb_4132_Offset, 4);
            file.Write(ithmb_4132_Offset_Write, 0, ithmb_4132_Offset_Write.Length);//write ithmb_4132_Offset

            byte[] ithmb_4132_Length = ReverseByte(ithmb_4132_Byte.Length, 4);
            file.Write(ithmb_4132_Length, 0, ithmb_4132_Length.Length);     //write ithmb_4132_Length

            byte[] ithmb_4132_Type = ReverseByte(4132, 4);
            file.Write(ithmb_4132_Type, 0, ithmb_4132_Type.Length);   //write ithmb_4132_Type

            // The 32 blob's offset follows the same chain, but its length slot is written as the
            // fixed values that follow, not ithmb_32_Byte.Length.
            int ithmb_32_Offset = ithmb_4132_Offset + ithmb_4132_Byte.Length;
            byte[] ithmb_32_Offset_Write = ReverseByte(ithmb_32_Offset, 4);
            file.Write(ithmb_32_Offset_Write, 0, ithmb_32_Offset_Write.Length);//write ithmb_32_Offset

            // Fixed values written as they stand, together with the zero fields and the 6 and 12
            // below.
            int ithmb_32_Length_256P = 8192;
            byte[] ithmb_32_Length_256P_Write = ReverseByte(ithmb_32_Length_256P, 4);
            file.Write(ithmb_32_Length_256P_Write, 0, ithmb_32_Length_256P_Write.Length);     //write ithmb_32_Length_256P

            byte[] ithmb_32_Type_256P_Write = new byte[4];
            file.Write(ithmb_32_Type_256P_Write, 0, ithmb_32_Type_256P_Write.Length);   //write ithmb_32_Type_256P

            int ithmb_New_32X32_Length = 32;
            byte[] ithmb_New_32X32_Length_Write = ReverseByte(ithmb_New_32X32_Length, 4);
            file.Write(ithmb_New_32X32_Length_Write, 0, ithmb_New_32X32_Length_Write.Length);     //write ithmb_32_Length

            byte[] ithmb_32_Type_New_XXX = new byte[4];
            file.Write(ithmb_32_Type_New_XXX, 0, ithmb_32_Type_New_XXX.Length);   //write ithmb_32_Type

            int iwSixXSix = 6;
            byte[] iwSixXSixByte = ReverseByte(iwSixXSix, 4);
            file.Write(iwSixXSixByte, 0, iwSixXSixByte.Length);

            int iwTwelveXTwelve = 12;
            byte[] iwTwelveXTwelveByte = ReverseByte(iwTwelveXTwelve, 4);
            file.Write(iwTwelveXTwelveByte, 0, iwTwelveXTwelveByte.Length);

            // Equals the full file size: the source bytes, 3 zero bytes, five blobs and the
            // 124-byte trailer. For example, 100000 + 3 + 20000 of blobs + 124 = 120127.
            int ichunkLength = imgByte.Length + 3 + ithmb_4140_Byte.Length + ithmb_4031_Byte.Length + ithmb_4131_Byte.Length + ithmb_4132_Byte.Length + ithmb_32_Byte.Length + 124;
            // Size of everything before the trailer, which is where the trailer itself begins.
            int attomLength = ichunkLength - 124;
            byte[] attomLength_Write = ReverseByte(attomLength, 4);
            file.Write(attomLength_Write, 0, attomLength_Write.Length);     //write attomHeaderLength
            int airlockId = _airlockImgId;
            byte[] sixNullByte = new byte[8];
            file.Write(sixNullByte, 0, sixNullByte.Length);
            byte[] trackByte = new byte[4];
            file.Write(trackByte, 0, trackByte.Length);

            byte[] airlockId_Write = ReverseByte(airlockId, 4);
            file.Write(airlockId_Write, 0, airlockId_Write.Length);                //write airlockId

            byte[] ichunkLength_Write = ReverseByte(ichunkLength, 4);
            file.Write(ichunkLength_Write, 0, ichunkLength_Write.Length);          //write ichunkLength

            int imhodType = 2;
            byte[] imhodType_Write = ReverseByte(imhodType, 4);
            file.Write(imhodType_Write, 0, imhodType_Write.Length);

            // These four ASCII characters end the trailer and give the 124-byte total.
            byte[] imthByte = Encoding.Default.GetBytes("imth");
            file.Write(imthByte, 0, imthByte.Length);

            // The file is closed only on this path; the early returns above happen before the file
            // is opened.
            file.Close();
            reserved1 = null;
            ithmb_4140_Byte = null;
            ithmb_4031_Byte = null;
            ithmb_4131_Byte = null;
            ithmb_4132_Byte = null;

            iwSixXSixByte = null;
            iwTwelveXTwelveByte = null;

            newOffset = null;
            atomType = null;
            states = null;
            sourceOffset = null;

            attomLength_Write = null;
            airlockId_Write = null;
            ichunkLength_Write = null;
            sixNullByte = null;
            trackByte = null;
            imhodType_Write = null;
            imthByte = null;
            ithmb_4140_Type = null;
            ithmb_4140_Length = null;

            ithmb_4031_Offset_Write = null;
            ithmb_4031_Type = null;
            ithmb_4031_Length = null;

            ithmb_4131_Offset_Write = null;
            ithmb_4131_Length = null;
            ithmb_4131_Type = null;

            ithmb_4132_Offset_Write = null;
            ithmb_4132_Length = null;
            ithmb_4132_Type = null;

            ithmb_32_Offset_Write = null;
            ithmb_32_Length_256P_Write = null;
            ithmb_32_Type_256P_Write = null;

            ithmb_New_32X32_Length_Write = null;
            ithmb_32_Type_New_XXX = null;
            file = null;

            return true;
        }

        /// <summary>
        /// Loads the source bytes and decodes them into an Image; returns null after logging when
        /// the source is missing, empty, unreadable or not decodable.
        /// </summary>
        private Image ReadOriginalImageData()
        {
            Image originalImage;
            try
            {
                // In device mode the source is read from _ipod, which is the source device even
                // when a separate target is set.
                if (_isToDevice)
                {
                    if (_ipod == null)
                    { return null; }
                    if (!_ipod.ItemExists(_sourceImgPath))
                    {
                        LogMessager.WriteInfo("Error:CreatePhotoAirlock[WriterImage] - SourceImgPath No Exists. failed 2!");
                        return null;
                    }
                    // The existence check uses the path as given; the filtered form is stored back
                    // and used to open and read.
                    _sourceImgPath = FilterImagePath(_sourceImgPath);
                    IPhoneFile SourceImg = new IPhoneFile(_ipod, _sourceImgPath, OpenMode.Read);
                    // Sized to the whole file, so the full image is read in one Read call.
                    imgByte = new byte[SourceImg.Length];
                    SourceImg.Read(imgByte, 0, imgByte.Length);
                    SourceImg.Close();
                }
                else
                {
                    if (!File.Exists(_sourceImgPath))
                    {
                        LogMessager.WriteInfo("Error:CreatePhotoAirlock[WriterImage] - SourceImgPath No Exists!");
                        return null;
                    }

                    FileStream stream = new FileStream(_sourceImgPath, FileMode.Open, FileAccess.Read);
                    BinaryReader reader = new BinaryReader(stream);
                    // Reads the whole local file; the cast limits this path to files whose length
                    // fits in an int.
                    imgByte = reader.ReadBytes((int)reader.BaseStream.Length);
                    reader.Close();
                    stream.Close();
                }
                if (imgByte != null && imgByte.Length != 0)
                {

                    // Stored for the trailer: the thumbnails are placed right after these bytes.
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
                LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message), LogMessager.LogMessageType.AbnormalInfo);
                // Any exception while reading is logged, and null imgByte then makes the method
                // return null.
                imgByte = null;
            }
            if (imgByte == null) { return null; }
            originalImage = null;
            try
            {
                // The stream is left open, because the decoded image reads from it for its lifetime.
                MemoryStream stream = new MemoryStream(imgByte);
                originalImage = Image.FromStream(stream);
            }
            catch (Exception ex)
            {
                originalImage = null;
                LogMessager.WriteInfo("Convet Byte To Image Is Failed. 3141 - UsuallyAirlock, Exception:" + ex.Message);
            }
            return originalImage;
        }

        /// <summary>
        /// Returns a square thumbnail at most controlWidth on a side, or the cut itself when the
        /// original is small enough. The size checks use the original's dimensions, not the cut's.
        /// </summary>
        private Image GetOriginalCutScalingThumb(Image originalImage, int controlWidth, int controlHeight)
        {
            Image OriginalCutImage = CutOriginalImage(originalImage);
            if (OriginalCutImage == null) { return null; }
            Image ThumbImage = null;
            if (originalImage.Width > controlWidth)
            {
                int cWidth = controlWidth;
                // Height * controlWidth / Height equals controlWidth, so the result is square: a
                // 900x900 cut with controlWidth 400 gives 400x400.
                int cHeight = OriginalCutImage.Height * controlWidth / OriginalCutImage.Height;
                ThumbImage = iPadSuchAsScalingImage(OriginalCutImage, cWidth, cHeight);
            }
            else if (originalImage.Height > controlHeight)
            {
                // Width * controlHeight / Width likewise equals controlHeight, giving a
                // controlHeight square.
                int cWidth = OriginalCutImage.Width * controlHeight / OriginalCutImage.Width;
                int cHeight = controlHeight;
                ThumbImage = iPadSuchAsScalingImage(OriginalCutImage, cWidth, cHeight);
            }
            else
            {
                // No scaling is needed here, so the square cut itself is returned.
                ThumbImage = OriginalCutImage;
            }
            // The cut is freed only when a new scaled image replaced it, so the returned image is
            // never disposed here.
            if (ThumbImage != OriginalCutImage) { OriginalCutImage.Dispose(); }
            return ThumbImage;
        }

        /// <summary>
        /// Builds an f_width by f_heigth square from a small image in two steps. It first calls
        /// SuchAsScalingSmallImage with a width 6 pixels wider, then rescales that result to
        /// f_heigth by f_heigth, since Width * f_heigth / Width equals f_heigth.
        /// </summary>
        private Bitmap CreateSmallImg(Image originalImage, int f_width, int f_heigth, string ImageName)
        {
            Bitmap BigImg = null;
            Bitmap imgFileInfo = null;
            imgFileInfo = SuchAsScalingSmallImage(originalImage, f_width + 6, f_heigth);
            if (imgFileInfo != null)
            {
                int cWidth = imgFileInfo.Width * f_heigth / imgFileInfo.Width;
                int cHeight = f_heigth;
                BigImg = iPadSuchAsScalingImage(imgFileInfo, cWidth, cHeight);
                // The intermediate image is freed unless the second scaling returned it unchanged.
                if (BigImg != imgFileInfo) { imgFileInfo.Dispose(); }
            }
            return BigImg;
        }

        /// <summary>
        /// Squares the image on its shorter side: an 800x600 image gives a 600x600 cut marked "H",
        /// and a 600x800 one a 600x600 cut marked "W", both requested as 16-bit RGB555.
        /// </summary>
        private Image CutOriginalImage(Image originalImage)
        {
            Image CutImage = null;
            if (originalImage.Width > originalImage.Height)
            {
                CutImage = GenerateResizedImage(originalImage, originalImage.Height, originalImage.Height, "", PixelFormat.Format16bppRgb555, "H", false);
            }
            else
            {
                CutImage = GenerateResizedImage(originalImage, originalImage.Width, originalImage.Width, "", PixelFormat.Format16bppRgb555, "W", false);
            }
            return CutImage;
        }

        /// <summary>
        /// Renders the 158-pixel square blob. With the usual 400x400 working image the first branch
        /// applies: cWidth 158, cHeight 400 * 158 / 400 = 158.
        /// </summary>
        private byte[] Createithmb_4140_Image(Image originalImage, int compressWidth, int compressHeight)
        {
            string tempSavePath = string.Format(OutPutFolder, "4140_158X158.jpg");
            byte[] imgByte = null;
            int f_width = 158; int f_height = 158;
            Bitmap BigImg = null;
            // Images larger than the target on either side are scaled straight to a square of the
            // target size. Images at or below it on both sides, including the 0x0 case set after a
            // size-read failure, go through CreateSmallImg.
            if (compressWidth > f_width)
            {
                int cWidth = f_width;
                int cHeight = compressHeight * f_width / compressHeight;
                BigImg = iPadSuchAsScalingImage(originalImage, cWidth, cHeight);
            }
            else if (compressHeight > f_height)
            {
                int cWidth = compressWidth * f_height / compressWidth;
                int cHeight = f_height;
                BigImg = iPadSuchAsScalingImage(originalImage, cWidth, cHeight);
            }
            else
            {
               BigImg = CreateSmallImg(originalImage, f_width, f_height, "4140_158X158.jpg");
            }
            // When IsOutPut is set, a copy of each rendered size is also saved under OutPutFolder
            // with the name given here.
            if (IsOutPut) { BigImg.Save(tempSavePath); }
            // The bitmap is encoded into bytes by GetByteData and then freed; a null bitmap yields
            // null, which CreateSyncImage treats as failure.
            if (BigImg != null) { imgByte = GetByteData(BigImg); BigImg.Dispose(); }
            return imgByte;
        }

        /// <summary>
        /// Same branch logic as the 4140 size, for a 336-pixel square; a 400x400 working image is
        /// scaled down to 336x336.
        /// </summary>
        private byte[] Createithmb_4031_Image(Image originalImage, int compressWidth, int compressHeight)
        {
            string tempSavePath = string.Format(OutPutFolder, "4031_336X336.jpg");
            int f_width = 336;
            int f_height = 336;
            Bitmap BigImg = null;
            if (compressWidth > f_width)
            {
                int cWidth = f_width;
                int cHeight = compressHeight * f_width / compressHeight;
                BigImg = iPadSuchAsScalingImage(originalImage, cWidth, cHeight);
            }
            else if (compressHeight > f_height)
            {
                int cWidth = compressWidth * f_height / compressWidth;
                int cHeight = f_height;
                BigImg = iPadSuchAsScalingImage(originalImage, cWidth, cHeight);
            }
            else
            {
                BigImg = CreateSmallImg(originalImage, f_width, f_height, "4031_336X336.jpg");
            }
            if (IsOutPut) { BigImg.Save(tempSavePath); }
            // Unlike the 4140 method, GetByteData is called before the null check, so a null
            // bitmap is passed to it.
            byte[] result = GetByteData(BigImg);
            if (BigImg != null) { BigImg.Dispose(); }
            return result;
        }

        /// <summary>
        /// Same branch logic, for a 120-pixel square.
        /// </summary>
        private byte[] Createithmb_4131_Image(Image originalImage, int compressWidth, int compressHeight)
        {
            string tempSavePath = string.Format(OutPutFolder, "4131_120X120.jpg");
            int f_width = 120; int f_height = 120;
            Bitmap BigImg = null;
            if (compressWidth > f_width)
            {
                int cWidth = f_width;
                int cHeight = compressHeight * f_width / compressHeight;
                BigImg = iPadSuchAsScalingImage(originalImage, cWidth, cHeight);
            }
            else if (compressHeight > f_height)
            {
                int cWidth = compressWidth * f_height / compressWidth;
                int cHeight = f_height;
                BigImg = iPadSuchAsScalingImage(originalImage, cWidth, cHeight);
            }
            else
            {
                BigImg = CreateSmallImg(originalImage, f_width, f_height, "4131_120X120.jpg");
            }
            if (IsOutPut) { BigImg.Save(tempSavePath); }
            byte[] result = GetByteData(BigImg);
            if (BigImg != null) { BigImg.Dispose(); }
            return result;
        }

        /// <summary>
        /// Same branch logic, for a 240-pixel square.
        /// </summary>
        private byte[] Createithmb_4132_Image(Image originalImage, int compressWidth, int compressHeight)
        {
            string tempSavePath = string.Format(OutPutFolder, "4132_240X240.jpg");
            int f_width = 240; int f_height = 240;
            Bitmap BigImg = null;
            if (compressWidth > f_width)
            {
                int cWidth = f_width;
                int cHeight = compressHeight * f_width / compressHeight;
                BigImg = iPadSuchAsScalingImage(originalImage, cWidth, cHeight);
            }
            else if (compressHeight > f_height)
            {
                int cWidth = compressWidth * f_height / compressWidth;
                int cHeight = f_height;
                BigImg = iPadSuchAsScalingImage(originalImage, cWidth, cHeight);
            }
            else
            {
                BigImg = CreateSmallImg(originalImage, f_width, f_height, "4132_240X240.jpg");
            }
            if (IsOutPut) { BigImg.Save(tempSavePath); }
            byte[] result = GetByteData(BigImg);
            if (BigImg != null) { BigImg.Dispose(); }
            return result;
        }

        /// <summary>
        /// Same branch logic, for the 32-pixel square that CreateSyncImage writes last among the
        /// blobs.
        /// </summary>
        private byte[] Createithmb_32_Image(Image originalImage, int compressWidth, int compressHeight)
        {
            string tempSavePath = string.Format(OutPutFolder, "4032_32X32.jpg");
            int f_width = 32;
            int f_height = 32;
            Bitmap BigImg = null;
            if (compressWidth > f_width)
            {
                int cWidth = f_width;
                int cHeight = compressHeight * f_width / compressHeight;
                BigImg = iPadSuchAsScalingImage(originalImage, cWidth, cHeight);
            }
            else if (compressHeight > f_height)
            {
                int cWidth = compressWidth * f_height / compressWidth;
                int cHeight = f_height;
                BigImg = iPadSuchAsScalingImage(originalImage, cWidth, cHeight);
            }
            else
            {
                BigImg = CreateSmallImg(originalImage, f_width, f_height, "4032_32X32.jpg");
            }
            if (IsOutPut) { BigImg.Save(tempSavePath); }

            byte[] result = GetByteData(BigImg);
            if (BigImg != null) { BigImg.Dispose(); }
            return result;
        }
    }
}
