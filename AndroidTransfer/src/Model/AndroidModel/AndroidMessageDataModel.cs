/*
 * Converts a phone's message thread between the HTTP transfer entity and a WPF-bindable view
 * model, and keeps a three-state thread checkbox in step with its messages' checkboxes.
 * ToLocalMessageModel reads an HttpThreadsEntity and normalizes its timestamp. It builds one
 * ChildMMSModel per non-empty message on the UI dispatcher, wraps each MMS part in a
 * MessagePartModel that classifies its content type, and derives a short snippet. It keeps the
 * entity in _messageModel, so GetSelectedMessage can later prune it to the checked messages, while
 * ToServerceModel builds a fresh entity from the view model. Check state flows down through the
 * IsChecked setter and back up through the child event handler, with _isNeedChangeChild keeping
 * the two from feeding each other.
 */
using AdHttpCommLibrary.Model;
using AndroidTransfer.Utilities;
using Microsoft.Win32;
using SqliteDAO.Utility;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Media.Imaging;

namespace AndroidTransfer.Model.AndroidModel
{
    /// <summary>
    /// Holds one conversation: display fields that raise OnPropertyChanged, plus the list of child
    /// messages behind them.
    /// </summary>
    public class AndroidMessageDataModel : AndroidBaseDataModel
    {
        /// <summary>
        /// Mirrors whether HeaderImage is null; only the HeaderImage setter changes it.
        /// </summary>
        public bool isDefaultHeadImage = true;
        /// <summary>
        /// Cleared at the first image part seen by ToLocalMessageModel, so that method sets
        /// IHaveAttachment and raises attachmentCount at most once per instance.
        /// </summary>
        private bool isFirstLoaded = true;
        /// <summary>
        /// Set false by ToLocalMessageModel when the entity's message list is null or empty, and by
        /// ToServerceModel when SMSList is empty.
        /// </summary>
        public bool isNeedAdd = true;
        public bool IHaveAttachment;
        public int attachmentCount;
        public delegate void AndroidMessageDataModelIsCheckedChangedHandle();
        /// <summary>
        /// Raised on every IsChecked assignment, whether from the user or from a child's change,
        /// after the children are updated and before PropertyChanged fires.
        /// </summary>
        public event AndroidMessageDataModelIsCheckedChangedHandle AndroidMessageDataModelIsCheckedChangedEvent;

        private bool? _isChecked = false;
        /// <summary>
        /// Three states: true when all children are checked, false when none are, null when some
        /// are. A direct set pushes the value down to every child and resets _checkedChildCount to
        /// match. The push is skipped when _isNeedChangeChild is false, which the child handler
        /// arranges so that one child's change is not echoed back to all children.
        /// </summary>
        public bool? IsChecked
        {
            get { return _isChecked; }
            set
            {
                _isChecked = value;
                if (_isNeedChangeChild)
                {
                    if (IsChecked == false)
                    {
                        _checkedChildCount = 0;
                    }
                    else if (IsChecked==true)
                    {
                        _checkedChildCount = _childCount;
                    }
                    // _checkedChildCount was already set above, so each child's
                    // _isNeedChangeParent is cleared before its value changes, keeping the child's
                    // change from being counted a second time in this parent.
                    if (SMSList != null && SMSList.Count > 0)
                    {
                        foreach (ChildMMSModel item in SMSList)
                        {
                            item._isNeedChangeParent = false;
                            // A null value reaching this loop turns each child off, since
                            // Convert.ToBoolean of a null object returns false. The child
                            // handler's null assignment never gets here because it clears
                            // _isNeedChangeChild first.
                            item.IsChecked = Convert.ToBoolean(IsChecked);
                        }
                    }
                }
                // Re-armed after every set, so the suppression from the child handler covers
                // exactly one assignment.
                _isNeedChangeChild = true;
                if (AndroidMessageDataModelIsCheckedChangedEvent!=null)
                {
                    AndroidMessageDataModelIsCheckedChangedEvent();
                }
                this.OnPropertyChanged("IsChecked");
            }
        }
        /// <summary>
        /// One-shot switch read by the IsChecked setter; false means the next assignment came from
        /// a child and must not be pushed back down.
        /// </summary>
        public bool _isNeedChangeChild = true;
        private bool _isSelected = false;
        public bool IsSelected
        {
            get { return _isSelected; }
            set { _isSelected = value; this.OnPropertyChanged("IsSelected"); }
        }

        private bool _isDeletedData = false;
        public bool IsDeletedData
        {
            get { return _isDeletedData; }
            set { _isDeletedData = value; }
        }

        private int _type;
        public int Type
        {
            get { return _type; }
            set { _type = value; }
        }

