/*
 * Mutable holders with no logic: a bare integer flag, and a state record that groups a file
 * stream, an offset, lengths, read buffers and a wait event. Nothing here validates or links these
 * values, so all invariants rest on the code that fills them.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.IO;

namespace IPhoneConnector
{
    public class AsyncWaitData
    {
        private int _Flag;
        public int Flag
        {
            get { return _Flag; }
            set { _Flag = value; }
        }
    }

    public class AsyncState
    {

        /// <summary>
        /// Typed int, unlike the long FileLength, so it cannot hold offsets above int.MaxValue
        /// (2,147,483,647).
        /// </summary>
        private int _offset;
        public int Offset
        {
            get { return _offset; }
            set { _offset = value; }
        }

        /// <summary>
        /// Not created here, so it stays null until a caller assigns one.
        /// </summary>
        public ManualResetEvent WaitHandle { get; set; }

        public FileStream FS { get; set; }
        /// <summary>
        /// Starts as an empty list rather than null, so callers can add to it at once, though the
        /// setter can still replace it.
        /// </summary>
        private List<Byte[]> _bufferList = new List<byte[]>();
        public List<Byte[]> BufferList
        {
            get { return _bufferList; }
            set { _bufferList = value; }
        }

        /// <summary>
        /// Also starts empty; nothing here keeps its count matched to BufferList.
        /// </summary>
        private List<int> _readLengths = new List<int>();
        public List<int> ReadLengths
        {
            get { return _readLengths; }
            set { _readLengths = value; }
        }

        private long _fileLength;

        public long FileLength
        {
            get { return _fileLength; }
            set { _fileLength = value; }
        }

        private int _readLength;
        public int ReadLength
        {
            get { return _readLength; }
            set { _readLength = value; }
        }

        private bool _isReaded;

        public bool IsReaded
        {
            get { return _isReaded; }
            set { _isReaded = value; }
        }

        private int _writeCountOnce;

        public int WriteCountOnce
        {
            get { return _writeCountOnce; }
            set { _writeCountOnce = value; }
        }
    }

}
