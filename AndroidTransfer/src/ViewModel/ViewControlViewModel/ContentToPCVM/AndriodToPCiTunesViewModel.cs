/*
 * Drives a step-by-step wizard that exports Android content categories to a PC or to iTunes. The
 * constructor stores the categories and the export target. InitSelectMenus or
 * InitAndroidSelectMenus then keeps the non-empty categories, pre-selects them and enables the
 * next button. Each next-button press runs ForwordCommandMethod, which switches on setupViewEnum:
 * it moves from HarassmentView to the category picker, then from SelectMenuView to a running
 * export backed by AllExportingViewModel. The export's completion event hops to the UI thread and
 * shows a completion view. Views are only swapped in when AllToPCiTunesView is assigned; otherwise
 * the steps still change state but show nothing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using AndroidTransfer.Model;
using AndroidTransfer.Utilities;
using AndroidTransfer.View.ViewControl.AndroidControl.TransferCompleteControl;
using AndroidTransfer.View.ViewControl.AllToiTunesPC;
using AndroidTransfer.View.ViewControl.MergeClone;
using AndroidTransfer.ViewModel.WindowViewModel;
using SyncLibrary;

namespace AndroidTransfer.ViewModel.ViewControlViewModel.ContentToPCVM
{
    /// <summary>
    ///  Android transfer all to PC/iTunes ViewModel.
    /// </summary>
    public class AndriodToPCiTunesViewModel:ViewModelBase
    {
        /// <summary>
        /// Set true when the SelectMenuView step starts the export, and set back to false inside
        /// the completion handler.
        /// </summary>
        public bool isAllToPCTransfering = false;

        /// <summary>
        /// Set true by the completion handler; CleanCaches resets it to false.
        /// </summary>
        public bool isAllToPCComplete = false;

        /// <summary>
        /// A view object for transfer data from android to PC/iTunes.
        /// </summary>
        public AndriodToPCiTunesControl AllToPCiTunesView = null;

        /// <summary>
        /// All ipod menu item.
        /// </summary>
        private List<MenuItemModel> AllMenuItems;  

        /// <summary>
        /// 可以传送的菜单项.
        /// </summary>
        public IEnumerable<MenuItemModel> CanExportMenus = null;

        /// <summary>
        /// 所以磁盘可以传送的类型:PC 或者 iTunes.
        /// </summary>
        public AllExportTypeEnum AllExportType;

        /// <summary>
        /// connected ipod.
        /// </summary>
        public IPod deviceIPod = null;

        #region properties

        /// <summary>
        /// Backs ForwordBtnEnable; the init methods set it true once at least one category can be
        /// exported.
        /// </summary>
        private bool _forwordBtnEnable;
        /// <summary>
        /// 下一步按钮是否可用
        /// </summary>
        public bool ForwordBtnEnable
        {
            get { return _forwordBtnEnable; }
            set
            {
                _forwordBtnEnable = value;
                this.OnPropertyChanged("ForwordBtnEnable");
            }
        }

        /// <summary>
        /// The three step colours are read from language resources when the object is created. This
        /// one starts with the routine colour; the other two start with the explain colour and
        /// switch to the routine colour as their step is reached.
        /// </summary>
        private string _selectFileForeGround = LanguageResManager.GetResourceValue("RoutineStrFontColor");
        /// <summary>
        /// 选择文件进度字体颜色
        /// </summary>
        public string SelectFileForeGround
        {
            get { return _selectFileForeGround; }
            set { _selectFileForeGround = value; this.OnPropertyChanged("SelectFileForeGround"); }
        }

        private string _processForeGround = LanguageResManager.GetResourceValue("ExplainStrFontColor");
        /// <summary>
        /// 正在传输字体颜色
        /// </summary>
        public string ProcessForeGround
        {
            get { return _processForeGround; }
            set { _processForeGround = value; this.OnPropertyChanged("ProcessForeGround"); }
        }

        private string _completeForeGround = LanguageResManager.GetResourceValue("ExplainStrFontColor");
        /// <summary>
        /// 传说完成字体颜色
        /// </summary>
        public string CompleteForeGround
        {
            get { return _completeForeGround; }
            set { _completeForeGround = value; this.OnPropertyChanged("CompleteForeGround"); }
        }


        /// <summary>
        /// Made visible by the init methods and collapsed as soon as the export starts, so the next
        /// button cannot be pressed again during a transfer.
        /// </summary>
        private System.Windows.Visibility _rightNextBtnVisibility;
        public System.Windows.Visibility RightNextBtnVisibility
        {
            get { return _rightNextBtnVisibility; }
            set
            {
                _rightNextBtnVisibility = value;
                OnPropertyChanged("RightNextBtnVisibility");
            }
        }



        private ICommand _forwordCommand;
        /// <summary>
        /// 下一步按钮
        /// </summary>
        public ICommand ForwordCommand
        {
            get
            {
                // Every read builds a new RelayCommand bound to ForwordCommandMethod; the getter
                // does not read _forwordCommand.
                return (new RelayCommand(param => this.ForwordCommandMethod()));
            }
            set
            {
                _forwordCommand = value;
                base.OnPropertyChanged("ExportToPcCommand");
            }
        }
        #endregion properties

        private SelectMenuViewModel _selectMenuVM;

        /// <summary>
        /// Created when the export starts; the completion handler subscribed to it reports exported
        /// and total counts.
        /// </summary>
        public AllExportingViewModel _allExportingVM;

        /// <summary>
        /// Current wizard step; ForwordCommandMethod reads it to choose what a next press does and
        /// moves it forward.
        /// </summary>
        public SetupViewEnum setupViewEnum;
        /// <summary>
        /// Get android all menu item.
        /// </summary>
        /// <param name="allMenuItems"></param>
        public AndriodToPCiTunesViewModel(List<MenuItemModel> allMenuItems,AllExportTypeEnum allExportEnum)
        {
            // Only stores the arguments. A null list is allowed here and makes both init methods
            // return NoCategories.
            this.AllMenuItems = allMenuItems;
            this.AllExportType = allExportEnum;
        }


        /// <summary>
        /// init android all menu item.
        /// </summary>
        public TransferToDeviceStopEnum InitSelectMenus(IPod ipod)
        {
            this.deviceIPod = ipod;

            ProgramCaches programCache = ProgramCaches.getInstence();

            if (AllMenuItems == null)
            {
                return TransferToDeviceStopEnum.NoCategories;
            }

            // Only versions strictly above 8.3.0 count. "8.3.1" passes, while "8.3.0" is equal and
            // fails. "8.3" also fails because its missing build part compares as -1, below 0. A
            // version string that System.Version cannot parse throws here.
            Version nowVersion = new Version(ipod.DeviceInfo.Version);
            Version IOS8_3 = new Version("8.3.0");
            bool resultt = false;
            if (nowVersion > IOS8_3)
            {
                resultt = true;
            }

            if (resultt)
            {
                // On newer devices the Apps category is left out of what can be exported. Where
                // returns a deferred query, so the filter re-runs on every enumeration, including
                // the Count() and the foreach below.
                CanExportMenus = AllMenuItems.Where(m => m.CountNumber > 0 && m.ItemCategory != MenuItemCategory.Apps);
            }
            else
            {
                CanExportMenus = AllMenuItems.Where(m => m.CountNumber > 0);
            }

            // Where never yields null, so in practice this returns NoCategories when every
            // category has a CountNumber of zero or less.
            if (CanExportMenus == null || CanExportMenus.Count() == 0)
            {
                return TransferToDeviceStopEnum.NoCategories;
            }

            // Marks every exportable category as selected before the picker is shown.
            foreach (MenuItemModel menu in CanExportMenus)
            {
                menu.IsSelected = true;
            }

            // Enabling the next button and showing it signals that the wizard may continue; the
            // caller acts on the ContinueTransfer result.
            ForwordBtnEnable = true;
            RightNextBtnVisibility = Visibility.Visible;
            return TransferToDeviceStopEnum.ContinueTransfer;
        }

        /// <summary>
        /// 初始化android下转换菜单项.
        /// </summary>
        public TransferToDeviceStopEnum InitAndroidSelectMenus()
        {
            ProgramCaches programCache = ProgramCaches.getInstence();

            if (AllMenuItems == null)
            {
                return TransferToDeviceStopEnum.NoCategories;
            }

            // Unlike InitSelectMenus there is no device or version check here, so Apps stays in
            // the list when it has items.
            CanExportMenus = AllMenuItems.Where(m => m.CountNumber > 0);

            if (CanExportMenus == null || CanExportMenus.Count() == 0)
            {
                return TransferToDeviceStopEnum.NoCategories;
            }

            foreach (MenuItemModel menu in CanExportMenus)
            {
                menu.IsSelected = true;
            }

            ForwordBtnEnable = true;
            RightNextBtnVisibility = Visibility.Visible;
            return TransferToDeviceStopEnum.ContinueTransfer;
        }

        /// <summary>
        /// 转换菜单项
        /// </summary>
        public void LoadExportSelMenuView(bool isSwitch)
        {
            // Builds the category picker and hands it to the view; isSwitch is passed through
            // unchanged to CreateNextContentControlToView.
            SelectMenuCategoryControl selectMenuView = new SelectMenuCategoryControl();

            // Any export type other than ExportToPC is treated as iTunes.
            CommandType cmdType = CommandType.Android2iTunes;
            // Only ExportToPC maps to Android2Computer; every other export type gets
            // Android2iTunes.
            if (AllExportType == AllExportTypeEnum.ExportToPC)
            {
                cmdType = CommandType.Android2Computer;
            }


            // Kept in a field because the SelectMenuView step reads the user's choice back through
            // GetSelectedMenuItems.
            _selectMenuVM = new SelectMenuViewModel(this, cmdType);
            selectMenuView.DataContext = _selectMenuVM;
            if (AllToPCiTunesView != null)
                AllToPCiTunesView.CreateNextContentControlToView(selectMenuView, isSwitch);
        }

        #region ForwordCommandMethods

        public void ForwordCommandMethod()
        {
            switch (setupViewEnum)
            {
                // First press: the top panel is shown and freetryImg is hidden. The step then
                // advances before the picker is loaded, so the next press is handled as
                // SelectMenuView.
                case SetupViewEnum.HarassmentView:
                    {
                        if (AllToPCiTunesView != null)
                        {
                            AllToPCiTunesView.topPanel.Visibility = Visibility.Visible;
                            AllToPCiTunesView.freetryImg.Visibility = Visibility.Collapsed;
                        }
                        setupViewEnum = SetupViewEnum.SelectMenuView;
                        LoadExportSelMenuView(true);
                        break;
                    }
                case SetupViewEnum.SelectMenuView:
                    {
                        List<MenuItemModel> selectedMenus = null;
                        // If the picker was never loaded, the press is ignored and the step stays
                        // unchanged.
                        if (_selectMenuVM == null)
                        {
                            return;
                        }
                        selectedMenus = _selectMenuVM.GetSelectedMenuItems();

                        // With nothing selected, a message is shown and the method returns while
                        // still in SelectMenuView, so the user can pick again and press next.
                        if (selectedMenus == null || selectedMenus.Count == 0)
                        {
                            ToolsHelperView.OpenConfirmWindow(LanguageResManager.GetResourceValue("MSG_COM_No_Item_Selected"), ButtonType.Ok);
                            return;
                        }

                        // Writes each name followed by a comma for the log; for example, Photos
                        // and Music give "Photos,Music,".
                        StringBuilder selectedMenuBuilder = new StringBuilder();
                        foreach (MenuItemModel selectedMenu in selectedMenus)
                        {
                            selectedMenuBuilder.Append(selectedMenu.MenuItemName);
                            selectedMenuBuilder.Append(",");
                        }
                        ToolsHelper.SysLog.LogMessager.WriteInfo("Selected to itunes items:");
                        ToolsHelper.SysLog.LogMessager.WriteInfo(selectedMenuBuilder.ToString());
                        ToolsHelper.SysLog.LogMessager.WriteInfo("Click next step to start transfer android data to itunes.");

                        if (AllToPCiTunesView != null)
                        {
                            AllToPCiTunesView.BtnRightNext.Visibility = Visibility.Collapsed;
                        }

                        // Moving to TransferView means later presses fall through to the default
                        // case and do nothing.
                        setupViewEnum = SetupViewEnum.TransferView;

                        isAllToPCTransfering = true;
                        ProcessForeGround = LanguageResManager.GetResourceValue("RoutineStrFontColor");

                        RecoverySingle.CreateInstence();

                        RightNextBtnVisibility = Visibility.Collapsed;

                        // Sets a flag on a shared singleton from the export type: only iTunes sets
                        // it true, and ExportToPC or any other value sets it false.
                        if (AllExportType == AllExportTypeEnum.iTunes)
                        {
                            Utilities.iTunesUtiliti.CommoniTunes.getInstence().IsToiTunes = true;
                        }
                        else
                        {
                            Utilities.iTunesUtiliti.CommoniTunes.getInstence().IsToiTunes = false;
                        }

                        _allExportingVM = new AllExportingViewModel(selectedMenus, AllExportType);
                        // The handler is subscribed before the transfer view is created and shown,
                        // so the completion event is not missed once the view takes over.
                        _allExportingVM.ExportCompletedEvent += new AllExportingViewModel.ExportCompletedHandler(allExportingVM_ExportCompletedEvent);
                        AllExportingControl transferView = new AllExportingControl();
                        transferView.DataContext = _allExportingVM;


                        if (AllToPCiTunesView != null)
                        {
                            ToolsHelper.SysLog.LogMessager.WriteInfo("Create transfer UI for toiTunes.");
                            AllToPCiTunesView.CreateNextContentControlToView(transferView, true);
                        }

                        break;
                    }
                // TransferView and any other step ignore the next press.
                default:
                    {
                        break;
                    }
            }
        }
        #endregion ForwordCommandMethods

        #region event methods
        private void allExportingVM_ExportCompletedEvent(int exportCount, int totalCount)
        {
            // Blocks the thread that raised the event for one second before the completion view is
            // built.
            System.Threading.Thread.Sleep(1000);
            if (_allExportingVM != null)
            {
                // Removing a new delegate instance works because delegates compare equal by target
                // and method, so the same handler is detached and runs at most once per
                // subscription.
                _allExportingVM.ExportCompletedEvent -= new AllExportingViewModel.ExportCompletedHandler(allExportingVM_ExportCompletedEvent);
            }

            if (System.Windows.Application.Current == null)
            {
                return;
            }

            // Invoke runs the block synchronously on the UI thread, which is needed because it
            // creates WPF controls and changes bound properties.
            System.Windows.Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                this.isAllToPCTransfering = false;
                isAllToPCComplete = true;
                this.CompleteForeGround = LanguageResManager.GetResourceValue("RoutineStrFontColor");
                // When ActivityHelp reports no activity to show, an ExportCompletedControl
                // receives both counts and the export type. Otherwise a language-dependent
                // completion control is used.
                if (!Utilities.ActivityTool.ActivityHelp.getInstence().IsShowActivity)
                {
                    ExportCompletedViewModel exportCompletedVM = new ExportCompletedViewModel(exportCount, totalCount, this.AllExportType);
                    ExportCompletedControl completedControl = new ExportCompletedControl();
                    completedControl.DataContext = exportCompletedVM;

                    if (this.AllToPCiTunesView != null)
                    {
                        this.AllToPCiTunesView.CreateNextContentControlToView(completedControl, true);
                    }
                }
                else
                {
                    UserControl androidCompleteControl = null;

                    string lanCode = LanguageResManager.Culture;
                    // This is a substring test on the culture name. "en-US" and "zh-CN" match;
                    // "de-DE" takes the other-language branch. Each branch passes only totalCount
                    // and its own second argument to TransferCompleteViewModel.
                    if (lanCode.Contains("en") || lanCode.Contains("zh") || lanCode.Contains("ru"))
                    {
                        androidCompleteControl = new ToiOSCompleteControl();
                        TransferCompleteViewModel transferCompleteVM = new TransferCompleteViewModel(totalCount, 4);
                        androidCompleteControl.DataContext = transferCompleteVM;
                    }
                    else
                    {
                        androidCompleteControl = new ToiOSCompleteOtherLanguageControl();
                        TransferCompleteViewModel transferCompleteVM = new TransferCompleteViewModel(totalCount, 1);
                        androidCompleteControl.DataContext = transferCompleteVM;
                    }
                    if (this.AllToPCiTunesView != null)
                    {
                        this.AllToPCiTunesView.CreateNextContentControlToView(androidCompleteControl, true);
                    }
                }

            }));
        }

        #endregion event methods

        #region others

        /// <summary>
        /// 清除所有数据
        /// </summary>
        public void CleanCaches()
        {
            // Drops the export view model and the view reference, clears the completion flag and
            // forces a garbage collection. isAllToPCTransfering, _selectMenuVM and setupViewEnum
            // keep their values.
            this._allExportingVM = null;
            this.AllToPCiTunesView = null;
            this.isAllToPCComplete = false;
            GC.Collect();
        }

        #endregion others

    }
}
