using System;
using System.Configuration;
using System.Net;
using System.Threading;

namespace ToolsHelper.GoogleTracing
{
    public enum CategoryEnum
    {
        device_connection,
        ARDeviceUI,
        Android,
        AndroidDevice,
        AndroidExport,
        AndroidFile,
        Android_Tool,
        App,
        BUY,
        Button,
        Buy,
        Category_Android,
        Click,
        CtToolsWindow,
        DataOperation,
        DetailAction,
        Exception,
        Export,
        FileManager,
        Global,
        Horizontal_menubar,
        Itunes,
        MainClick,
        MultiToIPodItemInfo,
        NaviBarBtn,
        Other,
        Preview,
        Push,
        RegisterActiveView,
        ScanQR,
        SoftWareError,
        Start,
        SwitchDriver,
        TransferWithOneClick,
        User_Account,
        VideoDownload,
        ViewModelEnum,
        _DefaultValue_,
        iCloud,
        one_step_operate,
        useraction
    }

    public enum EventAction
    {
        FinishConnectDevice,
        Action_ADD,
        Action_ADD_SUCCESS,
        Action_EXPORT,
        Action_EXPORT_SUCCESS,
        Active,
        Android_Export,
        Android_Export_Complete,
        Click,
        DetailOperation,
        EXPORT,
        EXPORT_RESULT,
        End,
        Error,
        EventClick,
        EventSuccess,
        Exit,
        Export,
        ExportSucc,
        GotoPurchase,
        Harassment_Buy,
        Import,
        ImportedCount,
        ItunesExport,
        ItunesSucCount,
        ItunesSwitch,
        More,
        OnlineVerifyResult,
        Operation,
        Register,
        RegisterResult,
        SINGLE,
        SUCCESS,
        SYS_UnHandledExceptionOccur,
        Start,
        StartDelivery,
        SuccessDelivery,
        TransferContentToPC,
        TransferSuccessCountPC,
        ViewExportCountAction,
        ViewExportToPCAction,
        ViewImportAction,
        ViewImportCountAction,
        add,
        complete
    }

    /// <summary>
    /// The detail of an event: what was done and where.
    /// </summary>
    public enum DetailOp
    {
        Android,
        AndroidExportBtnClick,
        AndroidImportBtnClick,
        AndroidToAndroid,
        AndroidToPC,
        Android_Music,
        DATA,
        Delete,
        EXPORT,
        EndTransfer,
        Export,
        FILE,
        Hide,
        IMPORT,
        Import,
        ItunesExportToAndroid,
        ItunesNull,
        ListOp,
        NOInfo,
        Op_Add,
        Op_Export,
        Refresh,
        Show,
        ToComputer,
        ToDetailUI,
        Transfer,
        isAndroid
    }

    /// <summary>
    /// Events of the media downloader (category VideoDownload).
    /// </summary>
    public enum VideoDownloadActionEnum
    {
        AnalyzeFail,
        Clean,
        Delete,
        DownloadAndPushToAndroid,
        DownloadSuccess,
        OpenFinder,
        Resume,
        Stop,
        StopImport,
        VideoDownloadFail
    }

    /// <summary>
    /// Events of the user account (UMS) screens.
    /// </summary>
    public enum UMSEventAction
    {
        FirstModifyPassword,
        ModifyPassword,
        OpenTicket,
        UMSActiveEmailAdd,
        UMSAutoRegister,
        UMSCreateAccount,
        UMSForgetpassword,
        UMSLogin,
        UMSModAvatar,
        UMSModEmail,
        UMSModNickName,
        UMSPullCoupon,
        UMSSignOut
    }

    /// <summary>
    /// Sends usage events (category, action, label) to the analytics service named by the
    /// program's settings (appSettings "AnalyticsUrl" and "AnalyticsTrackingId"); with either
    /// setting empty nothing is sent.
    /// </summary>
    public class TracingUserAction
    {
        private static TracingUserAction _instence;
        private readonly string _clientId = Guid.NewGuid().ToString();

        public static TracingUserAction getInstence()
        {
            if (_instence == null)
                _instence = new TracingUserAction();
            return _instence;
        }

