/*
 * Plain data holders for a past error report. They carry the reporting process, product, language,
 * log archive name, a screenshot flag, and the files to gather, grouped under their parent folder
 * paths.
 */
using System.Collections.Generic;

namespace AndroidTransfer.Model.BugReport
{
    /// <summary>
    /// 历史错误报告数据模型
    /// </summary>
    public class ReportModel
    {

        /// <summary>
        /// Defaults to -1 until a real process id is assigned.
        /// </summary>
        public int ProcessId { get; set; } = -1;              //进程Id

        public byte[] IconPath { get; set; }       // 图标路径  临时文件夹 Report下

        public string ProductName { get; set; }      // 产品名称

        public string Language { get; set; }        // 语言 

        public string LogZipName { get; set; }      // Log压缩包名称

        public bool IsScreenCapture { get; set; }  // 截图

        public List<ContainFolderModel> ContainFolderList { get; set; }    // Log集合

    }

    public class ContainFolderModel
    {
        public string ParentFolderPath { get; set; }       //父文件夹绝对路径

        public List<string> ChildFileName { get; set; }  //子文件名称
    }
}
