/*
 * Mirrors the big-endian reader for data stored least-significant byte first: on little-endian
 * hosts values decode straight from the source array, and only big-endian hosts reverse the bytes
 * before decoding.
 */
using System;

namespace ToolsHelper.BackupTools
{
    public class LittleEndianBitConverter
    {
        public static Int16 ToInt16(byte[] value, int startIndex)
        {
            // The reversed branch formats the Int16 as text and parses it back, which yields the
            // same value as decoding it directly.
            return !BitConverter.IsLittleEndian ? Int16.Parse(BitConverter.ToInt16(ReverseBytes(value, startIndex, 2), 0).ToString()) :
            BitConverter.ToInt16(value, startIndex);
        }
        public static UInt16 ToUInt16(byte[] value, int startIndex)
        {
            return !BitConverter.IsLittleEndian ? BitConverter.ToUInt16(ReverseBytes(value, startIndex, 2), 0) :
            BitConverter.ToUInt16(value, startIndex);
        }
        public static Int32 ToInt32(byte[] value, int startIndex)
        {
            return !BitConverter.IsLittleEndian ? BitConverter.ToInt32(ReverseBytes(value, startIndex, 4), 0) :
            BitConverter.ToInt32(value, startIndex);
        }

        public static UInt32 ToUInt32(byte[] value, int startIndex)
        {
            return !BitConverter.IsLittleEndian ? BitConverter.ToUInt32(ReverseBytes(value, startIndex, 4), 0) :
            BitConverter.ToUInt32(value, startIndex);
        }

        public static Int64 ToInt64(byte[] value, int startIndex)
        {
            return !BitConverter.IsLittleEndian ? BitConverter.ToInt64(ReverseBytes(value, startIndex, 8), 0) :
            BitConverter.ToInt64(value, startIndex);
        }
        /// <summary>
        /// On little-endian hosts the same array instance is returned and startIndex is not used;
        /// otherwise a new reversed copy of value.Length bytes read from startIndex is returned.
        /// </summary>
        public static byte[] ToLittleEndianBytes(byte[] value, int startIndex)
        {
            return !BitConverter.IsLittleEndian ? ReverseBytes(value, startIndex, value.Length) :
            value;
        }
        /// <summary>
        /// Private copy of the reversal helper used by the readers above; it fills the output from
        /// its last slot backwards, so output[0] holds the byte at offset + count - 1.
        /// </summary>
        private static byte[] ReverseBytes(byte[] inArray, int offset, int count)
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
