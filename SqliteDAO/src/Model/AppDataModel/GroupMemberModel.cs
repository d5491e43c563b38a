using SqliteDAO.ModelPropertyMapping;

namespace SqliteDAO.Model.AppDataModel
{
    /// <summary>
    /// 微信群成员信息
    /// </summary>
    public class GroupMemberModel
    {

        /// <summary>
        /// ZPK
        /// </summary>
        private int _zpk;
        /// <summary>
        /// ZPK
        /// </summary>
        public int ZPK
        {
            // ChatSession links the member to the session's ZPK.
            get { return _zpk; }
            set { _zpk = value; }
        }

        /// <summary>
        /// 是否为管理员
        /// </summary>
        private int _isAdmin;
        /// <summary>
        /// 是否为管理员
        /// </summary>
        public int IsAdmin
        {
            get { return _isAdmin; }
            set { _isAdmin = value; }
        }

        /// <summary>
        /// 群ID
        /// </summary>
        private int _chatSession;
        /// <summary>
        /// 群ID
        /// </summary>
        public int ChatSession
        {
            get { return _chatSession; }
            set { _chatSession = value; }
        }
        /// <summary>
        /// 联系人姓名
        /// </summary>
        private string _contactName = "";
        /// <summary>
        /// 联系人姓名
        /// </summary>
        public string ContactName
        {
            get { return _contactName; }
            set { _contactName = value; }
        }

        /// <summary>
        ///成员ID
        /// </summary> 
        private string _memberJid = "";
        /// <summary>
        /// 成员ID
        /// </summary>
        public string MemberJid
        {
            get { return _memberJid; }
            set { _memberJid = value; }
        }

        /// <summary>
        /// Unlike the other string fields, this one has no default and may be null.
        /// </summary>
        public string HeadImage { get;  set; }
    }
}
