/*
 * Compares chat conversations read from a device database with those read from a backup, and
 * collects the backup conversations or messages that the device lacks into the device DAL's add
 * list. Each mediator pairs a backup DAL and a device DAL of the same type. AnalysisRepeatData
 * queries the device first, then compares each backup conversation as the backup query reports it,
 * and finally raises CompareProgressEvent for each collected item. BackupAnalysisCompareRepeatData
 * instead uses backup lists that are already loaded, both live and deleted, compares them in one
 * pass and stores the result size in CompareDataCount. Conversations are matched by contact name
 * and messages by their text.
 */
using System.Collections.Generic;
using SqliteDAO.DeviceData;
using SqliteDAO.Model.AppDataModel;
using ToolsHelper.SysLog;

namespace SqliteDAO.MediatorPattern
{
    /// <summary>
    /// Holds the backup and device sources as AbstractData along with the number of items found
    /// missing. Subclasses keep typed references to the same two objects and implement both
    /// comparison passes.
    /// </summary>
    public abstract class AbstractMediator
    {
        private int _compareDataCount;
        /// <summary>
        /// Set by BackupAnalysisCompareRepeatData to the size of the device add list after
        /// comparison, or 0 if that list is null.
        /// </summary>
        public int CompareDataCount
        {
            get { return _compareDataCount; }
            set { _compareDataCount = value; }
        }

        protected AbstractData BackupAbstractData;
        protected AbstractData DeviceAbstractData;

        public AbstractMediator(AbstractData backupAbstract, AbstractData deviceAbstract)
        {
            BackupAbstractData = backupAbstract;
            DeviceAbstractData = deviceAbstract;
        }

        /// <summary>
        /// 解析手机上的数据，并去筛选和备份数据的重复信息
        /// </summary>
        public abstract bool AnalysisRepeatData();

        /// <summary>
        /// 解析备份的数据，并去筛选和记录中重复的数据
        /// </summary>
        public abstract bool BackupAnalysisCompareRepeatData();
    }

    /// <summary>
    /// Line variant: conversations match on ZNAME, and missing items go to the device DAL's
    /// AddLineItemList.
    /// </summary>
    public class LineMediator : AbstractMediator
    {
        /// <summary>
        /// Typed copies of the base class references, so the DAL-specific lists and events can be
        /// reached without casts.
        /// </summary>
        private LineDataDAL _backupNoteDal;
        private LineDataDAL _deviceNoteDal;

        public LineMediator(LineDataDAL backupNoteDal, LineDataDAL deviceNoteDal) : base(backupNoteDal, deviceNoteDal)
        {
            this._backupNoteDal = backupNoteDal;
            this._deviceNoteDal = deviceNoteDal;
        }

        public delegate void CompareProgressHanlder(LineChatModel noteItem);

        /// <summary>
        /// Raised once per conversation in the device add list at the end of AnalysisRepeatData;
        /// BackupAnalysisCompareRepeatData does not raise it.
        /// </summary>
        public event CompareProgressHanlder CompareProgressEvent;

        /// <summary>
        /// Snapshots used for matching. They are only ever appended to, so repeated calls on one
        /// instance accumulate entries.
        /// </summary>
        private List<LineChatModel> deviceNoteList = new List<LineChatModel>();
        private List<LineChatModel> backupNoteList = new List<LineChatModel>();

        /// <summary>
        /// 解析手机上的聊天数据，并去筛选和备份数据的重复信息
        /// </summary>
        /// <returns></returns>
        public override bool AnalysisRepeatData()
        {
            // Only the device query decides the return value; a failed backup query is logged
            // below but does not change it.
            bool isSuccess = _deviceNoteDal.QueryDataBaseData();
            if (isSuccess && _deviceNoteDal.LineChatItemList != null && _deviceNoteDal.LineChatItemList.Count > 0)
            {
                deviceNoteList.AddRange(_deviceNoteDal.LineChatItemList);
            }
            // Leaves the device chat list non-null even when the query failed or returned nothing.
            if (_deviceNoteDal.LineChatItemList == null)
            {
                _deviceNoteDal.LineChatItemList = new List<LineChatModel>();
            }
            // The device snapshot is already filled before this subscription, so each backup
            // conversation is compared as the backup DAL reports it. Unsubscribing afterwards
            // stops later queries on the same DAL from adding to the device add list again.
            _backupNoteDal.AnalysisProgressEvent += backupNoteDal_AnalysisProgressEvent;
            if (!_backupNoteDal.QueryDataBaseData())
            {
                LogMessager.WriteInfo("Compare line data, query backup data error.");
            }
            _backupNoteDal.AnalysisProgressEvent -= backupNoteDal_AnalysisProgressEvent;

            // Reports every conversation collected in the add list to subscribers, in list order.
            var addList = _deviceNoteDal.AddLineItemList;
            if (addList != null && addList.Count > 0)
            {
                foreach (var lmodel in addList)
                {
                    if (this.CompareProgressEvent != null)
                    {
                        this.CompareProgressEvent(lmodel);
                    }
                }
            }
            return isSuccess;
        }

