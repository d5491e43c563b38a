using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using AndroidTransfer.Utilities;
using AndroidTransfer.ViewModel;

namespace AndroidTransfer.Model.AndroidModel
{
    /// <summary>
    /// m_cls of an MMS.
    /// </summary>
    public enum MMSType
    {
        Personal,
        Advertisement,
        Informational,
        Auto
    }

    /// <summary>
    /// pri of an MMS: 128 low, 129 normal, 130 high.
    /// </summary>
    public enum MMSPriority
    {
        Normal,
        Low,
        High
    }

    /// <summary>
    /// status of a message: -1 accepted, 0 complete, 64 pending.
    /// </summary>
    public enum MessageAcceptStatus
    {
        Accepted,
        Complete,
        Pending
    }

    /// <summary>
    /// One message of a conversation (AndroidMessageDataModel.SMSList): an SMS, or an MMS with its parts.
    /// </summary>
    public class ChildMMSModel : ViewModelBase
    {
        public delegate void ChildCheckedChangeHandler(bool isChecked);
        /// <summary>
        /// Tells the conversation that this message was ticked or unticked by the user.
        /// </summary>
        public event ChildCheckedChangeHandler ChildCheckedChangeEvent;

        /// <summary>
        /// Cleared by the conversation while it sets IsChecked itself, so the change is not reported back.
        /// </summary>
        public bool _isNeedChangeParent = true;

        private bool _isChecked;
        public bool IsChecked
        {
            get { return _isChecked; }
            set
            {
                bool changed = _isChecked != value;
                _isChecked = value;
                if (changed && _isNeedChangeParent && ChildCheckedChangeEvent != null)
                {
                    ChildCheckedChangeEvent(value);
                }
                _isNeedChangeParent = true;
                this.OnPropertyChanged("IsChecked");
            }
        }

        public string idInDevice;
        public string Id { get; set; }
        public string Thread_id { get; set; }
        /// <summary>0 SMS, 1 MMS.</summary>
        public int SMSType { get; set; }
        /// <summary>Milliseconds since 1970.</summary>
        public double CreatDate { get; set; }
        public DateTime CreateDateTime { get; set; }
        public string SenderPhoneNumber { get; set; }
        public List<AddressModel> PhoneNumberList { get; set; }
        public bool IsRead { get; set; }
        public bool IsDeletedData { get; set; }
        public MessageAcceptStatus MessageStatus { get; set; }
        public MessageType MsgType { get; set; }
        public string MessageContent { get; set; }
        public string MessageTheme { get; set; }
        public int MessageThemeCode { get; set; }
        public string MessageContentType { get; set; }
        public MMSType MMSType { get; set; }
        public MMSPriority MMSPriority { get; set; }
        public long MMSSize { get; set; }
        public string TransactionIdentifier { get; set; }
        public int ProtocolVersion { get; set; }
        public bool IHaveAttachment;
        public List<MessagePartModel> PartList { get; set; }

        private ObservableCollection<ConversationModel> _smsChildList;
        /// <summary>
        /// The parts as shown in the conversation (text runs and pictures).
        /// </summary>
        public ObservableCollection<ConversationModel> SMSChildList
        {
            get { return _smsChildList; }
            set { _smsChildList = value; this.OnPropertyChanged("SMSChildList"); }
        }

        private RichTextBox _mmsRichTextBok;
        public RichTextBox MmsRichTextBok
        {
            get { return _mmsRichTextBok; }
            set { _mmsRichTextBok = value; this.OnPropertyChanged("MmsRichTextBok"); }
        }

        private Visibility _loadingVisibility = Visibility.Collapsed;
        public Visibility LoadingVisibility
        {
            get { return _loadingVisibility; }
            set { _loadingVisibility = value; this.OnPropertyChanged("LoadingVisibility"); }
        }

        public Visibility LeftMessageVisibility { get; set; }
        public Visibility RightMessageVisibility { get; set; }
        public HorizontalAlignment MessageHorizontalAlignment { get; set; }
    }

    /// <summary>
    /// One shown part of an MMS: its text or its picture, and the part on the phone it came from.
    /// </summary>
    public class ConversationModel : ViewModelBase
    {
        public string ConversationText { get; set; }
        public bool IsDeletedData { get; set; }
        public string PartId { get; set; }
        public string AttachmentUrl { get; set; }

        private BitmapSource _imageSource;
        public BitmapSource ImageSource
        {
            get { return _imageSource; }
            set { _imageSource = value; this.OnPropertyChanged("ImageSource"); }
        }

        public Image SmsPartImage { get; set; }
    }
}
