/*
 * Reads signed and unsigned 16-, 32- and 64-bit integers stored most-significant byte first. On
 * little-endian hosts each reader copies the bytes into a reversed temporary array and decodes it
 * at index 0; on big-endian hosts it decodes the source array in place.
 */
using System;

namespace ToolsHelper.BackupTools
{
    public class BigEndianBitConverter
    {
        public static Int16 ToInt16(byte[] value, int startIndex)
        {
            return BitConverter.IsLittleEndian ? BitConverter.ToInt16(ReverseBytes(value, startIndex, 2), 0) : BitConverter.ToInt16(value, startIndex);
        }
        public static UInt16 ToUInt16(byte[] value, int startIndex)
        {
            return BitConverter.IsLittleEndian ? BitConverter.ToUInt16(ReverseBytes(value, startIndex, 2), 0) : BitConverter.ToUInt16(value, startIndex);
        }
        public static Int32 ToInt32(byte[] value, int startIndex)
        {
            return BitConverter.IsLittleEndian ? BitConverter.ToInt32(ReverseBytes(value, startIndex, 4), 0) : BitConverter.ToInt32(value, startIndex);
        }

        public static UInt32 ToUInt32(byte[] value, int startIndex)
        {
            return BitConverter.IsLittleEndian ? BitConverter.ToUInt32(ReverseBytes(value, startIndex, 4), 0) : BitConverter.ToUInt32(value, startIndex);
        }

        public static Int64 ToInt64(byte[] value, int startIndex)
        {
            return BitConverter.IsLittleEndian ? BitConverter.ToInt64(ReverseBytes(value, startIndex, 8), 0) : BitConverter.ToInt64(value, startIndex);
        }
        /// <summary>
        /// Copies count bytes starting at offset into a new array in reverse order and leaves the
        /// input unchanged; e.g. bytes 01 02 at offset 0 become 02 01, which a little-endian
        /// BitConverter reads as 0x0102 = 258.
        /// </summary>
        public static byte[] ReverseBytes(byte[] inArray, int offset, int count)
        {
            int highCount = count;
            byte[] outArray = new byte[count];
            for (int i = offset; i < offset + count; ++i)
            {
                outArray[--highCount] = inArray[i];
            }
            return outArray;
        }
    }
}
