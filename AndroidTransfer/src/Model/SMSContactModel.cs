using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media.Imaging;
using AndroidTransfer.ViewModel;
using SqliteDAO.Model;

namespace AndroidTransfer.Model
{
    /// <summary>
    /// A conversation in the device's message list: the chat read from the backup, its avatar and
    /// the date and text of its last message.
    /// </summary>
    public class SMSContactModel : ViewModelBase
    {
        private bool _isCheck;
        private BitmapSource _chatImage;

        public SMSContactModel(SMSChatModel chat)
        {
            SmsChatItem = chat;
        }

        public SMSChatModel SmsChatItem { get; private set; }

        public string SMSName
        {
            get { return string.IsNullOrEmpty(SmsChatItem.ContactName) ? SmsChatItem.ChatIdentifier ?? "" : SmsChatItem.ContactName; }
        }

        public string ServiceName
        {
            get { return SmsChatItem.HandleService; }
        }

        public bool? IsGroupMsg
        {
            get { return SmsChatItem.IsGroupMsg; }
        }

        /// <summary>True when the dates count from 2001, false from 1970.</summary>
        public bool IsNewDate
        {
            get { return SmsChatItem.IsNewDate; }
        }

        public long Date { get; set; }
        public string DateText { get; set; }
        public string LastMsgText { get; set; }
        /// <summary>True while the avatar is the default one, not the contact's picture.</summary>
        public bool IsDefaultImage { get; set; } = true;

        public bool IsCheck
        {
            get { return _isCheck; }
            set { _isCheck = value; OnPropertyChanged("IsCheck"); }
        }

        public BitmapSource ChatImage
        {
            get { return _chatImage; }
            set { _chatImage = value; OnPropertyChanged("ChatImage"); }
        }

        /// <summary>The conversation's messages, oldest first.</summary>
        public List<MessageModel> GetMessages(bool isNewDate)
        {
            if (SmsChatItem.MsgModelList == null)
            {
                return new List<MessageModel>();
            }
            return SmsChatItem.MsgModelList.OrderBy(m => m.MsgDate).ToList();
        }
    }

    /// <summary>A message bubble of the conversation shown.</summary>
    public class SMessageModel : ViewModelBase
    {
        private BitmapSource _imagePath;

        public SMessageModel(MessageModel message)
        {
            MessageItem = message;
            MsgText = message.MsgText ?? "";
            IsSent = message.IsSent != 0;
            IsFromMe = message.IsFromMe != 0;
        }

        public MessageModel MessageItem { get; private set; }
        public SMSContactModel ParentChatModel { get; set; }
        public string MsgText { get; set; }
        public bool IsSent { get; set; }
        public bool IsFromMe { get; set; }
        public Visibility IsSentVisibility { get; set; } = Visibility.Collapsed;
        public Visibility IsReadVisibility { get; set; } = Visibility.Collapsed;
        public Visibility IsTextVisibility { get; set; } = Visibility.Visible;
        public string SMSFontColor { get; set; } = "#000000";
        public string BgColor { get; set; }
        public BitmapImage MessageImage { get; set; }

        /// <summary>The picture of a picture, voice or file message.</summary>
        public BitmapSource ImagePath
        {
            get { return _imagePath; }
            set { _imagePath = value; OnPropertyChanged("ImagePath"); }
        }
    }
}