        //thread_id
        private int _id;
        public int Id
        {
            get { return _id; }
            set { _id = value; }
        }


        private long _date;
        /// <summary>
        /// Milliseconds since 1970, as ToLocalMessageModel normalizes it. Each set also refreshes
        /// LastModifyTime as a date-only "yyyy-MM-dd" string.
        /// </summary>
        public long Date
        {
            get { return _date; }
            set
            {
                _date = value;
                DateTime dt = CommonTool.GetDateTimeFromMiliTimeStamp1970((double)_date);
                LastModifyTime = dt.ToString("yyyy-MM-dd");
            }
        }

        //Last message contact date
        private string _lastMessageDate = "";
        /// <summary>
        /// The getter derives its value from Date, including the time of day, rather than returning
        /// _lastMessageDate.
        /// </summary>
        public string LastMessageDate
        {
            get { return CommonTool.GetDateTimeFromMiliTimeStamp1970(Date).ToString("yyyy-MM-dd HH:mm:ss"); }
            set { _lastMessageDate = value; }
        }

        //the count of message
        private int _messageCount;
        public int MessageCount
        {
            get { return _messageCount; }
            set { _messageCount = value; }
        }

        private string _snippet = "";
        public string Snippet
        {
            get { return _snippet; }
            set { _snippet = value; this.OnPropertyChanged("Snippet"); }
        }
        private string _cachesSnippet = "";
        public string CachesSnippet
        {
            get { return _cachesSnippet; }
            set { _cachesSnippet = value; }
        }

        private string _threadsName;
        public string ThreadsName
        {
            get { return _threadsName; }
            // A null name is stored as a single space, so bindings and comparisons never see null.
            set { value = (value==null)?" ":value; _threadsName = value; this.OnPropertyChanged("ThreadsName"); }
        }


        private ObservableCollection<ChildMMSModel> _smsList;
        public ObservableCollection<ChildMMSModel> SMSList
        {
            get { return _smsList; }
            set { this._smsList = value; this.OnPropertyChanged("SMSList"); }
        }

        //head image Byte
        private byte[] _headerImage;
        /// <summary>
        /// Non-null bytes also build the HeadImage thumbnail through ImageHelper. Setting null only
        /// marks the default image and leaves the previous HeadImage in place.
        /// </summary>
        public byte[] HeaderImage
        {
            get { return _headerImage; }
            set
            {
                _headerImage = value;
                if (_headerImage!=null)
                {
                    this.isDefaultHeadImage = false;
                    HeadImage = ImageHelper.GetBitMapSource(this.HeaderImage, 30);
                }
                else
                {
                    this.isDefaultHeadImage = true;
                }
            }
        }

        private List<String> _recipients;

        public List<String> Recipients
        {
            get { return _recipients; }
            set { _recipients = value; }
        }

        private BitmapSource _headImage;
        public BitmapSource HeadImage
        {
            get { return _headImage; }
            set { _headImage = value; this.OnPropertyChanged("HeadImage"); }
        }

        private Visibility _loadingVisibility = Visibility.Collapsed;
        public Visibility LoadingVisibility
        {
            get { return _loadingVisibility; }
            set { _loadingVisibility = value; this.OnPropertyChanged("LoadingVisibility"); }
        }

        private string _lastModifyTime = "";
        public string LastModifyTime
        {
            get { return _lastModifyTime; }
            set { _lastModifyTime = value; this.OnPropertyChanged("LastModifyTime"); }
        }

        private string _cacheThreadsName = "";
        public string CacheThreadsName
        {
            get { return _cacheThreadsName; }
            set { _cacheThreadsName = value; }
        }