        private void backupNoteDal_AnalysisProgressEvent(LineChatModel model)
        {
            AddToDeviceCompareList(model);
        }

        /// <summary>
        /// Decides whether a backup conversation, whole or in part, is missing on the device, and
        /// appends it to AddLineItemList if so. With no device conversations, every backup item is
        /// added whole. Otherwise the first device conversation with an equal ZNAME is the
        /// reference, and later duplicates of that name are ignored.
        /// </summary>
        private void AddToDeviceCompareList(LineChatModel model)
        {
            if (deviceNoteList.Count == 0)
            {
                _deviceNoteDal.AddLineItemList.Add(model);
                return;
            }
            var tempModel = deviceNoteList.Find((d) =>
            {
                return d.ZNAME == model.ZNAME;
            });

            // No device conversation with this name, so the whole backup conversation counts as
            // missing.
            if (tempModel == null)
            {
                _deviceNoteDal.AddLineItemList.Add(model);
                return;
            }

            var deviceMsgList = tempModel.MsgModelList;
            var backupMsgList = model.MsgModelList;
            // The device conversation has no message list, so a non-empty backup list is taken
            // whole. This early return also means deviceMsgList is non-null in the loop below
            // whenever the backup has messages.
            if (deviceMsgList == null && backupMsgList != null && backupMsgList.Count > 0)
            {
                _deviceNoteDal.AddLineItemList.Add(model);
                return;
            }
            //同联系人上对话比较
            if (backupMsgList != null && backupMsgList.Count > 0)
            {
                // Keeps the backup messages whose text matches no message in the device
                // conversation. Example: backup A, B, C against device A, C leaves [B], and the
                // model is added with only B. If every text matches, nothing is added. Equal text
                // counts as a duplicate whatever the other fields hold.
                List<LineMessageModel> lmclist = new List<LineMessageModel>();
                foreach (LineMessageModel item in backupMsgList)
                {
                    var tempResult = deviceMsgList.Find((d) =>
                    {
                        return d.MsgText == item.MsgText;
                    });

                    if (tempResult == null)
                    {
                        lmclist.Add(item);
                    }
                }
                if (lmclist.Count > 0)
                {
                    // Replaces the list on the backup model object itself, not on a copy, so
                    // anything else holding that object sees only the unmatched messages.
                    model.MsgModelList = lmclist;
                    _deviceNoteDal.AddLineItemList.Add(model);
                }
            }
        }

        /// <summary>
        /// 解析备份的聊天数据，并去筛选和记录中重复的数据
        /// </summary>
        /// <returns></returns>
        public override bool BackupAnalysisCompareRepeatData()
        {
            // Does not query the backup; it relies on the backup DAL's lists having been loaded
            // beforehand. Deleted conversations are queued after the live ones and go through the
            // same comparison.
            if (_backupNoteDal.LineChatItemList != null && _backupNoteDal.LineChatItemList.Count > 0)
            {
                backupNoteList.AddRange(_backupNoteDal.LineChatItemList);
            }

            if (_backupNoteDal.LineDelItemList != null && _backupNoteDal.LineDelItemList.Count > 0)
            {
                backupNoteList.AddRange(_backupNoteDal.LineDelItemList);
            }

            // If the device query fails, deviceNoteList keeps whatever it already held. When that
            // is empty, every backup conversation counts as missing.
            if (_deviceNoteDal.QueryDataBaseData())
            {
                if (_deviceNoteDal.LineChatItemList != null && _deviceNoteDal.LineChatItemList.Count > 0)
                {
                    var lclist = _deviceNoteDal.LineChatItemList;
                    deviceNoteList.AddRange(lclist);
                }
            }
            // AddToDeviceCompareList appends to this list without a null check, so it must exist
            // before the comparison runs.
            if (_deviceNoteDal.AddLineItemList == null)
            {
                _deviceNoteDal.AddLineItemList = new List<LineChatModel>();
            }
            BackupAnalysisAdd();

            var addList = _deviceNoteDal.AddLineItemList;
            CompareDataCount = addList != null ? addList.Count : 0;

            // Always reports success; the outcome is read from CompareDataCount and the device add
            // list.
            return true;
        }

