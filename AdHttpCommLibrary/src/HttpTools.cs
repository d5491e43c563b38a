using System;

namespace AdHttpCommLibrary.Model
{
    public class HttpTools
	{
        /// <summary>
        /// 获取文件的文件扩展名
        /// </summary>
        public static string GetExtension(string url)
        {
            string extension = "";
            try
            {
                // With no dot the empty default is kept; a null url throws and keeps it too.
                if (url.LastIndexOf(".") >= 0)
                {
                    extension = url.Substring(url.LastIndexOf(".") + 1, url.Length - url.LastIndexOf(".") - 1);
                }
            }
            catch (Exception)
            {
            }

            return extension;

        }

        public static string ClearExistExtensionName(string fileName)
        {
            string tempfileName = fileName;
            try
            {
                // Also drops any directory part; invalid path characters or null leave the name
                // unchanged.
                tempfileName = System.IO.Path.GetFileNameWithoutExtension(fileName);
            }
            catch (Exception)
            {
            }
            return tempfileName;
        }

    }
}
