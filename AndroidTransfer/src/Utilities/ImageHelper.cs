/*
 * Decodes, resizes, crops, rotates and re-encodes images for display, converting between GDI+
 * Bitmaps, WPF BitmapSources and raw bytes, and reads local or memory-mapped files into byte
 * arrays. Several display paths decode bytes or a file into a Bitmap, shrink it with GetThumbnail
 * (aspect kept, centered) or KiResizeImage (stretched), then pass it to TransForm, which builds a
 * BitmapSource through an HBITMAP and disposes the Bitmap. Ownership matters: GetThumbnail,
 * TransForm and ChangeBitmapToBitmapSource dispose the Bitmap they receive, so callers must not
 * use it afterwards. Most failures are caught, often logged through ToolsHelper.SysLog, and
 * reported as null.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;
using System.IO.MemoryMappedFiles;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace AndroidTransfer.Utilities
{
    public static class ImageHelper
    {
        /// <summary>
        /// Frees the GDI bitmap handle that GetHbitmap allocates; the conversion methods call it
        /// right after building the BitmapSource so the handle is not left allocated.
        /// </summary>
        [DllImport("gdi32")]
        private static extern int DeleteObject(IntPtr o);

        /// <summary>
        /// Round-trips the WPF image through an in-memory BMP encoding. The result is copied into a
        /// fresh Bitmap because a GDI+ Bitmap built from a stream needs that stream to stay open,
        /// and this one is disposed on exit. Null input gives null, and any failure is logged and
        /// gives null.
        /// </summary>
        public static Bitmap ConvertBitmapImageToBitmap(BitmapImage bitmapImage)
        {
            if (bitmapImage == null)
            {
                return null;
            }

            Bitmap resultBitmap = null;
            try
            {
                using (MemoryStream outStream = new MemoryStream())
                {
                    BitmapEncoder enc = new BmpBitmapEncoder();
                    enc.Frames.Add(BitmapFrame.Create(bitmapImage));
                    enc.Save(outStream);
                    using (Bitmap streamBitmap = new Bitmap(outStream))
                    {
                        resultBitmap = new Bitmap(streamBitmap);
                    }
                }
            }
            catch (Exception ex)
            {
                ToolsHelper.SysLog.LogMessager.WriteInfo("ConvertBitmapImageToBitmap exception:" + ex.Message);
            }
            return resultBitmap;
        }

        /// <summary>
        /// Decodes the bytes and letterboxes them into a 70x70 transparent square with
        /// GetThumbnail, then converts with TransForm; undecodable bytes or any other failure yield
        /// null without logging.
        /// </summary>
        public static BitmapSource GetBitMapSource(byte[] IconByte)
        {
            BitmapSource img = null;
            try
            {
                if (IconByte != null && IconByte.Length > 0)
                {
                    MemoryStream ms01 = new MemoryStream(IconByte);
                    // The outer copy is the Bitmap that GetThumbnail receives and disposes.
                    Bitmap image = GetThumbnail(new Bitmap(new Bitmap(ms01)), 70, 70);//缩略图
                    ms01.Close();
                    img = TransForm(image);
                    image.Dispose();
                }
            }
            catch
            {
                img = null;
            }
            return img;
        }

        /// <summary>
        /// Unlike the 70x70 overload, this stretches the decoded image to size by size with
        /// KiResizeImage, so a non-square source is distorted rather than letterboxed; any failure
        /// gives null.
        /// </summary>
        public static BitmapSource GetBitMapSource(byte[] IconByte, int size)
        {
            BitmapSource img = null;
            try
            {
                if (IconByte != null && IconByte.Length > 0)
                {
                    Image retImg = null;
                    using (MemoryStream stream = new MemoryStream(IconByte))
                    {
                        stream.Write(IconByte, 0, IconByte.Length);
                        // The write leaves the position at the end, so the stream is rewound
                        // before decoding.
                        stream.Position = 0;
                        using (Image loaded = Image.FromStream(stream, true))
                        {
                            // Copying into a new Bitmap detaches the image from the stream, which
                            // is disposed when the using block ends.
                            retImg = new Bitmap(loaded);
                        }
                    }
                    Bitmap srcBitMap = KiResizeImage(new Bitmap(retImg), size, size, 0);
                    img = TransForm(srcBitMap);
                    srcBitMap.Dispose();
                }
            }
            catch (Exception)
            {
                img = null;
            }
            return img;
        }

        /// <summary>
        /// Same stretch as the sized GetBitMapSource overload but to width by height. On empty
        /// input or any failure it falls back to the image whose URI the language resources hold
        /// under DownLoadVideoDefaultImage, so a bad or missing image still shows a placeholder.
        /// </summary>
        public static BitmapSource GetDownLoadBitMapSource(byte[] IconByte, int width, int height)
        {
            BitmapSource img = null;
            try
            {
                if (IconByte != null && IconByte.Length > 0)
                {
                    Image retImg = null;
                    using (MemoryStream stream = new MemoryStream(IconByte))
                    {
                        stream.Write(IconByte, 0, IconByte.Length);
                        stream.Position = 0;
                        using (Image loaded = Image.FromStream(stream, true))
                        {
                            retImg = new Bitmap(loaded);
                        }
                    }
                    Bitmap srcBitMap = KiResizeImage(new Bitmap(retImg), width, height, 0);
                    img = TransForm(srcBitMap);
                    srcBitMap.Dispose();
                }
            }
            catch (Exception)
            {
                img = null;
            }
            if (img == null)
            {
                img = new BitmapImage(new Uri(LanguageResManager.GetResourceValue("DownLoadVideoDefaultImage")));
            }
            return img;
        }

        /// <summary>
        /// Decodes with BitmapCacheOption.OnLoad so every pixel is read during EndInit and the
        /// MemoryStream can be disposed; freezing makes the image usable from other threads. Null
        /// or empty input gives null, as do formats WPF cannot decode (NotSupportedException, not
        /// logged) and other failures (logged).
        /// </summary>
        public static BitmapSource ConvertBytesToBitmapSource(byte[] ImageData)
        {
            if (ImageData != null && ImageData.Length > 0)
            {
                BitmapImage Icon = null;
                if (ImageData != null)
                {
                    Icon = new BitmapImage();
                    try
                    {
                        using (MemoryStream ms = new MemoryStream(ImageData))
                        {
                            Icon.BeginInit();
                            // IgnoreColorProfile skips any embedded color profile while decoding.
                            Icon.CreateOptions = BitmapCreateOptions.IgnoreColorProfile;
                            Icon.CacheOption = BitmapCacheOption.OnLoad;
                            Icon.StreamSource = ms;
                            Icon.EndInit();
                            Icon.Freeze();
                        }
                    }
                    catch (NotSupportedException)
                    {
                        Icon = null;
                    }
                    catch (Exception ex)
                    {
                        Icon = null;
                        ToolsHelper.SysLog.LogMessager.WriteInfo("ImageHelper convertBytesToBitmapSource Fail:" + ex.ToString());
                    }
                }
                return Icon;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Produces a 42x42 letterboxed thumbnail, but only for data that GetFileSuffix recognizes
        /// as GIF, PNG, JPG or BMP; otherwise, and on IO or argument errors, it returns null. Other
        /// exception types reach the caller.
        /// </summary>
        public static BitmapSource GetAPPThumbnailData(byte[] ImageData)
        {
            BitmapSource bi = null;
            // GetFileSuffix returns null for null or short input as well, so the decode step is
            // skipped for those.
            string suffix = GetFileSuffix(ImageData);
            if (!String.IsNullOrEmpty(suffix))
            {
                try
                {
                    if (ImageData != null && ImageData.Length > 0)
                    {
                        using (MemoryStream ms = new MemoryStream(ImageData))
                        {
                            // The cast relies on Image.FromStream giving a Bitmap, which holds for
                            // these raster formats; GetThumbnail disposes the decoded image before
                            // the stream closes.
                            Bitmap image = GetThumbnail((Bitmap)Image.FromStream(ms), 42, 42);//缩略图
                            bi = TransForm(image);
                            image.Dispose();
                        }
                    }
                }
                catch (IOException e)
                {
                    ToolsHelper.SysLog.LogMessager.WriteInfo("GetAPPThumbnailData BitmapSource file fail" + e.ToString());
                }
                catch (ArgumentException e)
                {
                    ToolsHelper.SysLog.LogMessager.WriteInfo("GetAPPThumbnailData BitmapSource file fail" + e.ToString());
                }
            }
            return bi;
        }

        /// <summary>
        /// Identifies the format from fixed byte positions, not from a file name: "GIF" at offsets
        /// 0-2, "PNG" at 1-3, "JFIF" at 6-9 and "BM" at 0-1, tested in that order. The minimum
        /// length of 10 guards the JFIF test, which reads index 9; anything shorter gives null.
        /// </summary>
        public static string GetFileSuffix(byte[] fileData)
        {
            if (fileData == null || fileData.Length < 10)
            {
                return null;
            }
            else if (fileData[0] == 'G' && fileData[1] == 'I' && fileData[2] == 'F')
            {
                return "GIF";
            }
            else if (fileData[1] == 'P' && fileData[2] == 'N' && fileData[3] == 'G')
            {
                return "PNG";
            }
            else if (fileData[6] == 'J' && fileData[7] == 'F' && fileData[8] == 'I' && fileData[9] == 'F')
            {
                return "JPG";
            }
            else if (fileData[0] == 'B' && fileData[1] == 'M')
            {
                return "BMP";
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Returns a square JPEG thumbnail cut from the photo, or null when the file is missing,
        /// empty or fails to decode.
        /// </summary>
        public static byte[] GetPhotoThumbnailData(string filePath)
        {
            byte[] bi = null;

            // A missing file is logged and gives null; only IOException is caught here, while
            // decoding errors are caught inside GetThumbnailDataFromStream.
            if (File.Exists(filePath))
            {
                try
                {
                    using (FileStream fs = new FileStream(filePath, FileMode.Open, FileAccess.Read))
                    {
                        if (fs != null && fs.Length > 0)
                        {
                            // The whole file is loaded into memory before decoding, sized from
                            // fs.Length.
                            var dataBuffer = new byte[fs.Length];
                            fs.Read(dataBuffer, 0, dataBuffer.Length);
                            using (MemoryStream ms = new MemoryStream(dataBuffer))
                            {
                                bi = GetThumbnailDataFromStream(dataBuffer);
                            }
                        }
                    }
                }
                catch (IOException e)
                {
                    ToolsHelper.SysLog.LogMessager.WriteInfo("get device file fail" + e.ToString());
                }
            }
            else
            {
                ToolsHelper.SysLog.LogMessager.WriteInfo("file not exist" + filePath);
            }
            return bi;
        }

        /// <summary>
        /// Letterboxes the file's image into a destWidth by destHeight canvas the same way
        /// GetThumbnail does, but on a 16-bit RGB555 canvas, then converts it with TransForm; note
        /// that the height parameter comes before the width. A missing file gives null, and any
        /// exception is logged and gives null.
        /// </summary>
        public static BitmapSource GetDownLoadThumbnailData(string filePath, int destHeight, int destWidth)
        {
            if (!File.Exists(filePath))
            {
                return null;
            }
            BitmapSource bi = null;
            try
            {
                // The decoded image is copied into a new Bitmap so it stays valid after the file
                // stream is closed below.
                FileStream fs = new FileStream(filePath, FileMode.Open, FileAccess.ReadWrite);
                Image image = null;
                using (Image loaded = Image.FromStream(fs))
                {
                    image = new Bitmap(loaded);
                }
                fs.Close();
                var imageFormat = image.RawFormat;
                int drawWidth = 0, drawHeight = 0;
                int sourceWidth = image.Width;
                int sourceHeight = image.Height;
                // Comparing sourceWidth*destHeight with sourceHeight*destWidth compares aspect
                // ratios without division; when the left side is larger, the source is relatively
                // wider and the width is the limiting side.
                if (sourceHeight > destHeight || sourceWidth > destWidth)
                {
                    if ((sourceWidth * destHeight) > (sourceHeight * destWidth))
                    {
                        drawWidth = destWidth;
                        drawHeight = (destWidth * sourceHeight) / sourceWidth;
                    }
                    else
                    {
                        drawHeight = destHeight;
                        drawWidth = (sourceWidth * destHeight) / sourceHeight;
                    }
                }
                else
                {
                    drawWidth = sourceWidth;
                    drawHeight = sourceHeight;
                }
                // The canvas is always destWidth by destHeight whatever the drawn size, so the
                // image sits centered between margins.
                Bitmap destBitmap = new Bitmap(destWidth, destHeight, System.Drawing.Imaging.PixelFormat.Format16bppRgb555);
                Graphics g = Graphics.FromImage(destBitmap);
                // The canvas is cleared first so the margins around a letterboxed image have a
                // defined fill.
                g.Clear(System.Drawing.Color.Transparent);

                //设置画布的描绘质量
                g.CompositingQuality = System.Drawing.Drawing2D.CompositingQuality.HighQuality;
                g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
                g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
                g.DrawImage(image, new Rectangle((destWidth - drawWidth) / 2, (destHeight - drawHeight) / 2, drawWidth, drawHeight), 0, 0, image.Width, image.Height, GraphicsUnit.Pixel);
                g.Dispose();

                //设置压缩的比例1-100
                EncoderParameters ep = new EncoderParameters();
                long[] qy = new long[1];
                qy[0] = 100;
                EncoderParameter eParam = new EncoderParameter(System.Drawing.Imaging.Encoder.Quality, qy);
                ep.Param[0] = eParam;
                image.Dispose();
                bi = TransForm(destBitmap);
            }
            catch (Exception e)
            {
                bi = null;
                ToolsHelper.SysLog.LogMessager.WriteInfo("Get Download thumbnail source exception:" + e.Message);
            }
            return bi;
        }

        /// <summary>
        /// Decodes with DecodePixelWidth 240, which scales the height proportionally and avoids
        /// decoding the full-size photo, then passes the frozen image to ConvertThumbnailImage for
        /// the square crop and JPEG encoding; any failure is logged and gives null.
        /// </summary>
        private static byte[] GetThumbnailDataFromStream(byte[] buffer)
        {
            byte[] retData = null;
            BitmapImage bitMap = new BitmapImage();
            try
            {
                using (MemoryStream ms = new MemoryStream(buffer))
                {
                    bitMap.BeginInit();
                    bitMap.CreateOptions = BitmapCreateOptions.IgnoreColorProfile;
                    // OnLoad reads everything during EndInit, so the image outlives the
                    // MemoryStream.
                    bitMap.CacheOption = BitmapCacheOption.OnLoad;
                    bitMap.StreamSource = ms;
                    bitMap.DecodePixelWidth = 240;
                    bitMap.EndInit();
                    bitMap.Freeze();
                    retData = ConvertThumbnailImage(bitMap);
                }
            }
            catch (Exception ex)
            {
                ToolsHelper.SysLog.LogMessager.WriteInfo("Convert ThumbnailImage Exception:" + ex.Message);
            }
            return retData;
        }

        /// <summary>
        /// Center-crops the largest square and returns it encoded as JPEG. For a 240x180 source, x
        /// = (240-180)/2 = 30, so the crop is (30, 0, 180, 180). Only 8 and 32 bits-per-pixel
        /// sources are handled; others return null.
        /// </summary>
        public static byte[] ConvertThumbnailImage(BitmapImage sourceBitmap)
        {
            System.Windows.Int32Rect cropBitmapRect = new System.Windows.Int32Rect();
            if (sourceBitmap.PixelWidth > sourceBitmap.PixelHeight)
            {
                //Wider
                double x = (sourceBitmap.PixelWidth - sourceBitmap.PixelHeight) / 2;
                cropBitmapRect.X = Convert.ToInt32(x);
                cropBitmapRect.Y = 0;
                cropBitmapRect.Width = Convert.ToInt32(sourceBitmap.PixelHeight);
                cropBitmapRect.Height = Convert.ToInt32(sourceBitmap.PixelHeight);
            }
            else
            {
                //Taller
                double y = (sourceBitmap.PixelHeight - sourceBitmap.PixelWidth) / 2;
                cropBitmapRect.X = 0;
                cropBitmapRect.Y = Convert.ToInt32(y);
                cropBitmapRect.Width = Convert.ToInt32(sourceBitmap.PixelWidth);
                cropBitmapRect.Height = Convert.ToInt32(sourceBitmap.PixelWidth);
            }

            //define the Width of the Array for Cropped Image to be stored
            int stride = 0;
            bool hasAlphaChannel = true;
            //if the BPP is 8 bits per pixel  we don't use alpha channels just set the width as 
            //Crop width padded to whole 32-bit words
            if (sourceBitmap.Format.BitsPerPixel == 8)
            {
                // Stride is the crop width in bits rounded up to whole 32-bit words, expressed in
                // bytes: for width 180 at 8 bpp, (1440+31)/32 = 45 words, times 4 = 180 bytes.
                stride = (cropBitmapRect.Width * sourceBitmap.Format.BitsPerPixel + 31) / 32 * 4;
                hasAlphaChannel = false;
            }
            //else if the BPP is 32 bits per pixel  we use alpha channels 
            else if (sourceBitmap.Format.BitsPerPixel == 32)
            {
                hasAlphaChannel = true;
                // At 32 bpp each pixel is already 4 bytes, so for width 180 the stride is
                // (5760+31)/32*4 = 720 bytes, exactly the width times 4.
                stride = (cropBitmapRect.Width * sourceBitmap.Format.BitsPerPixel + 31) / 32 * 4;
            }
            else
            {
                return null;
            }

            //define the byte array 
            byte[] croppedBitmapBits = new byte[cropBitmapRect.Height * stride];
            byte[] jpegData = null;
            try
            {
                //copy the Cropped image to byte Array
                sourceBitmap.CopyPixels(cropBitmapRect, croppedBitmapBits, stride, 0);

                if (croppedBitmapBits == null || stride == 0)
                {
                    return null;
                }
                //Create a new thumbnail (for the Item Template)
                BitmapSource croppedBitmap = null;
                if (hasAlphaChannel)
                {
                    // 32 bpp pixels are read as Bgra32, while the 8 bpp path keeps the source
                    // format and palette so indexed or gray pixels are interpreted as in the
                    // source.
                    croppedBitmap = BitmapSource.Create(
                    cropBitmapRect.Width, cropBitmapRect.Height, 96, 96, System.Windows.Media.PixelFormats.Bgra32,
                    null, croppedBitmapBits, stride);
                }
                else
                {
                    croppedBitmap = BitmapSource.Create(
                   cropBitmapRect.Width, cropBitmapRect.Height, 96, 96, sourceBitmap.Format,
                   sourceBitmap.Palette, croppedBitmapBits, stride);
                }


                //Convert Byte Array to JPG [ Image ]

                //Define the Encoding
                JpegBitmapEncoder encoder = new JpegBitmapEncoder();
                // The JPEG encoder stores no alpha, so any transparency in the crop does not
                // survive.
                encoder.Frames.Add(BitmapFrame.Create(croppedBitmap));
                using (MemoryStream ms = new MemoryStream())
                {
                    //Save As JPG 
                    encoder.Save(ms);
                    jpegData = ms.ToArray();
                }
                croppedBitmap = null;
                encoder = null;
                sourceBitmap = null;
            }
            catch(Exception ex)
            {
                ToolsHelper.SysLog.LogMessager.WriteInfo("get photo data error:" + ex.ToString());
                jpegData = null;
            }

            return jpegData;
        }

        /// <summary>
        /// Stretches bmp to exactly newW by newH with bicubic interpolation and ignores the aspect
        /// ratio, so 200x100 into 70x70 is squashed horizontally. The source is not disposed, and
        /// the result is null if anything throws, such as a zero size.
        /// </summary>
        public static Bitmap KiResizeImage(Bitmap bmp, int newW, int newH, int Mode)
        {
            try
            {
                Bitmap b = new Bitmap(newW, newH);
                Graphics g = Graphics.FromImage(b);
                // 插值算法的质量
                g.InterpolationMode = InterpolationMode.HighQualityBicubic;
                g.DrawImage(bmp, new Rectangle(0, 0, newW, newH), new Rectangle(0, 0, bmp.Width, bmp.Height), GraphicsUnit.Pixel);
                g.Dispose();
                return b;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Null-safe wrapper over TransForm, so the passed Bitmap is disposed once the conversion
        /// succeeds.
        /// </summary>
        public static BitmapSource ConvertBitmapToBitmapSource(Bitmap bitmap)
        {
            if (bitmap != null)
            {
                return TransForm(bitmap);
            }
            return null;
        }

        /// <summary>
        /// Draws the image rotated about its center onto a canvas sized to the rotated bounds. For
        /// 100x50 at 90 degrees, cos is about 0 and sin is 1, so W = max(|0-50|, |0+50|) = 50 and H
        /// = 100. The source is not disposed.
        /// </summary>
        public static Bitmap RotateImage(Image b, int angle)
        {
            // A negative angle stays negative after the remainder, so -450 becomes -90, which the
            // trigonometry handles directly.
            angle = angle % 360;
            //弧度转换
            double radian = angle * Math.PI / 180.0;
            double cos = Math.Cos(radian);
            double sin = Math.Sin(radian);
            //原图的宽和高
            int w = b.Width;
            int h = b.Height;
            // W and H are the larger absolute spans of the rotated corners, truncated to whole
            // pixels.
            int W = (int)(Math.Max(Math.Abs(w * cos - h * sin), Math.Abs(w * cos + h * sin)));
            int H = (int)(Math.Max(Math.Abs(w * sin - h * cos), Math.Abs(w * sin + h * cos)));
            //目标位图
            Bitmap dsImage = new Bitmap(W, H);
            Graphics g = Graphics.FromImage(dsImage);
            g.InterpolationMode = InterpolationMode.Bilinear;
            //平滑图片
            g.SmoothingMode = SmoothingMode.HighQuality;
            //计算偏移量
            System.Drawing.Point Offset = new System.Drawing.Point((W - w) / 2, (H - h) / 2);
            //构造图像显示区域：让图像的中心与窗口的中心点一致
            Rectangle rect = new Rectangle(Offset.X, Offset.Y, w, h);
            // The offset can be negative when the canvas is narrower than the source on one axis,
            // as in the 90-degree case, where (50-100)/2 = -25; because rotation is about this
            // center, the turned image still lands inside the canvas.
            System.Drawing.Point center = new System.Drawing.Point(rect.X + rect.Width / 2, rect.Y + rect.Height / 2);
            g.TranslateTransform(center.X, center.Y);
            // GDI+ turns positive angles clockwise, so 360 - angle rotates the image
            // counterclockwise by angle.
            g.RotateTransform(360 - angle);
            //恢复图像在水平和垂直方向的平移
            g.TranslateTransform(-center.X, -center.Y);
            g.DrawImage(b, rect);
            //重至绘图的所有变换
            g.ResetTransform();
            g.Save();
            g.Dispose();
            return dsImage;
        }

        /// <summary>
        /// Same conversion as TransForm, but the caller keeps the Bitmap and must dispose it;
        /// errors are logged at Error level and give null.
        /// </summary>
        public static BitmapSource TransFormBitmapSourceNoDispose(Bitmap BitMapImg)
        {
            BitmapSource outBitSource = null;
            try
            {
                IntPtr pngBitMapHanle = BitMapImg.GetHbitmap();
                outBitSource = Imaging.CreateBitmapSourceFromHBitmap(
                    pngBitMapHanle, IntPtr.Zero,
                    Int32Rect.Empty,
                    BitmapSizeOptions.FromEmptyOptions());
                DeleteObject(pngBitMapHanle);
            }
            catch (Exception ex)
            {
                ToolsHelper.SysLog.LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message), ToolsHelper.SysLog.LogMessager.LogMessageType.Error);
            }
            return outBitSource;
        }

        /// <summary>
        /// Loads the file and letterboxes it into with by heigth via GetThumbnail, then converts
        /// it. The Bitmap built from the file is disposed by GetThumbnail and the thumbnail by
        /// ChangeBitmapToBitmapSource. Missing files and IO or argument errors are logged and give
        /// null.
        /// </summary>
        public static BitmapSource GetSMSAttaThumbnailData(string filePath, int with, int heigth)
        {
            BitmapSource bi = null;
            if (File.Exists(filePath))
            {
                try
                {
                    // GetThumbnail takes the height before the width, hence the order of the
                    // arguments.
                    bi = ChangeBitmapToBitmapSource(GetThumbnail(new Bitmap(filePath), heigth, with));
                }
                catch (IOException e)
                {
                    ToolsHelper.SysLog.LogMessager.WriteInfo("get device file fail" + e.ToString());
                }
                catch (ArgumentException e)
                {
                    ToolsHelper.SysLog.LogMessager.WriteInfo("get device file fail" + e.ToString());
                }
            }
            else
            {
                ToolsHelper.SysLog.LogMessager.WriteInfo("Photo thumbnail file not exist,file path: " + filePath);
            }
            return bi;
        }

        /// <summary>
        /// Converts through an HBITMAP, frees the handle and disposes bmp; any failure, including a
        /// null bmp, gives null without logging.
        /// </summary>
        public static BitmapSource ChangeBitmapToBitmapSource(Bitmap bmp)
        {
            BitmapSource bi;
            try
            {
                IntPtr hBitmap = bmp.GetHbitmap();
                bi = Imaging.CreateBitmapSourceFromHBitmap(
                      hBitmap, IntPtr.Zero,
                      Int32Rect.Empty,
                      BitmapSizeOptions.FromEmptyOptions());
                DeleteObject(hBitmap);
                bmp.Dispose();
            }
            catch
            {
                bi = null;
            }
            return bi;
        }
        /// <summary>
        /// Letterboxes b into a transparent destWidth by destHeight canvas, keeping the aspect
        /// ratio and centering; sources that already fit are not enlarged. For 200x100 into 70x70,
        /// 200*70 = 14000 exceeds 100*70 = 7000, so the width limits: drawWidth 70, drawHeight 35,
        /// drawn at (0, 17). Null on failure.
        /// </summary>
        public static Bitmap GetThumbnail(Bitmap b, int destHeight, int destWidth)
        {
            try
            {
                System.Drawing.Image image = b;
                var imageFormat = image.RawFormat;
                int drawWidth = 0, drawHeight = 0;
                int sourceWidth = image.Width;
                int sourceHeight = image.Height;
                if (sourceHeight > destHeight || sourceWidth > destWidth)
                {
                    if ((sourceWidth * destHeight) > (sourceHeight * destWidth))
                    {
                        drawWidth = destWidth;
                        drawHeight = (destWidth * sourceHeight) / sourceWidth;
                    }
                    else
                    {
                        drawHeight = destHeight;
                        drawWidth = (sourceWidth * destHeight) / sourceHeight;
                    }
                }
                else
                {
                    drawWidth = sourceWidth;
                    drawHeight = sourceHeight;
                }
                Bitmap destBitmap = new Bitmap(destWidth, destHeight);
                Graphics g = Graphics.FromImage(destBitmap);
                g.Clear(System.Drawing.Color.Transparent);

                //设置画布的描绘质量
                g.CompositingQuality = System.Drawing.Drawing2D.CompositingQuality.HighQuality;
                g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
                g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
                g.DrawImage(image, new Rectangle((destWidth - drawWidth) / 2, (destHeight - drawHeight) / 2, drawWidth, drawHeight), 0, 0, image.Width, image.Height, GraphicsUnit.Pixel);
                g.Dispose();

                //设置压缩的比例1-100
                EncoderParameters ep = new EncoderParameters();
                long[] qy = new long[1];
                qy[0] = 100;
                EncoderParameter eParam = new EncoderParameter(System.Drawing.Imaging.Encoder.Quality, qy);
                ep.Param[0] = eParam;
                // image and b are the same Bitmap, so this disposes the caller's Bitmap and the
                // caller must not use it afterwards.
                image.Dispose();
                return destBitmap;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Returns the raw file bytes without decoding; null when the file is missing, empty or
        /// unreadable.
        /// </summary>
        public static byte[] GetSMSThumbnailData(string filePath)
        {
            byte[] bi = null;
            if (File.Exists(filePath))
            {
                try
                {
                    using (FileStream fs = new FileStream(filePath, FileMode.Open, FileAccess.Read))
                    {
                        if (fs != null && fs.Length > 0)
                        {
                            var dataBuffer = new byte[fs.Length];
                            fs.Read(dataBuffer, 0, dataBuffer.Length);
                            bi = dataBuffer;
                        }
                    }
                }
                catch (IOException e)
                {
                    ToolsHelper.SysLog.LogMessager.WriteInfo("get device file fail" + e.ToString());
                }
            }
            else
            {
                ToolsHelper.SysLog.LogMessager.WriteInfo("file not exist" + filePath);
            }
            return bi;
        }

        public static void WriteSMSAttaMap(byte[] attData, string nameAtt)
        {
        }

        /// <summary>
        /// Copies the first length bytes of an existing memory-mapped file with the name nameAtt;
        /// exceptions from OpenExisting, such as when no map of that name exists, reach the caller.
        /// </summary>
        public static void ReadSMSAttaMap(string nameAtt, long length, out byte[] attaData)
        {
            attaData = new byte[length];
            using (MemoryMappedFile mmf = MemoryMappedFile.OpenExisting(nameAtt))
            {
                MemoryMappedViewStream stream = mmf.CreateViewStream(0, length);
                stream.Read(attaData, 0, attaData.Length);
            }
        }

        /// <summary>
        /// When the file exists, the whole file replaces the array, so the result's length follows
        /// the file rather than length. When it is missing a zero-filled array of length is
        /// returned, and when it cannot be read, null.
        /// </summary>
        public static void ReadLocalData(string nameAtt, long length, out byte[] attaData)
        {
            attaData = new byte[length];
            try
            {
                if (File.Exists(nameAtt))
                {
                    attaData = File.ReadAllBytes(nameAtt);
                }
            }
            catch (Exception e)
            {
                attaData = null;
                ToolsHelper.SysLog.LogMessager.WriteInfo("Transfer file to device exception:" + e.Message);
                ToolsHelper.SysLog.LogMessager.WriteInfo("Transfer file error name:" + nameAtt);
            }
        }

        /// <summary>
        /// Maps the file and walks it in views no larger than one buffer, copying each into
        /// attaData; attaData is null when reading fails. The buffer size follows
        /// the total: above 20 MiB it is 20 MiB, above 10 MiB it is 10 MiB, otherwise 20 KiB.
        /// </summary>
        public static void ReadLocalDataMap(string nameAtt, long length, out byte[] attaData)
        {
            // attaData is sized from length, not from the file, so length must not exceed the file
            // size or a view would reach past the mapped file and the copy would fail.
            attaData = new byte[length];
            long startIndex = 0;
            long readSize = length;
            try
            {
                if (File.Exists(nameAtt))
                {
                    ToolsHelper.SysLog.LogMessager.WriteInfo(String.Format("Import system file start time:{0}", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")));
                    // The map covers the whole file; the loop below reads it one view at a time.
                    using (MemoryMappedFile mmf = MemoryMappedFile.CreateFromFile(nameAtt, FileMode.Open, "MapTest"))
                    {
                        long bigChunksize = 20971520;
                        long middleChunkSize = 10485760;
                        try
                        {
                            byte[] copyBytes = null;
                            // For length 15 MiB (15728640), the value is not above 20 MiB but is
                            // above 10 MiB, so the buffer is 10 MiB; the first view reads 10485760
                            // bytes and the second the remaining 5242880, after which readSize is
                            // 0.
                            if (readSize > bigChunksize)
                            {
                                copyBytes = new byte[bigChunksize];
                            }
                            else if (readSize <= bigChunksize && readSize > middleChunkSize)
                            {
                                copyBytes = new byte[middleChunkSize];
                            }
                            else if (readSize <= middleChunkSize)
                            {
                                copyBytes = new byte[20480];
                            }
                            do
                            {
                                // Each view starts at startIndex and is at most one buffer long,
                                // so every byte lands at the same offset in attaData as in the
                                // file.
                                using (MemoryMappedViewStream stream = mmf.CreateViewStream(startIndex, readSize > copyBytes.Length ? copyBytes.Length : readSize))
                                {
                                    // startIndex and readSize move by the bytes actually read, not
                                    // by the buffer size.
                                    int size = stream.Read(copyBytes, 0, copyBytes.Length);
                                    Array.Copy(copyBytes, 0, attaData, startIndex, size);
                                    startIndex += size;
                                    readSize -= size;
                                    stream.Dispose();
                                }
                            } while (readSize > 0);
                        }
                        catch (Exception ex)
                        {
                            // An error in the copy loop discards the partial data, but the end
                            // time is still logged.
                            attaData = null;
                            ToolsHelper.SysLog.LogMessager.WriteInfo(String.Format("Message:{0},Stack:{1}", ex.Message, ex.StackTrace));
                        }

                    }
                    ToolsHelper.SysLog.LogMessager.WriteInfo(String.Format("Import system file end time:{0}", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")));
                }
            }
            catch (Exception e)
            {
                attaData = null;
                ToolsHelper.SysLog.LogMessager.WriteInfo("Transfer file to device exception:" + e.Message);
                ToolsHelper.SysLog.LogMessager.WriteInfo("Transfer file error name:" + nameAtt);
            }
        }

        /// <summary>
        /// Converts via an HBITMAP, then disposes BitMapImg and frees the handle, so callers hand
        /// over ownership. On failure it logs and returns null, and the Bitmap is not disposed if
        /// GetHbitmap or the conversion threw.
        /// </summary>
        public static BitmapSource TransForm(Bitmap BitMapImg)
        {
            BitmapSource outBitSource = null;
            try
            {
                IntPtr pngBitMapHanle = BitMapImg.GetHbitmap();
                outBitSource = Imaging.CreateBitmapSourceFromHBitmap(
                    pngBitMapHanle, IntPtr.Zero,
                    Int32Rect.Empty,
                    BitmapSizeOptions.FromEmptyOptions());
                BitMapImg.Dispose();
                DeleteObject(pngBitMapHanle);
            }
            catch (Exception ex)
            {
                ToolsHelper.SysLog.LogMessager.WriteInfo("Transfrom bitmap to bitmapsource exception:" + ex.Message);
            }
            return outBitSource;
        }

        /// <summary>
        /// Decodes the bytes at full size with OnLoad caching and freezes the result; unlike
        /// ConvertBytesToBitmapSource it keeps color profiles and logs nothing. Empty input or any
        /// failure gives null.
        /// </summary>
        public static BitmapSource GetBitmapSource(byte[] IconByte)
        {
            BitmapSource img = null;
            try
            {
                if (IconByte != null && IconByte.Length > 0)
                {
                    using (MemoryStream ms = new MemoryStream(IconByte))
                    {
                        BitmapImage myImage = new BitmapImage();
                        myImage.BeginInit();
                        myImage.CacheOption = BitmapCacheOption.OnLoad;
                        myImage.StreamSource = ms;
                        myImage.EndInit();
                        myImage.Freeze();
                        // Returning from inside the using block still disposes the stream, which
                        // OnLoad caching allows.
                        return myImage;
                    }
                }
            }
            catch
            {
                img = null;
            }
            return img;
        }

        /// <summary>
        /// Stretches the image to w by h and re-encodes it as JPEG. If decoding or encoding fails
        /// with an IO or argument error, or the encoder returns null, the original bytes come back
        /// unchanged; null input returns null.
        /// </summary>
        public static byte[] GetScalingImageData(byte[] ImageData, int w, int h)
        {
            byte[] bi = ImageData;
            if (ImageData != null)
            {
                try
                {
                    if (ImageData != null && ImageData.Length > 0)
                    {
                        using (MemoryStream ms = new MemoryStream(ImageData))
                        {
                            Bitmap image = KiResizeImage((Bitmap)Image.FromStream(ms), w, h, 0);//缩放到适合大小
                            byte[] buffer = BitmapToBytes(image);
                            image.Dispose();
                            if (buffer != null)
                            {
                                bi = buffer;
                            }
                        }
                    }
                }
                catch (IOException e)
                {
                    ToolsHelper.SysLog.LogMessager.WriteInfo("GetScalingImageData bytes fail" + e.ToString());
                }
                catch (ArgumentException e)
                {
                    ToolsHelper.SysLog.LogMessager.WriteInfo("GetScalingImageData bytes fail" + e.ToString());
                }
            }
            return bi;
        }

        /// <summary>
        /// Encodes as JPEG into memory and copies the stream into an array of exactly its length;
        /// failures are logged and give null.
        /// </summary>
        public static byte[] BitmapToBytes(Bitmap bitmap)
        {
            try
            {
                using (MemoryStream ms = new MemoryStream())
                {
                    bitmap.Save(ms, System.Drawing.Imaging.ImageFormat.Jpeg);
                    byte[] bytes = new byte[ms.Length];
                    // Save leaves the position at the end, so the stream is rewound before reading
                    // back.
                    ms.Seek(0, System.IO.SeekOrigin.Begin);
                    ms.Read(bytes, 0, System.Convert.ToInt32(ms.Length));
                    return bytes;
                }
            }
            catch (Exception e)
            {
                ToolsHelper.SysLog.LogMessager.WriteInfo("BitmapToByte fail" + e.ToString());
                return null;
            }
        }

        /// <summary>
        /// Same raw read as GetSMSThumbnailData: the file bytes unchanged, or null when the file is
        /// missing, empty or unreadable.
        /// </summary>
        public static byte[] GetImageFileBytes(string filePath)
        {
            byte[] bi = null;
            if (File.Exists(filePath))
            {
                try
                {
                    using (FileStream fs = new FileStream(filePath, FileMode.Open, FileAccess.Read))
                    {
                        if (fs != null && fs.Length > 0)
                        {
                            var dataBuffer = new byte[fs.Length];
                            fs.Read(dataBuffer, 0, dataBuffer.Length);
                            bi = dataBuffer;
                        }
                    }
                }
                catch (IOException e)
                {
                    ToolsHelper.SysLog.LogMessager.WriteInfo("get device file fail" + e.ToString());
                }
            }
            else
            {
                ToolsHelper.SysLog.LogMessager.WriteInfo("file not exist" + filePath);
            }
            return bi;
        }

        /// <summary>
        /// Reads the whole file and decodes it through ConvertBytesToBitmapSource; a missing file
        /// or any exception gives null.
        /// </summary>
        internal static ImageSource GetThumSource(string thumbnail)
        {
            BitmapSource bit = null;
            if (File.Exists(thumbnail))
            {
                try
                {
                    System.IO.FileStream fs = new System.IO.FileStream(thumbnail, System.IO.FileMode.Open, System.IO.FileAccess.ReadWrite);
                    byte[] buffer = new byte[fs.Length];
                    fs.Read(buffer, 0, buffer.Length);
                    fs.Close();
                    if (buffer != null)
                    {
                        bit = ConvertBytesToBitmapSource(buffer);
                    }
                }
                catch (Exception)
                {
                    bit = null;
                }
            }
            return bit;
        }
    }
}