        /// <summary>
        /// Feeds each queued backup conversation through the same matching used by the event path,
        /// in queue order.
        /// </summary>
        private void BackupAnalysisAdd()
        {
            if (backupNoteList.Count > 0)
            {
                foreach (LineChatModel item in backupNoteList)
                {
                    AddToDeviceCompareList(item);
                }
            }
        }
    }


    /// <summary>
    /// Same comparison as LineMediator, applied to ViberDataDAL. Conversations match on
    /// ContactName, messages match on MsgText, and results collect in AddViberChatItemList.
    /// </summary>
    public class ViberMediator : AbstractMediator
    {
        private ViberDataDAL _backupViberDal;
        private ViberDataDAL _deviceViberDal;

        public ViberMediator(ViberDataDAL backupViberDal, ViberDataDAL deviceViberDal) : base(backupViberDal, deviceViberDal)
        {
            this._backupViberDal = backupViberDal;
            this._deviceViberDal = deviceViberDal;
        }

        public delegate void CompareProgressHanlder(ViberChatModel noteItem);

        public event CompareProgressHanlder CompareProgressEvent;

        private List<ViberChatModel> deviceNoteList = new List<ViberChatModel>();
        private List<ViberChatModel> backupNoteList = new List<ViberChatModel>();

        /// <summary>
        /// 解析手机上的聊天数据，并去筛选和备份数据的重复信息
        /// </summary>
        /// <returns></returns>
        public override bool AnalysisRepeatData()
        {
            // Only the device query decides the return value; the outcome of the backup query is
            // only logged.
            bool isSuccess = _deviceViberDal.QueryDataBaseData();
            if (isSuccess && _deviceViberDal.ViberChatItemList != null && _deviceViberDal.ViberChatItemList.Count > 0)
            {
                deviceNoteList.AddRange(_deviceViberDal.ViberChatItemList);
            }
            if (_deviceViberDal.ViberChatItemList == null)
            {
                _deviceViberDal.ViberChatItemList = new List<ViberChatModel>();
            }
            // Compares each backup conversation as it is reported, against the device snapshot
            // filled just above; the handler is removed once the query returns.
            _backupViberDal.AnalysisProgressEvent += backupNoteDal_AnalysisProgressEvent;
            if (!_backupViberDal.QueryDataBaseData())
            {
                LogMessager.WriteInfo("Compare viber data, query backup data error.");
            }
            _backupViberDal.AnalysisProgressEvent -= backupNoteDal_AnalysisProgressEvent;

            var addList = _deviceViberDal.AddViberChatItemList;
            if (addList != null && addList.Count > 0)
            {
                foreach (var lmodel in addList)
                {
                    if (this.CompareProgressEvent != null)
                    {
                        this.CompareProgressEvent(lmodel);
                    }
                }
            }
            return isSuccess;
        }

        private void backupNoteDal_AnalysisProgressEvent(ViberChatModel model)
        {
            AddToDeviceCompareList(model);
        }

