/*
 * Describes one ringtone audio file chosen for restore: path, size, file name with and without
 * extension, duration and two flags. ComparePath gives a normalized form of FilePath for comparing
 * paths.
 */
using System;

namespace SqliteDAO.Model.MediaModel
{
    public class RingtoneModel
    {


        /// <summary>
        /// 是否选中恢复
        /// </summary>
        private bool _isSelected=true;

        /// <summary>
        /// Selection starts as true and the delete flag as false, so a new instance is selected for
        /// restore and not marked for deletion.
        /// </summary>
        public bool IsSelected
        {
            get { return _isSelected; }
            set { _isSelected = value; }
        }
        /// <summary>
        /// 是否删除数据
        /// </summary>
        private bool _isDeleteData=false;

        public bool IsDeleteData
        {
            get { return _isDeleteData; }
            set { _isDeleteData = value; }
        }

        /// <summary>
        /// 音频路径
        /// </summary>
        private string _filePath="";

        public string FilePath
        {
            get { return _filePath; }
            set { _filePath = value; }
        }

        /// <summary>
        /// 文件大小
        /// </summary>
        private double _fileSize;

        public double FileSize
        {
            get { return _fileSize; }
            set { _fileSize = value; }
        }

        /// <summary>
        /// 文件名称 含后缀
        /// </summary>
        private string _fileName = "";

        /// <summary>
        /// FileName includes the extension while Name does not; neither is derived from FilePath
        /// here.
        /// </summary>
        public string FileName
        {
            get { return _fileName; }
            set { _fileName = value; }
        }
        /// <summary>
        /// 文件名称 不含后缀
        /// </summary>
        private string _name = "";

        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }
        /// <summary>
        /// 文件时长
        /// </summary>
        private int _duration;

        public int Duration
        {
            get { return _duration; }
            set { _duration = value; }
        }
        /// <summary>
        /// check path
        /// </summary>
        public string ComparePath
        {
            // Removes every backslash and forward slash, then lowercases, so "Tones\A.m4r" and
            // "tones/a.M4R" both give "tonesa.m4r"; an empty or null FilePath gives an empty
            // string.
            get { 
                if(string.IsNullOrEmpty(FilePath))
                {
                    return "";
                }
                else
                {
                    return FilePath.Replace("\\", "").Replace("/", "").ToLower();
                }
                 
                
            }
            
        }
    }
}
