/*
 * Gathers static helpers used when reading device and backup data. They turn Apple-epoch (2001 and
 * 1904) and Unix-epoch values into DateTime and back, format durations and byte counts for
 * display, and decode hex text into bytes, strings, doubles and ints. Others strip control
 * characters and create or empty folders under the app-data path. The only shared value is the
 * OneGiB constant. Several converters catch exceptions, log them through LogMessager and return a
 * fallback such as DateTime.Now, 0, "" or a partial array, while GetBytes and
 * GetDateTimeFromMiliTimeStamp1970 let exceptions reach the caller.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;

namespace SqliteDAO.Utility
{
    using System.Data.SQLite;
    using System.Globalization;
    using System.Linq;
    using System.Net.NetworkInformation;
    using System.Text;
    using ToolsHelper;
    using ToolsHelper.SysLog;
    using ToolsHelper.Tool;

    public static class CommonTool
    {
        /// <summary>
        /// GetStorageStandard divides a long by this long, so its comparisons only ever see whole
        /// GiB counts.
        /// </summary>
        const long OneGiB = 1073741824; // 1 GB = 1073741824 Bytes

        #region Extract Common Method
        /// <summary>
        /// Milliseconds since 1970 of a time given in seconds since 1970.
        /// </summary>
        public static long GetMiliTimeFromStamp1970(double timestamp)
        {
            return (long)(timestamp * 1000);
        }

        /// <summary>
        /// Milliseconds since 1970 of a time given in seconds since 2001 (978307200 s apart).
        /// </summary>
        public static long GetMiliFromTimeStamp2001To1970(double timestamp)
        {
            return (long)((timestamp + 978307200) * 1000);
        }

        /// <summary>
        /// The column as a double, 0 when it is NULL or not a number.
        /// </summary>
        public static double GetDoubleValue(this SQLiteDataReader reader, string column)
        {
            double value;
            // Invariant culture on both the conversion and the parse keeps a stored 1.5 reading as
            // 1.5 even where the system uses a comma as decimal separator.
            return double.TryParse(Convert.ToString(reader[column], CultureInfo.InvariantCulture), NumberStyles.Float, CultureInfo.InvariantCulture, out value) ? value : 0;
        }

        /// <summary>
        /// 得到13位TimeStamp时间
        /// </summary>
        /// <param name="timestamp">The timestamp.</param>
        /// <returns>DateTime.</returns>
        public static DateTime GetDateTimeFromTimeStamp2001(uint timestamp)
        {
            // Returned unchanged when the conversion throws, so a failed stamp comes back as the
            // current time with no error for the caller.
            DateTime dateTimestamp = DateTime.Now;
            try
            {
                DateTime dateTimestart = new DateTime(2001, 1, 1, 0, 0, 0).ToLocalTime(); // 时间戳2001是格林威治标准时间，北京时区要转化为本地时区
                // dateTimestart already has Kind Local, so AddSeconds keeps it local and this
                // ToLocalTime returns it unchanged; in a UTC+8 zone, 86400 gives 2001-01-02 08:00.
                dateTimestamp = dateTimestart.AddSeconds(timestamp).ToLocalTime(); // 转化为本地时间戳
            }
            catch (Exception ex)
            {
                LogMessager.WriteInfo("Convert TimeStamp:" + timestamp);
                LogMessager.WriteInfo("Convert DateTime from 2001 error:" + ex.Message);
            }

            return dateTimestamp;
        }

        /// <summary>
        /// 得到13位TimeStamp时间
        /// </summary>
        /// <param name="timestamp">The timestamp.</param>
        /// <returns>DateTime.</returns>
        public static DateTime GetDateTimeFromTimeStamp2001(this double timestamp)
        {
            // Works as an extension on double, so a REAL column value can call it directly; NaN,
            // infinities or values past DateTime's range make AddSeconds throw, and the catch then
            // yields DateTime.Now.
            DateTime dateTimestamp = DateTime.Now;
            try
            {
                DateTime dateTimestart = new DateTime(2001, 1, 1, 0, 0, 0).ToLocalTime(); // 时间戳2001是格林威治标准时间，北京时区要转化为本地时区
                dateTimestamp = dateTimestart.AddSeconds(timestamp).ToLocalTime(); // 转化为本地时间戳
            }
            catch (Exception ex)
            {
                LogMessager.WriteInfo("Convert TimeStamp:" + timestamp);
                LogMessager.WriteInfo("Convert DateTime from 2001 for double error:" + ex.Message);
            }

            return dateTimestamp;
        }

        /// <summary>
        /// 得到13 TimeStamp时间
        /// </summary>
        /// <param name="timestamp">The timestamp.</param>
        /// <returns>DateTime.</returns>
        public static DateTime GetDateTimeFromMiliTimeStamp1970(double timestamp)
        {
            DateTime dateTimestart = new DateTime(1970, 1, 1, 0, 0, 0).ToLocalTime(); // 时间戳1970是格林威治标准时间，北京时区要转化为本地时区
            // Input is milliseconds (1000 is one second past the local-time epoch), and with no
            // catch here an out-of-range or NaN value throws ArgumentOutOfRangeException to the
            // caller.
            return dateTimestart.AddMilliseconds(timestamp).ToLocalTime(); // 转化为本地时间戳
        }

        /// <summary>
        /// 得到10位Timestamp时间
        /// </summary>
        /// <param name="timestamp">The timestamp.</param>
        /// <returns>DateTime.</returns>
        public static DateTime GetDateTimeFromTimeStamp1970(double timestamp)
        {
            DateTime dateTimestamp = DateTime.Now;
            try
            {
                DateTime dateTimestart = new DateTime(1970, 1, 1, 0, 0, 0).ToLocalTime(); // 时间戳1970是格林威治标准时间，北京时区要转化为本地时区
                // Seconds rather than milliseconds: 86400 is 1970-01-02 00:00 UTC shown in local
                // time, and out-of-range input falls to the catch and returns DateTime.Now.
                dateTimestamp = dateTimestart.AddSeconds(timestamp).ToLocalTime(); // 转化为本地时间戳
            }
            catch (Exception ex)
            {
                LogMessager.WriteInfo("Convert TimeStamp:" + timestamp);
                LogMessager.WriteInfo("Convert DateTime from 1970 for double error:" + ex.Message);
            }

            return dateTimestamp;
        }

        /// <summary>
        /// Gets the date time from unix stamp.
        /// </summary>
        /// <param name="stamp">The stamp.</param>
        /// <returns>DateTime.</returns>
        public static DateTime GetDateTimeFromunixStamp(long stamp)
        {
            // stamp is in milliseconds, and integer division drops the sub-second part, so 1500
            // and 1999 both become 1 second.
            long lTime = stamp / 1000;
            // TimeZone.ToLocalTime treats the unspecified-kind epoch as UTC and returns its local
            // equivalent.
            DateTime dtStart = TimeZone.CurrentTimeZone.ToLocalTime(new DateTime(1970, 1, 1));
            return dtStart.AddSeconds(lTime);
        }

        /// <summary>
        /// 得到苹果System时间
        /// 1904年1月1日0时0分0秒
        /// </summary>
        /// <param name="timestamp">The timestamp.</param>
        /// <returns>DateTime.</returns>
        public static DateTime GetDateTimeFromTimeStamp(uint timestamp)
        {
            DateTime dateTimestamp = DateTime.Now;
            try
            {
                DateTime dateTimestart = new DateTime(1904, 1, 1); // 苹果的时间戳采用格林威治时间，所以不需要加上.ToLocalTime()
                // A uint spans about 136 years of seconds, so results from the 1904 epoch run no
                // later than early 2040, and the value keeps an unspecified Kind.
                dateTimestamp = dateTimestart.AddSeconds(timestamp);
            }
            catch (Exception ex)
            {
                LogMessager.WriteInfo("Convert TimeStamp:" + timestamp);
                LogMessager.WriteInfo("Convert DateTime from 1904 for double error:" + ex.Message);
            }

            return dateTimestamp;
        }

        /// <summary>
        /// 通过制定时间得到10位的时间戳
        /// </summary>
        /// <param name="date">The date.</param>
        /// <returns>System.UInt32.</returns>
        public static uint GetTimeStampFromDate(DateTime date)
        {
            uint timestamp = 0;
            try
            {
                DateTime dateTimestart = new DateTime(1904, 1, 1).ToLocalTime();
                // Ticks are subtracted directly, so date's Kind is ignored and it is read as
                // wall-clock time against the local form of the 1904 epoch; one minute after that
                // epoch gives 60, and fractions are cut off by the uint cast.
                TimeSpan dateSpan = new TimeSpan(date.Ticks - dateTimestart.Ticks);
                timestamp = (uint)dateSpan.TotalSeconds;
            }
            catch (Exception ex)
            {
                LogMessager.WriteInfo("Convert DateTime from 1904 for double error:" + ex.Message);
            }

            return timestamp;
        }

        /// <summary>
        /// 通过制定时间得到10位的时间戳
        /// </summary>
        /// <param name="date">The date.</param>
        /// <returns>System.Int64.</returns>
        public static long Get2001TimeStampFromDate(DateTime date)
        {
            DateTime dateTimestart = new DateTime(2001, 1, 1, 0, 0, 0).ToLocalTime(); // 时间戳2001是格林威治标准时间，北京时区要转化为本地时区
            // As in GetTimeStampFromDate, Kind is ignored, so pass a local time; ten seconds after
            // the local form of the epoch gives 10, the long cast truncates toward zero, and
            // earlier dates give negative counts.
            TimeSpan dateSpan = new TimeSpan(date.Ticks - dateTimestart.Ticks);
            long timestamp = (long)dateSpan.TotalSeconds;

            return timestamp;
        }

        /// <summary>
        /// Seconds between date, read as local wall-clock time, and the 1970 UTC epoch expressed
        /// locally; 10.9 s past the epoch truncates to 10, and earlier dates come out negative.
        /// </summary>
        public static long Get1970TimeStampFromDate(DateTime date)
        {
            DateTime dateTimestart = new DateTime(1970, 1, 1, 0, 0, 0).ToLocalTime(); // 时间戳1970是格林威治标准时间，北京时区要转化为本地时区
            TimeSpan dateSpan = new TimeSpan(date.Ticks - dateTimestart.Ticks);
            long timestamp = (long)dateSpan.TotalSeconds;

            return timestamp;
        }



        /// <summary>
        /// 获得秒的显示字符串
        /// </summary>
        /// <param name="seconds">The seconds.</param>
        /// <returns>System.String.</returns>
        public static string GetTimeString(long seconds)
        {
            // Splits the total into hours, leftover minutes and leftover seconds: for 3661, minute
            // starts at 61 and hour at 1, then minute drops to 1 and seconds to 1.
            int minute = (int)(seconds / 60);
            int hour = (int)(minute / 60);
            minute -= hour * 60;
            seconds = seconds - minute * 60 - hour * 60 * 60;

            // Hours appear only when non-zero, but a minutes field is always written, so 3661
            // gives 01:01:01, 3601 gives 01:00:01 and 45 gives 00:45.
            string time = "";
            if (hour != 0)
            {
                // The custom format "00:" pads to two digits and copies the colon literally, so
                // hour 1 prints as "01:".
                time += hour.ToString("00:");
            }

            if (minute != 0)
            {
                time += minute.ToString("00:");
            }

            if (minute == 0)
            {
                time += "00:"; // 分钟为0不会显示，如果1小时1秒则显示1:00:01
            }

            time += seconds.ToString("00");

            return time;
        }

        /// <summary>
        /// 得到秒数小数据格式的时间字符串
        /// </summary>
        /// <param name="date">The date.</param>
        /// <returns>System.String.</returns>
        public static string ConvertDecimalDateTimeToString(double date)
        {
            string convertDate = "";
            try
            {
                DateTime d = new DateTime(2001, 1, 1, 0, 0, 0);
                DateTime localDate = d.AddSeconds(date).ToLocalTime();
                convertDate = localDate.ToString("yyyy-MM-dd HH:mm:ss");
            }
            catch (Exception ex)
            {
                ToolsHelper.SysLog.LogMessager.Write(
                    string.Format(
                        "StackTrace:{0}---Message:{1}",
                        ex.StackTrace,
                        ex.Message),
                    ToolsHelper.SysLog.LogMessager.LogMessageType.Error);
            }

            return convertDate;
        }

        /// <summary>
        /// 获得微信音频播放时长
        /// </summary>
        /// <param name="duration">The duration.</param>
        /// <returns>System.String.</returns>
        public static string GetTimeDuration(double duration)
        {
            if (duration < 0)
            {
                return "0:00:00";
            }

            // Values under one second keep one decimal (0.56 becomes 0.6) and reach the sub-second
            // branch below; longer values become whole seconds, so 13.65 becomes 14.
            if (duration < 1)
            {
                duration = Math.Round(duration, 1); // 0.56 round
            }
            else
            {
                duration = Math.Round(duration); // 13:65 round
            }

            string hourFormat = "";
            string minuteFormat = "00:";
            string secondsFormat = "00";
            // Every unit is filled in. 3700 gives "1:01:40", 125 gives "0:02:05" and 5 gives
            // "0:00:05".
            if (duration > 60 * 60)
            {
                hourFormat = Math.Floor(duration / (60 * 60)).ToString() + ":";
                minuteFormat = Math.Floor(duration % (60 * 60) / 60).ToString("00") + ":";
                secondsFormat = (duration % 60).ToString("00");
            }
            else if (duration > 60)
            {
                // Between one minute and one hour, 754 gives minu 12, written as "12:", and
                // remainder 34, so the result is 0:12:34.
                double minu = Math.Floor(duration / 60);
                secondsFormat = (duration % 60).ToString("00");
                if (minu < 10)
                {
                    minuteFormat = "0" + Convert.ToString(minu) + ":";
                }
                else
                {
                    minuteFormat = Convert.ToString(minu) + ":";
                }
            }
            else if (duration > 10)
            {
                // Eleven up to sixty seconds already have two digits; dividing by 1 leaves the
                // value as is, so 45 prints as "45".
                secondsFormat = Convert.ToString(duration / 1);
            }
            else if (duration > 0 && duration < 1)
            {
                // The single decimal is kept, so 0.6 gives 0:00:0.6; Convert.ToString uses the
                // current culture, so a comma may appear instead of the point.
                secondsFormat = Convert.ToString(duration / 1);
            }
            else if (duration > 0)
            {
                // From one to ten seconds a zero is prefixed, so 7 becomes "07".
                secondsFormat = "0" + Convert.ToString(duration / 1);
            }

            if (string.IsNullOrEmpty(hourFormat))
            {
                hourFormat = "0:";
            }

            return hourFormat + minuteFormat + secondsFormat;
        }

        /// <summary>
        /// Convert Hex to Memory Bytes
        /// </summary>
        /// <param name="text">The text.</param>
        /// <returns>System.Byte[].</returns>
        public static byte[] ConvertHexToByte(string text)
        {
            List<byte> images = new List<byte>();
            try
            {
                // Reads two characters per byte, so "0A1F" gives {10, 31}. An odd trailing
                // character or a non-hex digit throws inside the loop, and the catch logs it while
                // the bytes parsed before it are still returned. Null text yields an empty array.
                for (int i = 0; i < text.Length; i = i + 2)
                {
                    byte s = (byte)Convert.ToInt32(text[i].ToString() + text[i + 1].ToString(), 16);

                    images.Add(s);
                }
            }
            catch (Exception ex)
            {
                LogMessager.WriteInfo("ConvertHexToText Exception:" + ex.Message + "\r\n StackTrace:" + ex.StackTrace);
            }

            return images.ToArray();
        }

        /// <summary>
        /// 转换hex为文本
        /// </summary>
        /// <param name="text">The text.</param>
        /// <returns>System.String.</returns>
        public static string ConvertHexToText(string text)
        {
            // 将十六进制转化为十进制，A->10
            string convertResult = "";
            List<byte> images = new List<byte>();
            try
            {
                for (int i = 0; i < text.Length; i = i + 2)
                {
                    byte s = (byte)Convert.ToInt32(text[i].ToString() + text[i + 1].ToString(), 16);

                    images.Add(s);
                }

                // Decoding runs only after every pair has parsed, so any bad pair leaves the
                // result "" instead of partial text. "4869" gives "Hi", and invalid UTF-8
                // sequences become U+FFFD rather than throwing.
                convertResult = System.Text.Encoding.UTF8.GetString(images.ToArray());
            }
            catch (Exception ex)
            {
                LogMessager.WriteInfo("ConvertHexToText Exception:" + ex.Message + "\r\n StackTrace:" + ex.StackTrace);
            }

            images.Clear();
            images = null;

            return convertResult;
        }

        /// <summary>
        /// Convert hex text to double
        /// </summary>
        /// <param name="text">text</param>
        /// <returns>double</returns>
        public static double ConvertHexToDouble(string text)
        {
            double value = 0;
            try
            {
                byte[] bytes = CommonTool.GetBytes(text);
                // The hex is big-endian while BitConverter reads host order, little-endian on
                // common hosts, so reversing makes "3FF0000000000000" read as 1.0. Fewer than 16
                // digits leave too few bytes and the caught exception gives 0. With more digits,
                // only the last 16 count.
                Array.Reverse(bytes);
                value = BitConverter.ToDouble(bytes, 0);
            }
            catch (Exception e)
            {
                LogMessager.WriteInfo("ConvertHexToText Exception:" + e.Message + "\r\n StackTrace:" + e.StackTrace + "Text:" + text);
            }

            return value;
        }

        /// <summary>
        /// 转换hex为Int
        /// </summary>
        /// <param name="text">The text.</param>
        /// <returns>System.Int32.</returns>
        public static int ConvertHexToInt(string text)
        {
            int value = 0;
            try
            {
                byte[] bytes = CommonTool.GetBytes(text);
                // Same reversal for four bytes: "0000002A" reads as 42 and "FFFFFFFF" as -1.
                // Longer input uses only its last eight digits, and shorter input throws and gives
                // 0.
                Array.Reverse(bytes);
                value = BitConverter.ToInt32(bytes, 0);
            }
            catch (Exception e)
            {
                LogMessager.WriteInfo("ConvertHexToText Exception:" + e.Message + "\r\n StackTrace:" + e.StackTrace);
            }

            return value;
        }

        /// <summary>
        /// Chagent str format
        /// </summary>
        /// <param name="doubleValue">Data</param>
        /// <returns>string</returns>
        static string doubleFormat(double doubleValue)
        {
            // Rewrites a value whose default ToString is in scientific notation into fixed-point
            // digits. Values without an E are returned exactly as ToString produced them, and any
            // parsing failure returns "".
            string returnValue = null;
            try
            {
                returnValue = doubleValue.ToString();

                int Position = returnValue.ToUpper().IndexOf("E");
                string format = "";
                if (Position != -1)
                {
                    string Significand = returnValue.Substring(0, Position);
                    string Exponent = returnValue.Substring(Position + 1);
                    if (Exponent.StartsWith("+"))
                    {
                        Exponent = Exponent.Substring(1);
                    }
                    int ExponentInt = int.Parse(Exponent);
                    if (ExponentInt > 0)
                    {
                        // The fraction digits in the mantissa (its length minus the leading digit
                        // and point) that outlast the exponent become zeros. 1.2345E+20 has 4 such
                        // digits against an exponent of 20, none remain, and "#.0" prints
                        // 123450000000000000000.0.
                        if ((Significand.Length - 2 - ExponentInt) > 0)
                        {
                            format = "#.";
                            for (int i = 0; i < Significand.Length - 2 - ExponentInt; i++)
                            {
                                format += (0).ToString();
                            }
                        }
                        else
                        {
                            format = "#.0";
                        }
                    }
                    else if (ExponentInt < 0)
                    {
                        // A negative exponent adds zeros for the mantissa's fraction digits plus
                        // the exponent's size. For 1.5E-05 that is 1 - (-5) = 6, so the format
                        // "0.000000" prints 0.000015.
                        format = "0.";
                        for (int i = 0; i < (Significand.Substring(Significand.IndexOf(".") + 1)).Length - ExponentInt; i++)
                        {
                            format += (0).ToString();
                        }
                    }
                    else
                    {
                        format = "#.0";
                    }
                    if (format.Length == 2)
                    {
                        format += (0).ToString();
                    }
                    returnValue = doubleValue.ToString(format);
                }
            }
            catch (Exception ex)
            {
                LogMessager.WriteInfo("doubleFormat exception:" + ex.Message);
                return "";
            }

            return returnValue;
        }


        /// <summary>
        ///  16进制字符串转字节数组
        /// </summary>
        /// <param name="hexString"></param>
        /// <returns></returns>
        public static byte[] GetBytes(string hexString)
        {
            // An odd-length string loses its last character, so "ABC" yields the single byte 0xAB.
            // Null input or a non-hex pair throws to the caller, since nothing is caught here.
            if ((hexString.Length % 2) != 0)
                hexString = hexString.Substring(0, hexString.Length - 1);
            byte[] buffer = new byte[hexString.Length / 2];
            string hexPair;
            int startIndex = 0;
            for (int i = 0; i < buffer.Length; i++)
            {
                hexPair = new string(new char[] { hexString[startIndex], hexString[startIndex + 1] });
                buffer[i] = HexToByte(hexPair);
                startIndex = startIndex + 2;
            }
            return buffer;
        }

        static byte HexToByte(string hex)
        {
            // HexNumber accepts digits 0-9 and A-F in either case with optional surrounding
            // whitespace, but no 0x prefix.
            return Byte.Parse(hex, System.Globalization.NumberStyles.HexNumber);
        }

        /// <summary>
        /// 根据Byte返回格式化后的文件大小
        /// 返回要求 
        /// GB 1 位小数 
        /// M  0 位小数
        /// KB 0 位小数
        /// </summary>
        /// <param name="fileSizeBytes"></param>
        /// <returns></returns>
        public static string GetFileSizeString(long fileSizeBytes, int decimalPoints)
        {
            // decimalPoints only affects the KB and MB results; gigabytes are always rounded to
            // one decimal by ConvertFileSize.
            return ConvertFileSize(fileSizeBytes, decimalPoints, false);
        }

        /// <summary>
        /// iPhone 根据容量计算保存硬件的标称是数值
        /// </summary>
        /// <param name="fileSizeBytes"></param>
        /// <returns></returns>
        public static string GetStorageStandard(long fileSizeBytes)
        {
            string result = "";
            // Long division truncates before the value is stored as double, so 15.9 GiB becomes
            // 15, lands in the under-16 band and reports 16.0 GB.
            double fileSizeGB = fileSizeBytes / OneGiB;
            if (fileSizeGB < 4)
            {
                result = "4.0 GB";
            }
            else if (fileSizeGB < 5)
            {
                result = "5.0 GB";
            }
            else if (fileSizeGB < 8)
            {
                result = "8.0 GB";
            }
            else if (fileSizeGB < 10)
            {
                result = "10.0 GB";
            }
            else if (fileSizeGB < 16)
            {
                result = "16.0 GB";
            }
            else if (fileSizeGB < 20)
            {
                result = "20.0 GB";
            }
            else if (fileSizeGB < 30)
            {
                result = "30.0 GB";
            }
            else if (fileSizeGB < 32)
            {
                result = "32.0 GB";
            }
            else if (fileSizeGB < 40)
            {
                result = "40.0 GB";
            }
            else if (fileSizeGB < 59)
            {
                result = "60.0 GB";
            }
            else if (fileSizeGB < 64)
            {
                result = "64.0 GB";
            }
            else if (fileSizeGB < 80)
            {
                result = "80.0 GB";
            }
            else if (fileSizeGB < 112)
            {
                result = "120.0 GB";
            }
            else if (fileSizeGB < 128)
            {
                result = "128.0 GB";
            }
            else if (fileSizeGB < 160)
            {
                result = "160.0 GB";
            }
            else if (fileSizeGB < 256)
            {
                result = "256.0 GB";
            }
            else if (fileSizeGB < 512)
            {
                result = "512.0 GB";
            }
            else if (fileSizeGB < 1024)
            {
                result = "1.0 TB";
            }

            // Sizes of 1024 GiB or more match no band and return an empty string.
            return result;
        }

        /// <summary>
        /// 自定义文件大小转换
        /// </summary>
        /// <param name="fileSizeBytes">The file size bytes.</param>
        /// <returns>System.String.</returns>
        private static string ConvertFileSize(long fileSizeBytes, int decimalPoints, bool RemoveZero)
        {
            // Both ratios are computed up front, and the unit is chosen by strict greater-than
            // tests, so exactly 1 MiB prints as 1024 KB and exactly 1 GiB as 1024 MB.
            double fileSizeMs = fileSizeBytes / 1048576.0;// 再计算M
            double fileSizeKb = fileSizeBytes / 1024.0; //1048576.0/1KB结果
            // Under 1024 bytes the raw count is shown without rounding, and RemoveZero turns zero
            // or negative counts into an empty string.
            if (fileSizeBytes < 1024)
            {
                if (RemoveZero)
                {
                    if (fileSizeBytes > 0)
                    {
                        return fileSizeBytes.ToString() + " B";
                    }

                    return "";
                }
                if (RemoveZero)
                {
                    if (fileSizeBytes > 0)
                    {
                        return fileSizeBytes.ToString() + " B";
                    }

                    return "";
                }
                return fileSizeBytes.ToString() + " B";
            }

            if (fileSizeMs > 1024) // 大于1024M 则为GB
            {
                // Gigabytes use one decimal with banker's rounding: 1610612736 bytes is 1.5 GiB
                // and prints 1.5 GB. ToString follows the current culture's decimal separator.
                double fileSizeGb = fileSizeBytes / 1073741824.0; //1MB/M
                if (RemoveZero)
                {
                    if (fileSizeGb > 0)
                    {
                        return Math.Round(fileSizeGb, 1, MidpointRounding.ToEven).ToString() + " GB";
                    }

                    return "";
                }
                return Math.Round(fileSizeGb, 1, MidpointRounding.ToEven).ToString() + " GB";
            }

            // Above 1024 KB and up to 1 GiB the size is given in megabytes, rounded half away from
            // zero: 5767168 bytes is 5.5 MB and prints 6 MB with zero decimals.
            if (fileSizeKb > 1024)
            {
                if (RemoveZero)
                {
                    if (fileSizeMs > 0)
                    {
                        return Math.Round(fileSizeMs, decimalPoints, MidpointRounding.AwayFromZero).ToString() + " MB";
                    }

                    return "";
                }
                return Math.Round(fileSizeMs, decimalPoints, MidpointRounding.AwayFromZero).ToString() + " MB";
            }
            // The remaining range, 1024 bytes to 1 MiB inclusive, is shown in kilobytes: 1536
            // bytes is 1.5 KB and prints 2 KB with zero decimals.
            if (RemoveZero)
            {
                if (fileSizeKb > 0)
                {
                    return Math.Round(fileSizeKb, decimalPoints, MidpointRounding.AwayFromZero).ToString() + " KB";
                }

                return "";
            }
            return Math.Round(fileSizeKb, decimalPoints, MidpointRounding.AwayFromZero).ToString() + " KB";
        }

        /// <summary>
        /// Filters the text content.
        /// </summary>
        /// <param name="content">The content.</param>
        /// <returns>System.String.</returns>
        public static object FilterTextContent(object content)
        {
            if (content == null)
            {
                return content;
            }

            // Non-string values are replaced by their ToString text, so a non-null input always
            // comes back as a string. NUL, tab, backspace, CR, LF and vertical tab are removed
            // while spaces stay, so "a\r\nb" becomes "ab".
            content = content.ToString().Replace("\0", "");
            content = content.ToString().Replace("\t", "");
            content = content.ToString().Replace("\b", "");
            content = content.ToString().Replace("\r", "");
            content = content.ToString().Replace("\n", "");
            content = content.ToString().Replace("\v", "");

            return content;
        }

        /// <summary>
        /// 得到照片数据的同步路径
        /// </summary>
        /// <returns>System.String.</returns>
        public static string GetPhotoDataSyncPath()
        {
            // Creates the PhotoData folder under Tools.GetAPPDATAPath() and its Sync child when
            // missing, so callers can write into the returned path at once; directory errors are
            // not caught.
            string strSyncPath = Path.Combine(Tools.GetAPPDATAPath(), "PhotoData");
            if (!Directory.Exists(strSyncPath))
            {
                Directory.CreateDirectory(strSyncPath);
            }

            strSyncPath = Path.Combine(strSyncPath, "Sync");
            if (!Directory.Exists(strSyncPath))
            {
                Directory.CreateDirectory(strSyncPath);
            }

            return strSyncPath;
        }

        /// <summary>
        /// 删除文件或文件夹
        /// </summary>
        /// <param name="deleteDirectory">The delete directory.</param>
        /// <param name="isNextDirectory">if set to <c>true</c> [is next directory].</param>
        public static void DeleteFolder(string deleteDirectory, bool isNextDirectory = false)
        {
            if (Directory.Exists(deleteDirectory))
            {
                string[] fileList = null;
                try
                {
                    fileList = Directory.GetFileSystemEntries(deleteDirectory);
                }
                catch (Exception ex)
                {
                    fileList = null;
                    ToolsHelper.SysLog.LogMessager.Write(
                        string.Format(
                            "StackTrace:{0}---Message:{1}",
                            ex.StackTrace,
                            ex.Message),
                        ToolsHelper.SysLog.LogMessager.LogMessageType.Error);
                }

                // Each direct child goes to Tools.TryDeleteFile or Tools.TryDeleteFolder, but the
                // folder itself is kept. With isNextDirectory set, it is passed to TryDeleteFolder
                // only when it was already empty or could not be listed, so a call on a full
                // folder leaves an empty one behind.
                if (fileList != null && fileList.Length > 0)
                {
                    foreach (string file in fileList)
                    {
                        if (File.Exists(file))
                        {
                            Tools.TryDeleteFile(file);
                        }
                        else if (Directory.Exists(file))
                        {
                            Tools.TryDeleteFolder(file);
                        }
                    }
                }
                else
                {
                    if (isNextDirectory)
                    {
                        Tools.TryDeleteFolder(deleteDirectory);
                    }
                }
            }
        }
        #endregion
    }
}
