/*
 * Plain settable record for one message attachment: its key, name, type code, the id of the
 * message it belongs to, several paths, title, remark, contact card name and text, file size, and
 * a duration. Each property is a direct get/set with no checks. The string fields with backing
 * fields start empty, while the auto-properties AttachDevicePath and AttachThumbDevicePath start
 * null.
 */
using SqliteDAO.ModelPropertyMapping;

namespace SqliteDAO.Model.AppDataModel
{
    public class WAmessageAttachModel
    {
        private int _attachZpk;
        /// <summary>
        /// ZPK
        /// </summary>
        public int AttachZpk
        {
            get { return _attachZpk; }
            set { _attachZpk = value; }
        }

        private string _attName = "";
        /// <summary>
        /// ZNAME
        /// </summary>
        public string AttName
        {
            get { return _attName; }
            set { _attName = value; }
        }

        private int _attachType;
        /// <summary>
        /// 附件类型
        /// </summary>
        public int AttachType
        {
            get { return _attachType; }
            set { _attachType = value; }
        }

        /// <summary>
        /// WAMessageModel.GetMsgAttachmentItem compares this value with the message's ZPK, so that
        /// lookup only returns this attachment when the two are equal.
        /// </summary>
        private int _attachMsgId;
        /// <summary>
        /// 外键指向消息的主键
        /// </summary>
        public int AttachMsgId
        {
            get { return _attachMsgId; }
            set { _attachMsgId = value; }
        }

        /// <summary>
        /// AttachLocalPath, RealAttachLocalPath, RealPath and the two device paths are independent
        /// strings; setting one does not compute or refresh any other.
        /// </summary>
        private string _attachLocalPath="";
        /// <summary>
        /// 本地路径
        /// </summary>
        public string AttachLocalPath
        {
            get { return _attachLocalPath; }
            set { _attachLocalPath = value; }
        }

        private string _attachUrl="";
        /// <summary>
        /// 访问路径
        /// </summary>
        public string AttachUrl
        {
            get { return _attachUrl; }
            set { _attachUrl = value; }
        }

        private string _attachTitle="";
        /// <summary>
        /// 消息标题
        /// </summary>
        public string AttachTitle
        {
            get { return _attachTitle; }
            set { _attachTitle = value; }
        }

        private string _attachRemark="";
        /// <summary>
        /// 消息备注
        /// </summary>
        public string AttachRemark
        {
            get { return _attachRemark; }
            set { _attachRemark = value; }
        }

        private string _attachVcardName="";
        /// <summary>
        /// 分享名片 名称
        /// </summary>
        public string AttachVcardName
        {
            get { return _attachVcardName; }
            set { _attachVcardName = value; }
        }

        /// <summary>
        /// Kept as raw text; nothing here parses or validates it.
        /// </summary>
        private string _attachVcardString="";
        /// <summary>
        /// 分享名片 XML代码
        /// </summary>
        public string AttachVcardString
        {
            get { return _attachVcardString; }
            set { _attachVcardString = value; }
        }

        private string _attachThumbPath="";
        /// <summary>
        /// 缩略图路径
        /// </summary>
        public string AttachThumbPath
        {
            get { return _attachThumbPath; }
            set { _attachThumbPath = value; }
        }


        private string _realPath = "";

        /// <summary>
        /// 附件的绝对路径
        /// </summary>
        public string RealPath
        {
            get { return _realPath; }
            set { _realPath = value; }
        }
        private string _realAttachLocalPath = "";

        /// <summary>
        /// 附件的绝对路径
        /// </summary>
        public string RealAttachLocalPath
        {
            get { return _realAttachLocalPath; }
            set { _realAttachLocalPath = value; }
        }

        /// <summary>
        /// A long, so sizes past int range fit; it stays 0 until set.
        /// </summary>
        private long _attachFileSize;
        /// <summary>
        /// 附件的大小
        /// </summary>
        public long AttachFileSize
        {
            get { return _attachFileSize; }
            set { _attachFileSize = value; }
        }

        public string AttachDevicePath { get; set; }
        public string AttachThumbDevicePath { get; set; }

        /// <summary>
        /// An int with no unit stated or applied here; it stays 0 until set.
        /// </summary>
        public int Duration { get; set; }
    }
}