        /// <summary>
        /// Adds the backup conversation whole when there are no device conversations, when no
        /// device conversation has an equal ContactName, or when the matched one has no messages.
        /// Otherwise only the messages with unmatched text are kept.
        /// </summary>
        private void AddToDeviceCompareList(ViberChatModel model)
        {
            if (deviceNoteList.Count == 0)
            {
                _deviceViberDal.AddViberChatItemList.Add(model);
                return;
            }
            var tempModel = deviceNoteList.Find((d) =>
            {
                return d.ContactName == model.ContactName;
            });

            if (tempModel == null)
            {
                _deviceViberDal.AddViberChatItemList.Add(model);
                return;
            }

            var deviceMsgList = tempModel.MsgModelList;
            var backupMsgList = model.MsgModelList;
            if (deviceMsgList == null && backupMsgList != null && backupMsgList.Count > 0)
            {
                _deviceViberDal.AddViberChatItemList.Add(model);
                return;
            }
            //同联系人上对话比较
            if (backupMsgList != null && backupMsgList.Count > 0)
            {
                // Example: backup texts X, Y against device X leave [Y], which replaces the backup
                // model's message list before the model is added.
                List<ViberMessageModel> lmclist = new List<ViberMessageModel>();
                foreach (ViberMessageModel item in backupMsgList)
                {
                    var tempResult = deviceMsgList.Find((d) =>
                    {
                        return d.MsgText == item.MsgText;
                    });

                    if (tempResult == null)
                    {
                        lmclist.Add(item);
                    }
                }
                if (lmclist.Count > 0)
                {
                    model.MsgModelList = lmclist;
                    _deviceViberDal.AddViberChatItemList.Add(model);
                }
            }
        }

        /// <summary>
        /// 解析备份的聊天数据，并去筛选和记录中重复的数据
        /// </summary>
        /// <returns></returns>
        public override bool BackupAnalysisCompareRepeatData()
        {
            // Uses backup lists loaded earlier, live first and then deleted; the backup is not
            // queried here.
            if (_backupViberDal.ViberChatItemList != null && _backupViberDal.ViberChatItemList.Count > 0)
            {
                backupNoteList.AddRange(_backupViberDal.ViberChatItemList);
            }

            if (_backupViberDal.ViberDelItemList != null && _backupViberDal.ViberDelItemList.Count > 0)
            {
                backupNoteList.AddRange(_backupViberDal.ViberDelItemList);
            }

            if (_deviceViberDal.QueryDataBaseData())
            {
                if (_deviceViberDal.ViberChatItemList != null && _deviceViberDal.ViberChatItemList.Count > 0)
                {
                    var lclist = _deviceViberDal.ViberChatItemList;
                    deviceNoteList.AddRange(lclist);
                }
            }
            // The list must exist before BackupAnalysisAdd appends to it.
            if (_deviceViberDal.AddViberChatItemList == null)
            {
                _deviceViberDal.AddViberChatItemList = new List<ViberChatModel>();
            }
            BackupAnalysisAdd();

            var addList = _deviceViberDal.AddViberChatItemList;
            CompareDataCount = addList != null ? addList.Count : 0;

            return true;
        }

        private void BackupAnalysisAdd()
        {
            if (backupNoteList.Count > 0)
            {
                foreach (ViberChatModel item in backupNoteList)
                {
                    AddToDeviceCompareList(item);
                }
            }
        }
    }

    /// <summary>
    /// Same comparison as LineMediator, applied to WhatsAppDataDAL. Sessions match on ContactNames,
    /// messages match on MsgText, and results collect in AddWhatsAppItemList.
    /// </summary>
    public class WhatsAppMediator : AbstractMediator
    {
        private WhatsAppDataDAL _backupNoteDal;
        private WhatsAppDataDAL _deviceNoteDal;

        public WhatsAppMediator(WhatsAppDataDAL backupNoteDal, WhatsAppDataDAL deviceNoteDal) : base(backupNoteDal, deviceNoteDal)
        {
            this._backupNoteDal = backupNoteDal;
            this._deviceNoteDal = deviceNoteDal;
        }

        public delegate void CompareProgressHanlder(ChatSessionModel noteItem);

        public event CompareProgressHanlder CompareProgressEvent;

        private List<ChatSessionModel> deviceNoteList = new List<ChatSessionModel>();
        private List<ChatSessionModel> backupNoteList = new List<ChatSessionModel>();

        /// <summary>
        /// 解析手机上的聊天数据，并去筛选和备份数据的重复信息
        /// </summary>
        /// <returns></returns>
        public override bool AnalysisRepeatData()
        {
            // Only this device query decides the return value; a failed backup query is logged but
            // does not change it.
            bool isSuccess = _deviceNoteDal.QueryDataBaseData();
            if (isSuccess && _deviceNoteDal.WAChatItemList != null && _deviceNoteDal.WAChatItemList.Count > 0)
            {
                deviceNoteList.AddRange(_deviceNoteDal.WAChatItemList);
            }
            if (_deviceNoteDal.WAChatItemList == null)
            {
                _deviceNoteDal.WAChatItemList = new List<ChatSessionModel>();
            }
            // Each backup session is compared as the backup query reports it, against the device
            // snapshot filled just above.
            _backupNoteDal.AnalysisProgressEvent += backupNoteDal_AnalysisProgressEvent;
            if (!_backupNoteDal.QueryDataBaseData())
            {
                LogMessager.WriteInfo("Compare line data, query backup data error.");
            }
            _backupNoteDal.AnalysisProgressEvent -= backupNoteDal_AnalysisProgressEvent;

            var addList = _deviceNoteDal.AddWhatsAppItemList;
            if (addList != null && addList.Count > 0)
            {
                foreach (var lmodel in addList)
                {
                    if (this.CompareProgressEvent != null)
                    {
                        this.CompareProgressEvent(lmodel);
                    }
                }
            }
            return isSuccess;
        }

