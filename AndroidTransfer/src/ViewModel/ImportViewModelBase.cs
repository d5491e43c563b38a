using System.Threading;
using System.Windows;
using System.Windows.Controls;
using AdHttpCommLibrary.Communicate;
using AndroidTransfer.Utilities;
using AndroidTransfer.ViewModel.ViewControlViewModel.MenuDetailViewModel;
using SyncLibrary;
using SyncLibrary.Transfer.MediaTrans;

namespace AndroidTransfer.ViewModel
{
    /// <summary>
    /// What every transfer to a device shares: the source and target, the counts and sizes, the
    /// texts and parts the progress view shows, and pause, skip and resume of the worker thread.
    /// </summary>
    public class ImportViewModelBase : ViewModelBase
    {
        private AutoResetEvent autoReset = new AutoResetEvent(false);

        #region Source and target
        public MenuItemCategory menuItem = MenuItemCategory.None;
        public IPod sourcePod;
        public IPod targetPod;
        /// <summary>The phone connection the current category is pushed through.</summary>
        public BaseHttpCommunicate arCommunicate;
        /// <summary>The category view model whose data is being transferred.</summary>
        public DetailManagerBase currentDetailInfo;
        public DetailManagerBase currentPrepareVM;
        /// <summary>The media sync to an iOS device, while one runs.</summary>
        public AbstractProgress iProgress;
        #endregion

        #region Counts
        public int TotalCount { get; set; }
        public int SuccessCount { get; set; }
        public int CurrCount { get; set; }
        public long TotalSize { get; set; }
        public long CopySize { get; set; }
        #endregion

        #region Thread control
        public bool IsSkip { get; set; }
        public bool IsSuspend { get; set; }
        /// <summary>Set once the free-use limit window has been shown for this transfer.</summary>
        public bool IsLimitWinOcurd { get; set; }

        /// <summary>Releases a worker blocked in CheckSuspendThread.</summary>
        public void ResetThread()
        {
            autoReset.Set();
        }

        /// <summary>Blocks the worker while the transfer is paused.</summary>
        public void CheckSuspendThread()
        {
            if (IsSuspend)
            {
                autoReset.WaitOne();
            }
        }

        public void PauseCommand()
        {
            IsSuspend = true;
            arCommunicate?.PauseCommand();
        }

        public void StartCommand()
        {
            IsSuspend = false;
            ResetThread();
            arCommunicate?.StartCommand();
        }

        /// <summary>A paused worker is released first so it sees the skip.</summary>
        public void SkipCommand()
        {
            IsSuspend = false;
            ResetThread();
            IsSkip = true;
            arCommunicate?.SkipCommand();
        }
        #endregion

        /// <summary>The media database node of the category being transferred.</summary>
        public SyncLibrary.CommonEnum.Nodes ConvertViewEnum()
        {
            return ToolsHelperView.ConvertNodesEnumByName(menuItem);
        }

        /// <summary>
        /// A device on iOS 5 or later takes media through the AirTrafficHost sync session; an
        /// older one by copying the files into its media database.
        /// </summary>
        public bool CheckIsSyncDevice()
        {
            if (targetPod == null || targetPod.DeviceInfo == null)
            {
                return false;
            }
            System.Version version = global::ToolsHelper.Tool.CommonTools.ConverStringToVersion(targetPod.DeviceInfo.Version);
            return version != null && version.Major >= 5;
        }

        public string GetMessageText(string messID, params object[] parms)
        {
            string message = LanguageResManager.GetResourceValue(messID);
            if (parms == null || parms.Length == 0)
            {
                return message;
            }
            return string.Format(message, parms);
        }

        #region Progress view
        private bool _isTransferComplete;
        public bool IsTransferComplete
        {
            get { return _isTransferComplete; }
            set { _isTransferComplete = value; base.OnPropertyChanged("IsTransferComplete"); }
        }

        private string _transferMsg;
        public string TransferMsg
        {
            get { return _transferMsg; }
            set { _transferMsg = value; base.OnPropertyChanged("TransferMsg"); }
        }

        private string _transferingTitle;
        public string TransferingTitle
        {
            get { return _transferingTitle; }
            set { _transferingTitle = value; base.OnPropertyChanged("TransferingTitle"); }
        }

        private string _currTranferFile;
        public string CurrTranferFile
        {
            get { return _currTranferFile; }
            set { _currTranferFile = value; base.OnPropertyChanged("CurrTranferFile"); }
        }

        private string _warnTips;
        public string WarnTips
        {
            get { return _warnTips; }
            set { _warnTips = value; base.OnPropertyChanged("WarnTips"); }
        }

        private string _specifiedMsg;
        public string SpecifiedMsg
        {
            get { return _specifiedMsg; }
            set { _specifiedMsg = value; base.OnPropertyChanged("SpecifiedMsg"); }
        }

        private string _specifiedCount;
        public string SpecifiedCount
        {
            get { return _specifiedCount; }
            set { _specifiedCount = value; base.OnPropertyChanged("SpecifiedCount"); }
        }

        private double _transferProgress;
        public double TransferProgress
        {
            get { return _transferProgress; }
            set { _transferProgress = value; base.OnPropertyChanged("TransferProgress"); }
        }

        private Visibility _transferInfoVisual = Visibility.Visible;
        public Visibility TransferInfoVisual
        {
            get { return _transferInfoVisual; }
            set { _transferInfoVisual = value; base.OnPropertyChanged("TransferInfoVisual"); }
        }

        private Visibility _transferCompleteVisual = Visibility.Collapsed;
        public Visibility TransferCompleteVisual
        {
            get { return _transferCompleteVisual; }
            set { _transferCompleteVisual = value; base.OnPropertyChanged("TransferCompleteVisual"); }
        }

        private Visibility _transferImgVisual = Visibility.Visible;
        public Visibility TransferImgVisual
        {
            get { return _transferImgVisual; }
            set { _transferImgVisual = value; base.OnPropertyChanged("TransferImgVisual"); }
        }

        private Visibility _transferCompleteImgVisual = Visibility.Hidden;
        public Visibility TransferCompleteImgVisual
        {
            get { return _transferCompleteImgVisual; }
            set { _transferCompleteImgVisual = value; base.OnPropertyChanged("TransferCompleteImgVisual"); }
        }

        private TextBlock _completeTextBlock;
        public TextBlock CompleteTextBlock
        {
            get { return _completeTextBlock; }
            set { _completeTextBlock = value; base.OnPropertyChanged("CompleteTextBlock"); }
        }

        private TextBlock _viewFileTextBlock;
        public TextBlock ViewFileTextBlock
        {
            get { return _viewFileTextBlock; }
            set { _viewFileTextBlock = value; base.OnPropertyChanged("ViewFileTextBlock"); }
        }
        #endregion
    }
}
