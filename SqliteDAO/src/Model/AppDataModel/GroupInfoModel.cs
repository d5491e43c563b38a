/*
 * Plain record for one group's details: a key, an int ChatSession that refers to a session, the
 * creation date and creator, and two picture fields. Every property is a direct get/set. Strings
 * start empty and numbers start at 0, and no member checks or derives anything.
 */
using SqliteDAO.ModelPropertyMapping;

namespace SqliteDAO.Model.AppDataModel
{
    /// <summary>
    /// 聊天信息
    /// </summary>
    public class GroupInfoModel
    {
        private int _zpk;
        /// <summary>
        /// ZPK
        /// </summary>
        public int ZPK
        {
            get { return _zpk; }
            set { _zpk = value; }
        }
        /// <summary>
        /// Only an int; this class does not look up or validate the session it refers to.
        /// </summary>
        private int _chatSession;
        /// <summary>
        /// 会话外键
        /// </summary>
        public int ChatSession
        {
            get { return _chatSession; }
            set { _chatSession = value; }
        }

        private decimal _createGroupDate;
        /// <summary>
        /// 创建群聊时间
        /// </summary>
        public decimal CreateGroupDate
        {
            get { return _createGroupDate; }
            set { _createGroupDate = value; }
        }

        private string _createGroupJid = "";
        /// <summary>
        /// 创建群会话的账号
        /// </summary>
        public string CreateGroupJid
        {
            get { return _createGroupJid; }
            set { _createGroupJid = value; }
        }
        #region  新加的
        /// <summary>
        /// 群头像
        /// </summary>
        private string _pictureId = "";
        /// <summary>
        /// 群头像
        /// </summary>
        public string PictureId
        {
            get { return _pictureId; }
            set { _pictureId = value; }
        }
        /// <summary>
        /// PictureId and PicturePath are independent; setting one neither fills nor clears the
        /// other.
        /// </summary>
        private string _picturePath = "";
        /// <summary>
        /// 群头像
        /// </summary>
        public string PicturePath
        {
            get { return _picturePath; }
            set { _picturePath = value; }
        }
        #endregion
    }
}