        /// <summary>
        /// The entity last passed to ToLocalMessageModel, kept by reference so GetSelectedMessage
        /// can remove unchecked messages from its smsList.
        /// </summary>
        public HttpThreadsEntity _messageModel;
        /// <summary>
        /// Fills this model from a server entity. With a null entity, only _messageModel is set to
        /// null and nothing else changes.
        /// </summary>
        public void ToLocalMessageModel(HttpThreadsEntity _messageModel)
        {
            this._messageModel = _messageModel;
            if (_messageModel == null)
            {
                return;
            }
            this.Type = _messageModel.type;
            this.Id = _messageModel.id;
            // Normalizes the timestamp to milliseconds by its digit count. Values with more than
            // 13 digits are divided down to 13: a 16-digit value gives count 3, m becomes "1000",
            // and the value is divided by 1000.
            if (_messageModel.date.ToString().Length > 13)
            {
                int count = _messageModel.date.ToString().Length - 13;
                string m = "1";
                for (int i = 0; i < count; i++)
                {
                    m += "0";
                }
                this.Date = _messageModel.date / Convert.ToInt32(m);
            }
            else if(_messageModel.date.ToString().Length < 10)
            {
                // With fewer than 10 digits, the thread date is ignored and the first message's
                // date is used: unchanged for smsType 0, multiplied by 1000 otherwise. With no
                // messages, Date keeps its current value.
                if (_messageModel.smsList!=null&&_messageModel.smsList.Count>0)
                {
                    if (_messageModel.smsList[0].smsType == 0)
                    {
                        this.Date = (long)_messageModel.smsList[0].date;
                    }
                    else
                    {
                        this.Date = (long)_messageModel.smsList[0].date * 1000;
                    }
                }
            }
            else
            {
                // Values of 10 to 13 digits are taken as milliseconds already.
                this.Date = _messageModel.date;
            }
            if (_messageModel.snippet != null)
            {
                // MessageCount is copied only when the entity has a snippet.
                this.MessageCount = _messageModel.message_count;
                // All spaces are removed, not just line breaks, so "see you\nsoon" becomes
                // "seeyousoon" before being cut to 20 characters.
                string _snippet = _messageModel.snippet.Replace("\n", "").Replace("\r", "").Replace(" ", "");
                if (!string.IsNullOrEmpty(_snippet))
                {
                    this.Snippet = _snippet;
                    if (Snippet.Length > 20)
                    {
                        this.Snippet = this.Snippet.Substring(0, 20);
                    }
                }
            }
            this.ThreadsName = _messageModel.threadsname;
            if (_messageModel.headerImage!=null)
            {
                this.HeaderImage = _messageModel.headerImage;
            }

            // Recipients is copied item by item; with no recipients, it keeps its previous value.
            if (_messageModel.recipients!=null&&_messageModel.recipients.Count>0)
            {
                this.Recipients = new List<string>();
                foreach (string item in _messageModel.recipients)
                {
                    this.Recipients.Add(item);
                }
            }
            if (_messageModel.smsList != null && _messageModel.smsList.Count > 0)
            {
                // Drops each message with no part list whose body is empty after removing newlines
                // and trimming. The removal happens in the entity's own list, so the stored
                // _messageModel loses those messages too.
                _messageModel.smsList.RemoveAll((p) =>
                {
                    string _body = "";
                    if (!string.IsNullOrEmpty(p.body))
                    {
                        _body = p.body.Replace("\n", "").Trim();
                    }
                    return (p.partList == null && string.IsNullOrEmpty(_body));
                });
                ChildMMSModel _SMSModel = null;
                if (System.Windows.Application.Current != null)
                {
                    // SMSList and every ChildMMSModel are created through the dispatcher, so they
                    // belong to the UI thread even when this method runs on a worker thread.
                    System.Windows.Application.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        this.SMSList = new ObservableCollection<ChildMMSModel>();
                    }));
                }
                foreach (HttpSMSModel item in _messageModel.smsList)
                {
                    if (System.Windows.Application.Current != null)
                    {
                        System.Windows.Application.Current.Dispatcher.Invoke(new Action(() =>
                        {
                            _SMSModel = new ChildMMSModel();
                        }));
                    }else
                    {
                        // Without a WPF application, the method returns at the first message,
                        // leaving SMSList as it was and no child built.
                        return;
                    }
                    _SMSModel.idInDevice = item._id;
                    // The loading indicator is shown only for messages that carry parts.
                    if (item.partList == null||item.partList.Count <1)
                    {
                        _SMSModel.LoadingVisibility = Visibility.Collapsed;
                    }
                    else
                    {
                        _SMSModel.LoadingVisibility = Visibility.Visible;
                    }
                    _SMSModel.SMSType = item.smsType;//0 sms      1 mms
                    _SMSModel.Id = item._id;
                    _SMSModel.Thread_id = item.thread_id;
                    _SMSModel.CreatDate = item.date;
                    // CreatDate is read as milliseconds here; for messages with parts, it is
                    // recomputed further down without the division.
                    _SMSModel.CreateDateTime = CommonTool.GetDateTimeFromTimeStamp1970(_SMSModel.CreatDate / 1000.0);

                    _SMSModel.SenderPhoneNumber = item.address;

                    if (item.read == 0)
                    {
                        _SMSModel.IsRead = false;
                    }
                    else
                    {
                        _SMSModel.IsRead = true;
                    }
                    // Status codes other than -1, 0 and 64 leave MessageStatus at the new child's
                    // default.
                    if (item.status == -1)
                    {
                        _SMSModel.MessageStatus = MessageAcceptStatus.Accepted;
                    }
                    else if (item.status == 0)
                    {
                        _SMSModel.MessageStatus = MessageAcceptStatus.Complete;
                    }
                    else if (item.status == 64)
                    {
                        _SMSModel.MessageStatus = MessageAcceptStatus.Pending;
                    }

                    // Type 1 is shown on the left as inbox; types 2, 6, 3 and 5 are shown on the
                    // right. Any other type hides both bubbles, is labelled Drafts, and gets no
                    // alignment.
                    if (item.type == 1)
                    {
                        _SMSModel.LeftMessageVisibility = Visibility.Visible;
                        _SMSModel.RightMessageVisibility = Visibility.Collapsed;
                        _SMSModel.MsgType = MessageType.InBox;
                        _SMSModel.MessageHorizontalAlignment = System.Windows.HorizontalAlignment.Left;
                    }
                    else if (item.type == 2)
                    {
                        _SMSModel.LeftMessageVisibility = Visibility.Collapsed;
                        _SMSModel.RightMessageVisibility = Visibility.Visible;
                        _SMSModel.MsgType = MessageType.OutBox;
                        _SMSModel.MessageHorizontalAlignment = System.Windows.HorizontalAlignment.Right;
                    }
                    else if (item.type == 6)
                    {
                        _SMSModel.LeftMessageVisibility = Visibility.Collapsed;
                        _SMSModel.RightMessageVisibility = Visibility.Visible;
                        _SMSModel.MsgType = MessageType.WaitForSend;
                        _SMSModel.MessageHorizontalAlignment = System.Windows.HorizontalAlignment.Right;
                    }
                    else if (item.type == 3)
                    {
                        _SMSModel.LeftMessageVisibility = Visibility.Collapsed;
                        _SMSModel.RightMessageVisibility = Visibility.Visible;
                        _SMSModel.MsgType = MessageType.Drafts;
                        _SMSModel.MessageHorizontalAlignment = System.Windows.HorizontalAlignment.Right;
                    }
                    else if (item.type == 5)
                    {
                        _SMSModel.LeftMessageVisibility = Visibility.Collapsed;
                        _SMSModel.RightMessageVisibility = Visibility.Visible;
                        _SMSModel.MsgType = MessageType.SendFailed;
                        _SMSModel.MessageHorizontalAlignment = System.Windows.HorizontalAlignment.Right;
                    }
                    else
                    {
                        _SMSModel.LeftMessageVisibility = Visibility.Collapsed;
                        _SMSModel.RightMessageVisibility = Visibility.Collapsed;
                        _SMSModel.MsgType = MessageType.Drafts;
                    }
                    _SMSModel.MessageContent = item.body;
                    _SMSModel.MessageTheme = item.sub;
                    _SMSModel.MessageThemeCode = item.sub_cs;
                    _SMSModel.MessageContentType = item.ct_t;
                    // m_cls is matched case-sensitively, and an unlisted class leaves MMSType at
                    // its default. ToServerceModel writes the lower-cased enum name back, so these
                    // four strings map back to themselves.
                    if (item.m_cls == "auto")
                    {
                        _SMSModel.MMSType = MMSType.Auto;
                    }
                    else if (item.m_cls == "advertisement")
                    {
                        _SMSModel.MMSType = MMSType.Advertisement;
                    }
                    else if (item.m_cls == "personal")
                    {
                        _SMSModel.MMSType = MMSType.Personal;
                    }
                    else if (item.m_cls == "informational")
                    {
                        _SMSModel.MMSType = MMSType.Informational;
                    }

                    // Priorities 128, 129 and 130 map to Low, Normal and High; any other value
                    // leaves the default.
                    if (item.pri == 129)
                    {
                        _SMSModel.MMSPriority = MMSPriority.Normal;
                    }
                    else if (item.pri == 128)
                    {
                        _SMSModel.MMSPriority = MMSPriority.Low;
                    }
                    else if (item.pri == 130)
                    {
                        _SMSModel.MMSPriority = MMSPriority.High;
                    }

                    _SMSModel.MMSSize = item.m_size;
                    _SMSModel.TransactionIdentifier = item.tr_id;

                    //Resolve phone number
                    if (item.addrList != null && item.addrList.Count > 0)
                    {
                        _SMSModel.PhoneNumberList = new List<AddressModel>();
                        AddressModel aModel;
                        foreach (HttpAddressModel addressItem in item.addrList)
                        {
                            aModel = new AddressModel();
                            aModel.Address = addressItem.address;
                            aModel.Type = addressItem.type;
                            aModel.Charset = addressItem.charset;
                            _SMSModel.PhoneNumberList.Add(aModel);
                        }
                    }

                    //Resolve the parts
                    if (item.partList != null && item.partList.Count > 0)
                    {
                        // For messages with parts, CreatDate is passed without the division by
                        // 1000 used above, so CreateDateTime here treats the value as seconds.
                        _SMSModel.CreateDateTime = CommonTool.GetDateTimeFromTimeStamp1970(_SMSModel.CreatDate);
                        _SMSModel.PartList = new List<MessagePartModel>();
                        MessagePartModel messagePart;
                        foreach (HttpPartModel partItem in item.partList)
                        {
                            messagePart = new MessagePartModel(partItem);
                            // Any image part marks the child as having an attachment. Only the
                            // first image in the whole thread sets the thread flag and bumps
                            // attachmentCount, because nothing here sets isFirstLoaded back to
                            // true.
                            if (messagePart.AttachPartType == MMSPartEnum.Image)
                            {
                                _SMSModel.IHaveAttachment = true;
                                if (isFirstLoaded)
                                {
                                    isFirstLoaded = false;
                                    this.IHaveAttachment = true;
                                    this.attachmentCount++;
                                }
                            }

                            _SMSModel.PartList.Add(messagePart);
                        }
                    }

                    _SMSModel.ProtocolVersion = item.v;
                    // The parent subscribes to each child so the child handler can keep the
                    // three-state IsChecked current.
                    _SMSModel.ChildCheckedChangeEvent += _SMSModel_ChildCheckedChangeEvent;
                    // Counts are seeded from each child's initial state, so later changes produce
                    // the correct partial or full state.
                    if (_SMSModel.IsChecked)
                    {
                        this._checkedChildCount += 1;
                    }
                    this._childCount += 1;

                    // When the entity gave no snippet, the first message with parts supplies one
                    // from its first text part, cut to 20 characters. Once Snippet is set, later
                    // messages skip this block.
                    if (string.IsNullOrEmpty(Snippet) && _SMSModel.PartList != null && _SMSModel.PartList.Count > 0)
                    {
                        bool havaText = false;
                        foreach (MessagePartModel pItem in _SMSModel.PartList)
                        {
                            if (pItem.AttachPartType == MMSPartEnum.Text)
                            {
                                if (string.IsNullOrEmpty(pItem.Text))
                                {
                                    // An empty text part ends the search with havaText still
                                    // false, so the placeholder path below runs even if a later
                                    // part has text.
                                    break;
                                }
                                havaText = true;
                                if (pItem.Text.Length > 20)
                                {
                                    Snippet = pItem.Text.Substring(0,20);
                                    break;
                                }
                                else
                                {
                                    Snippet = pItem.Text;
                                    break;
                                }
                            }
                        }
                        if (!havaText)
                        {
                            //message only has sticker or picture.
                            foreach (MessagePartModel pItem in _SMSModel.PartList)
                            {
                                 // Each break leaves only the switch, so every part is visited and
                                 // the last part of a listed type decides the placeholder. For
                                 // example, an image followed by audio ends with the voice text.
                                 switch (pItem.AttachPartType)
                                {                                   
                                    case MMSPartEnum.Image:
                                        Snippet = LanguageResManager.GetResourceValue("MSG_Last_Photo");
                                        break;
                                    case MMSPartEnum.Gif:
                                        Snippet = LanguageResManager.GetResourceValue("MSG_Last_Photo");
                                        break;
                                    case MMSPartEnum.Audio:
                                        Snippet = LanguageResManager.GetResourceValue("MSG_Last_Voice");
                                        break;
                                    case MMSPartEnum.Video:
                                        Snippet = LanguageResManager.GetResourceValue("MSG_Last_Video");
                                        break;
                                    case MMSPartEnum.Vcf:
                                        Snippet = LanguageResManager.GetResourceValue("MSG_Last_Contact");
                                        break;
                                    default:
                                        break;
                                }
                            }
                        }
                        else
                        {
                            // Line breaks are stripped after the cut, so a text snippet can end up
                            // shorter than 20 characters.
                            Snippet = Snippet.Replace("\n","");
                            Snippet = Snippet.Replace("\r","");                 
                        }
                    }
                    this.SMSList.Add(_SMSModel);
                }
                