        /// <summary>
        /// Labels of the account (UMS) events: a success, a failure ({0} the error, {1} its code)
        /// and an automatic registration ({0} the key, {1} its quota).
        /// </summary>
        public static string _umsSuccessLab = "Success";
        public static string _umsFailLab = "Fail: {0}, code: {1}";
        public static string _umsAutoRegisterLab = "Key: {0}, quota: {1}";

        /// <summary>
        /// The page the user is on and the program version, sent with each event when set.
        /// </summary>
        public string SwitchCurrentPage { get; set; }
        public string SoftwareVersion { get; set; }

        public void CreateActionToAnayticsLibrary(CategoryEnum category, Enum action, string label, bool waitForSend = false)
        {
            CreateActionToAnayticsLibrary(category.ToString(), action.ToString(), label, -1, waitForSend);
        }

        /// <summary>
        /// An event about a list of items: the detail goes before the label, count is the event value.
        /// </summary>
        public void CreateActionToAnayticsLibrary(CategoryEnum category, EventAction action, DetailOp detail, string label, int count = -1)
        {
            CreateActionToAnayticsLibrary(category.ToString(), action.ToString(), detail + ": " + label, count, false);
        }

        public void CreateActionToAnayticsLibrary(CategoryEnum category, string action, string label)
        {
            CreateActionToAnayticsLibrary(category.ToString(), action, label, -1, false);
        }

        public void CreateActionToAnayticsLibrary(CategoryEnum category, string action, int value)
        {
            CreateActionToAnayticsLibrary(category.ToString(), action, value.ToString(), value, false);
        }

        public void CreateActionToAnayticsLibrary(string category, string action, string label)
        {
            CreateActionToAnayticsLibrary(category, action, label, -1, false);
        }

        /// <summary>
        /// A step of a one-click transfer; the label names the step (an item category or "Stop").
        /// </summary>
        public void CreateActionToAnayticsLibraryOneClick(CategoryEnum category, string label)
        {
            CreateActionToAnayticsLibrary(category.ToString(), "One Click", label, -1, false);
        }

        public void CreateUMSActionToAnayticsLibrary(UMSEventAction action, string label, bool waitForSend = false)
        {
            CreateActionToAnayticsLibrary("UMS", action.ToString(), label, -1, waitForSend);
        }

        /// <summary>
        /// Sends one event (value is left out when negative); it is sent on a background thread
        /// unless waitForSend is set. A failed send is only logged.
        /// </summary>
        private void CreateActionToAnayticsLibrary(string category, string action, string label, int value, bool waitForSend)
        {
            string url = ConfigurationManager.AppSettings["AnalyticsUrl"];
            string trackingId = ConfigurationManager.AppSettings["AnalyticsTrackingId"];
            if (string.IsNullOrEmpty(url) || string.IsNullOrEmpty(trackingId))
                return;
            string body = string.Format("v=1&tid={0}&cid={1}&t=event&ec={2}&ea={3}&el={4}",
                Uri.EscapeDataString(trackingId), _clientId, Uri.EscapeDataString(category ?? ""),
                Uri.EscapeDataString(action ?? ""), Uri.EscapeDataString(label ?? ""));
            if (value >= 0)
                body += "&ev=" + value;
            if (!string.IsNullOrEmpty(SwitchCurrentPage))
                body += "&cd=" + Uri.EscapeDataString(SwitchCurrentPage);
            if (!string.IsNullOrEmpty(SoftwareVersion))
                body += "&av=" + Uri.EscapeDataString(SoftwareVersion);
            ThreadStart send = () =>
            {
                try
                {
                    using (WebClient client = new WebClient())
                    {
                        client.Headers[HttpRequestHeader.ContentType] = "application/x-www-form-urlencoded";
                        client.UploadString(url, body);
                    }
                }
                catch (Exception ex)
                {
                    SysLog.LogMessager.WriteInfo("Analytics event not sent: " + ex.Message);
                }
            };
            if (waitForSend)
                send();
            else
                new Thread(send) { IsBackground = true }.Start();
        }
    }
}
