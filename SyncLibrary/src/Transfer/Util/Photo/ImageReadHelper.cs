/*
 * Loads an image file completely into memory and decodes it from a MemoryStream, so the file is
 * closed once it has been read. Files above 3670182 bytes are copied in chunks of 1048576 bytes,
 * and smaller ones are read with a single call. A missing path, a failed decode or an exception
 * after the file opens gives null.
 */
using System;
using System.IO;
using System.Drawing;

using ToolsHelper.SysLog;

namespace SyncLibrary.Transfer.Util.Photo
{
    public static class ImageReadHelper
    {
        /// <summary>
        /// 创建原始图片对象
        /// </summary>
        /// <returns></returns>
        public static Image GetOriginalImageObject(string ImagePath)
        {
            Image bmp = null;
            // Returns null at once for an empty path or a file that does not exist.
            if (!string.IsNullOrEmpty(ImagePath) && File.Exists(ImagePath))
            {
                // The file is opened for reading only, and an exception from opening is not caught
                // here.
                FileStream fs = new FileStream(ImagePath, FileMode.Open, FileAccess.Read);
                if (fs != null)
                {
                    try
                    {
                        //3.6mb 以上图片分批读取
                        if (fs.Length > 3670182)
                        {
                            // Each pass writes all 1048576 buffer bytes whatever Read returned, so
                            // the stream length is rounded up to a multiple of 1048576, with zeros
                            // after the file data.
                            int length = 1048576;
                            MemoryStream stream = new MemoryStream();
                            // The loop ends once Read has moved fs.Position to its Length; both
                            // Seek calls go to the current position.
                            while (fs.Position != fs.Length)
                            {
                                byte[] bytes = new byte[length];
                                fs.Seek(fs.Position, SeekOrigin.Begin);
                                fs.Read(bytes, 0, bytes.Length);
                                stream.Seek(stream.Position, SeekOrigin.Begin);
                                stream.Write(bytes, 0, bytes.Length);
                                bytes = null;
                            }
                            fs.Close();
                            if (stream != null && stream.Length > 0)
                            {
                                try
                                {
                                    stream.Position = 0;
                                    bmp = Image.FromStream(stream, true);
                                }
                                catch (Exception exc)
                                {
                                }
                            }
                            else
                            {
                                bmp = null;
                            }
                            // On success the stream stays open because the decoded image keeps
                            // reading from it; it is closed only when decoding failed or nothing
                            // was read.
                            if (bmp == null)
                            {
                                stream.Close();
                                stream.Dispose();
                            }
                        }
                        else
                        {
                            // One Read call fills an array the size of the file; the cast to int
                            // stays in range because this branch only handles files up to 3670182
                            // bytes.
                            byte[] imgbyte = new byte[fs.Length];
                            fs.Read(imgbyte, 0, (int)fs.Length);
                            fs.Close();
                            if (imgbyte != null && imgbyte.Length != 0)
                            {
                                try
                                {
                                    // The stream is left open, because the decoded image reads
                                    // from it for its lifetime.
                                    MemoryStream ms = new MemoryStream(imgbyte);
                                    // The stream already holds imgbyte, so this Write only
                                    // overwrites it with the same bytes and leaves the position
                                    // at the end; decoding reads from the current position.
                                    ms.Write(imgbyte, 0, imgbyte.Length);
                                    ms.Position = 0;
                                    bmp = Image.FromStream(ms, true);
                                }
                                catch (Exception exc)
                                {
                                    bmp = null;
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // Errors after the file opens are logged, and the method then returns bmp
                        // as it stands, normally null.
                        LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message), LogMessager.LogMessageType.Error);
                    }
                }
            }
            return bmp;
        }
    }
}