                // As a final fallback, the snippet is the last message's body in entity order,
                // stripped of line breaks and cut to 20 characters.
                var lastSMS = this.SMSList == null ? 0 : this.SMSList.Count;
                if (string.IsNullOrEmpty(Snippet) && lastSMS > 0)
                {
                    Snippet = SMSList[lastSMS - 1].MessageContent;
                    if (!string.IsNullOrEmpty(Snippet))
                    {                      
                        Snippet = Snippet.Replace("\n","");
                        Snippet = Snippet.Replace("\r","");
                        if (this.Snippet.Length>20)
                        {
                            this.Snippet = Snippet.Substring(0, 20);
                        }
                    }
                }
                
            }
            else
            {
                // When the entity has no messages, the thread is flagged as not to be added, and
                // SMSList is left as it was.
                isNeedAdd = false;
            }
           
        }



        /// <summary>
        /// Runs when a child's check state changes. _isNeedChangeChild is cleared first so the
        /// IsChecked assignment below updates only this row and does not reset all children.
        /// Example: with 3 children all checked, unchecking one leaves 2, which is below 3, so
        /// IsChecked becomes null; unchecking the other two reaches 0 and false.
        /// </summary>
        private void _SMSModel_ChildCheckedChangeEvent(bool _isChecked)
        {
            _isNeedChangeChild = false;
            if (_isChecked)
            {
                _checkedChildCount++;
            }
            else
            {
                _checkedChildCount--;
            }
            if (_checkedChildCount == 0)
            {
                this.IsChecked = false;
            }
            else if (_checkedChildCount < _childCount)
            {
                this.IsChecked = null;
            }
            else if (_checkedChildCount == _childCount)
            {
                this.IsChecked = true;
            }
        }

        /// <summary>
        /// Builds a new entity from this model's current fields, including edits made in the UI,
        /// and does not read _messageModel. isNeedAdd ends true only when there are child messages.
        /// </summary>
        public HttpThreadsEntity ToServerceModel()
        {
            isNeedAdd = false;
            HttpThreadsEntity _serverMessageModel = new HttpThreadsEntity
            {
                type = this.Type,
                id = this.Id,
                date = this.Date,
                message_count = this.MessageCount,
                snippet = this.Snippet,
                threadsname = this.ThreadsName,
            };
            // isHeadImage is set only when image bytes exist.
            if (this.HeaderImage != null)
            {
                _serverMessageModel.headerImage = this.HeaderImage;
                _serverMessageModel.isHeadImage = true;
            }
            if (this.Recipients != null && this.Recipients.Count > 0)
            {
                _serverMessageModel.recipients = new List<string>();
                foreach (string item in this.Recipients)
                {
                    _serverMessageModel.recipients.Add(item);
                }
            }
            if (this.SMSList != null && this.SMSList.Count > 0)
            {
                isNeedAdd = true;
                _serverMessageModel.smsList = new List<HttpSMSModel>();
                HttpSMSModel httpSMSModel;
                foreach (ChildMMSModel item in this.SMSList)
                {
                    httpSMSModel = new HttpSMSModel();
                    httpSMSModel.smsType = item.SMSType;//0 sms   1 mms
                    httpSMSModel._id = item.Id;
                    httpSMSModel.thread_id = item.Thread_id;
                    httpSMSModel.date = item.CreatDate;
                    httpSMSModel.address = item.SenderPhoneNumber;

                    if (item.IsRead)
                    {
                        httpSMSModel.read = 1;
                    }
                    else
                    {
                        httpSMSModel.read = 0;
                    }
                    // Status, type and priority are written as the numeric values of
                    // MessageAcceptStatus, MessageType and MMSPriority.
                    httpSMSModel.status = (int)item.MessageStatus;
                    httpSMSModel.type = (int)item.MsgType;
                    httpSMSModel.body = item.MessageContent;
                    httpSMSModel.sub = item.MessageTheme;
                    httpSMSModel.sub_cs = item.MessageThemeCode;
                    httpSMSModel.ct_t = item.MessageContentType;
                    // Uses the lower-cased enum name, so MMSType.Advertisement becomes
                    // "advertisement", matching the strings ToLocalMessageModel accepts.
                    httpSMSModel.m_cls = item.MMSType.ToString().ToLower();
                    httpSMSModel.pri = (int)item.MMSPriority;
                    httpSMSModel.m_size = item.MMSSize;
                    httpSMSModel.tr_id = item.TransactionIdentifier;
                    //Resolve phone number
                    if (item.PhoneNumberList != null && item.PhoneNumberList.Count > 0)
                    {
                        httpSMSModel.addrList = new List<HttpAddressModel>();
                        HttpAddressModel haModel;
                        foreach (AddressModel addressItem in item.PhoneNumberList)
                        {
                            haModel = new HttpAddressModel();
                            haModel.address = addressItem.Address;
                            haModel.type = addressItem.Type;
                            haModel.charset = addressItem.Charset;
                            httpSMSModel.addrList.Add(haModel);
                        }
                    }

                    //Resolve the parts
                    if (item.PartList != null && item.PartList.Count > 0)
                    {
                        // Parts are rebuilt field by field into new HttpPartModel objects, and
                        // Data goes into _data.
                        httpSMSModel.partList = new List<HttpPartModel>();
                        HttpPartModel httpPartModel;
                        foreach (MessagePartModel partItem in item.PartList)
                        { 
                            httpPartModel = new HttpPartModel();
                            httpPartModel.id = partItem.PartId;
                            httpPartModel.attachmentUrl = partItem.AttachmentUrl;
                            httpPartModel.seq = partItem.Seq;
                            httpPartModel.ct = partItem.Ct;
                            httpPartModel.partname = partItem.Partname;
                            httpPartModel.chset = partItem.Chset;
                            httpPartModel.cid = partItem.Cid;
                            httpPartModel.cl = partItem.Cl;
                            httpPartModel.text = partItem.Text;
                            httpPartModel._data = partItem.Data;
                            httpSMSModel.partList.Add(httpPartModel);
                        }
                    }

                    httpSMSModel.v = item.ProtocolVersion;
                    _serverMessageModel.smsList.Add(httpSMSModel);
                }
            }
            return _serverMessageModel;

        }

        /// <summary>
        /// Keeps in the stored entity only the messages whose child is checked. For each unchecked
        /// child, the entity message whose _id equals the child's idInDevice is removed.
        /// ToLocalMessageModel must have run first; with no stored entity or list, nothing happens.
        /// It returns nothing and changes _messageModel in place.
        /// </summary>
        public void GetSelectedMessage()
        {
            if (this._messageModel != null && this._messageModel.smsList != null && this.SMSList != null)
            {
                foreach (ChildMMSModel item in SMSList)
                {
                    if (!item.IsChecked)
                    {
                       HttpSMSModel _sms =  _messageModel.smsList.FirstOrDefault(p => p._id == item.idInDevice);
                       if (_sms!=null)
                       {
                            _messageModel.smsList.Remove(_sms);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Sorts children by CreateDateTime in ascending order and refills the same collection, so
        /// bound views keep their reference and receive Clear and Add notifications. The snippet is
        /// then taken from the newest message.
        /// </summary>
        public void GetOrderByTime()
        {
            if (this.SMSList != null && SMSList.Count>0)
            {
                List<ChildMMSModel> _smsList = this.SMSList.ToList().OrderBy(smsModel => smsModel.CreateDateTime).ToList();
                SMSList.Clear();
                if (_smsList != null)
                {
                    foreach (ChildMMSModel item in _smsList)
                    {
                        this.SMSList.Add(item);
                    }
                    // The text is cut to 20 characters before carriage returns, newlines, form
                    // feeds and the literal two characters backslash and u are removed, so the
                    // result may be shorter.
                    var _snippet = this.SMSList[SMSList.Count - 1].MessageContent;
                    if (!string.IsNullOrEmpty(_snippet))
                    {
                        if (_snippet.Length > 20)
                        {
                            this.Snippet = _snippet.Substring(0, 20);
                        }
                        else
                        {
                            this.Snippet = _snippet;
                        }
                        
                        this.Snippet = this.Snippet.Replace("\r", "");
                        this.Snippet = this.Snippet.Replace("\n", "");
                        this.Snippet = this.Snippet.Replace("\f", "");
                        this.Snippet = this.Snippet.Replace("\\u", "");                                                                        
                    }
                    // CachesSnippet is refreshed even when the newest message has no body; it then
                    // copies the snippet that was already there.
                    this.CachesSnippet = this.Snippet;                   
                }
            }
        }


        /// <summary>
        /// These are the checked and total child counts behind the three-state IsChecked.
        /// ToLocalMessageModel seeds them, the IsChecked setter resets the checked count to 0 or
        /// _childCount, and the child handler moves it by one.
        /// </summary>
        private int _checkedChildCount = 0;
        public int _childCount = 0;

    }

    /// <summary>
    /// Wraps one MMS part for display. Most properties read and write the HttpPartModel in
    /// messgePart, which the constructor sets to the part it receives. Data, AttachPartType and
    /// IsDownloadSuccess are kept in this object.
    /// </summary>
    public class MessagePartModel : AndroidBaseDataModel
    {

        #region Fields
        private string _partId;//Each part has a unique part ID for MMS messages
        private int _seq = 0;//Part‘s sequence for display within the same message

        //Part‘s internet mediatype. When the MMS message is sent on the 
        //internet, this part is auto filled by the http handler.
        private string _ct;

        private string _partname;//File name.
        private int _chset;//Character set. IANA-standardized value
        private string _cid;//Part‘s content id
        private string _cl;//Content location.

        //The content of the part piece. For text, it is the string, for images, base64 data.
        private string _text;

        private byte[] _data;

        private MMSPartEnum _attachPartType;

        private bool _isDownloadSuccess = false;

        private string _partImagePath;

        #endregion //Fields


        #region Properties
        /// <summary>
        /// Starts as an empty part, but the constructor replaces it with its argument.
        /// </summary>
        private HttpPartModel messgePart = new HttpPartModel();
        public string AttachmentUrl
        {
            get { return messgePart.attachmentUrl; }
            set { messgePart.attachmentUrl = value; }
        }

        public string PartId
        {
            get { return messgePart.id; }
            set { messgePart.id = value; }
        }

        public int Seq
        {
            get { return messgePart.seq; }
            set { messgePart.seq = value; }
        }

        public string Ct
        {
            get { return messgePart.ct; }
            set { messgePart.ct = value; }
        }

        public string Partname
        {
            get { return messgePart.partname; }
            set { messgePart.partname = value; }
        }

        public int Chset
        {
            get { return messgePart.chset; }
            set { messgePart.chset = value; }
        }

        public string Cid
        {
            get { return messgePart.cid; }
            set { messgePart.cid = value; }
        }

        public string Cl
        {
            get { return messgePart.cl; }
            set { messgePart.cl = value; }
        }

        public string Text
        {
            get { return messgePart.text; }
            set { messgePart.text = value; }
        }

        public byte[] Data
        {
            get { return _data; }
            set { _data = value; OnPropertyChanged("Data"); }
        }

        public MMSPartEnum AttachPartType
        {
            get { return _attachPartType; }
            set { _attachPartType = value; }
        }

        public bool IsDownloadSuccess
        {
            get { return _isDownloadSuccess; }
            set { _isDownloadSuccess = value; }
        }

        public string PartImagePath
        {
            get
            {
                return this.messgePart.PartImagePath;
            }
            set
            {
                this.messgePart.PartImagePath = value;
            }
        }

        internal bool isDownloading = false;
        #endregion  //Properties


        #region Constructors
        /// <summary>
        /// Constructor, set the member values.
        /// </summary>
        public MessagePartModel(HttpPartModel part)
        {
            this.messgePart = part;
            // Classifies the content type with substring tests in order, on the lower-cased value,
            // treating null as empty. Order matters: "application/smil" becomes Html, and
            // "text/x-vcard" becomes Vcf before the text test runs. "image/gif" contains "image",
            // so it becomes Image; Gif is reached only by ".gif" without "image". If nothing
            // matches, AttachPartType keeps its default.
            string _CT = Ct == null ? "" : Ct.ToLower();
            if (_CT.Contains("application") || _CT.Contains("smil"))
            {
                AttachPartType = MMSPartEnum.Html;
            }
            else if (_CT.Contains("text") && _CT.Contains("x-vcard"))
            {
                AttachPartType = MMSPartEnum.Vcf;
            }
            else if (_CT.Contains("image") || _CT.Contains(".jpeg") || _CT.Contains(".bmp") || _CT.Contains(".jpg") || _CT.Contains(".png"))
            {
                AttachPartType = MMSPartEnum.Image;
            }
            else if (_CT.Contains("text") || _CT.Contains("plain"))
            {
                AttachPartType = MMSPartEnum.Text;
            }
            else if (_CT.Contains("audio") || _CT.Contains(".mp3") || _CT.Contains(".org") || _CT.Contains(".aac") || _CT.Contains(".amr"))
            {
                AttachPartType = MMSPartEnum.Audio;
            }
            else if (_CT.Contains("video") || _CT.Contains(".mp4") || _CT.Contains(".wmv") || _CT.Contains(".3gp") || _CT.Contains(".mov"))
            {
                AttachPartType = MMSPartEnum.Video;
            }
            else if (_CT.Contains(".gif"))
            {
                AttachPartType = MMSPartEnum.Gif;
            }

        }


        #endregion  //Constructors


    }


    /// <summary>
    /// Holds one MMS address entry, copied to and from HttpAddressModel by the thread model.
    /// </summary>
    public class AddressModel
    {
        private string _address;
        private int _type;
        private int _charset;

        #region Properties

        /// <summary>
        /// Email address or phone number
        /// </summary>
        public string Address
        {
            get { return _address; }
            set { _address = value; }
        }

        /// <summary>
        /// 137	from
        /// 129	to
        /// 130	cc
        /// 151	Bcc
        /// </summary>
        public int Type
        {
            get { return _type; }
            set { _type = value; }
        }

        public int Charset
        {
            get { return _charset; }
            set { _charset = value; }
        }

        #endregion Properties
    }
}
