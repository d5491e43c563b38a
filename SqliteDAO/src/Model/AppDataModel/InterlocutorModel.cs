/*
 * Plain settable record for one conversation participant, holding an index, a display name, a
 * target identifier and an icon identifier; each property passes straight through to its field.
 */
namespace SqliteDAO.Model.AppDataModel
{
    public class InterlocutorModel : DataBaseModel
    {
        /// <summary>
        /// 序号
        /// </summary>
        private int _phoneNumberIndex;

        /// <summary>
        /// 序号
        /// </summary>
        public int PhoneNumberIndex
        {
            get { return _phoneNumberIndex; }
            set { _phoneNumberIndex = value; }
        }
        /// <summary>
        /// Starts as an empty string, while the two identifier fields below start as null, so
        /// readers should handle both empty and null.
        /// </summary>
        private string _contactName = "";
        /// <summary>
        /// 目标姓名
        /// </summary>
        public string ContactName
        {
            get { return _contactName; }
            set { _contactName = value; }
        }

        /// <summary>
        /// 目标联系人ID
        /// </summary>
        private string _chatTargetIdentifier;

        /// <summary>
        /// 目标联系人ID
        /// </summary>
        public string ChatTargetIdentifier
        {
            get { return _chatTargetIdentifier; }
            set { _chatTargetIdentifier = value; }
        }
        /// <summary>
        /// 头像ID
        /// </summary>
        private string _targetContactIconId;
        /// <summary>
        /// 头像ID
        /// </summary>
        public string TargetContactIconId
        {
            get { return _targetContactIconId; }
            set { _targetContactIconId = value; }
        }
    }
}