        private void backupNoteDal_AnalysisProgressEvent(ChatSessionModel model)
        {
            AddToDeviceCompareList(model);
        }

        /// <summary>
        /// Adds the backup session whole when there are no device sessions, when no device session
        /// has equal ContactNames, or when the matched one has no messages. Otherwise only the
        /// messages with unmatched text are kept.
        /// </summary>
        private void AddToDeviceCompareList(ChatSessionModel model)
        {
            if (deviceNoteList.Count == 0)
            {
                _deviceNoteDal.AddWhatsAppItemList.Add(model);
                return;
            }
            var tempModel = deviceNoteList.Find((d) =>
            {
                return d.ContactNames == model.ContactNames;
            });

            if (tempModel == null)
            {
                _deviceNoteDal.AddWhatsAppItemList.Add(model);
                return;
            }

            var deviceMsgList = tempModel.MsgModelList;
            var backupMsgList = model.MsgModelList;
            if (deviceMsgList == null && backupMsgList != null && backupMsgList.Count > 0)
            {
                _deviceNoteDal.AddWhatsAppItemList.Add(model);
                return;
            }
            //同联系人上对话比较
            if (backupMsgList != null && backupMsgList.Count > 0)
            {
                // Example: backup texts P, Q, R against device Q leave [P, R], which replace the
                // backup session's message list before it is added.
                List<WAMessageModel> lmclist = new List<WAMessageModel>();
                foreach (WAMessageModel item in backupMsgList)
                {
                    var tempResult = deviceMsgList.Find((d) =>
                    {
                        return d.MsgText == item.MsgText;
                    });

                    if (tempResult == null)
                    {
                        lmclist.Add(item);
                    }
                }
                if (lmclist.Count > 0)
                {
                    model.MsgModelList = lmclist;
                    _deviceNoteDal.AddWhatsAppItemList.Add(model);
                }
            }
        }

        /// <summary>
        /// 解析备份的聊天数据，并去筛选和记录中重复的数据
        /// </summary>
        /// <returns></returns>
        public override bool BackupAnalysisCompareRepeatData()
        {
            // Uses backup lists loaded earlier, live first and then deleted; the backup is not
            // queried here.
            if (_backupNoteDal.WAChatItemList != null && _backupNoteDal.WAChatItemList.Count > 0)
            {
                backupNoteList.AddRange(_backupNoteDal.WAChatItemList);
            }

            if (_backupNoteDal.WhatsAppDelItemList != null && _backupNoteDal.WhatsAppDelItemList.Count > 0)
            {
                backupNoteList.AddRange(_backupNoteDal.WhatsAppDelItemList);
            }

            if (_deviceNoteDal.QueryDataBaseData())
            {
                if (_deviceNoteDal.WAChatItemList != null && _deviceNoteDal.WAChatItemList.Count > 0)
                {
                    var lclist = _deviceNoteDal.WAChatItemList;
                    deviceNoteList.AddRange(lclist);
                }
            }
            // The list must exist before BackupAnalysisAdd appends to it.
            if (_deviceNoteDal.AddWhatsAppItemList == null)
            {
                _deviceNoteDal.AddWhatsAppItemList = new List<ChatSessionModel>();
            }
            BackupAnalysisAdd();

            var addList = _deviceNoteDal.AddWhatsAppItemList;
            CompareDataCount = addList != null ? addList.Count : 0;

            return true;
        }

        private void BackupAnalysisAdd()
        {
            if (backupNoteList.Count > 0)
            {
                foreach (ChatSessionModel item in backupNoteList)
                {
                    AddToDeviceCompareList(item);
                }
            }
        }
    }
}
