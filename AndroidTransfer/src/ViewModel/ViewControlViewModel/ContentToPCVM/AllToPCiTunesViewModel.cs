/*
 * Drives a wizard that exports all device content to the PC or to iTunes. Menu items with content
 * are filtered and pre-selected, a selection view is shown, and after confirmation an
 * AllExportingViewModel with its control is shown, followed by a completion view when that view
 * model reports the result. InitSelectMenus or InitAndroidSelectMenus fills CanExportMenus and
 * enables the forward button. setupViewEnum decides what ForwordCommandMethod does. The selection
 * step needs LoadExportSelMenuView to have run first, or it returns without doing anything.
 * CleanCaches drops the view and export references when the window closes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using AndroidTransfer.Model;
using AndroidTransfer.Utilities;
using AndroidTransfer.ViewModel.ViewControlViewModel.MenuDetailViewModel;
using AndroidTransfer.ViewModel.WindowViewModel;
using AndroidTransfer.Transfer;
using AndroidTransfer.View.ViewControl.AllToiTunesPC;
using AndroidTransfer.View.ViewControl.MergeClone;
using SyncLibrary;
using AndroidTransfer.Utilities.iTunesUtiliti;

namespace AndroidTransfer.ViewModel.ViewControlViewModel.ContentToPCVM
{
    /// <summary>
    /// 所有内容导出的VM
    /// </summary>
    public class AllToPCiTunesViewModel : ViewModelBase
    {
        /// <summary>
        /// isAllToPCTransfering is true from the start of the transfer step until completion.
        /// isAllToPCComplete is set on completion and cleared by CleanCaches.
        /// </summary>
        public bool isAllToPCTransfering;
        public bool isAllToPCComplete;

        public AllToPCiTunesControl AllToPCiTunesView;   //全部导出的视图

        private List<MenuItemModel> AllMenuItems;        //所有的Item
        /// <summary>
        /// Holds a deferred LINQ Where query over AllMenuItems, so each Count() or foreach re-runs
        /// the filter against the items' current CountNumber.
        /// </summary>
        public IEnumerable<MenuItemModel> CanExportMenus;

        public AllExportTypeEnum AllExportType;          //全部导出的类型

        private bool _forwordBtnEnable;

        /// <summary>
        /// “下一步”按钮是否可用
        /// </summary>
        public bool ForwordBtnEnable
        {
            get
            {
                return _forwordBtnEnable;
            }
            set
            {
                _forwordBtnEnable = value;
                OnPropertyChanged("ForwordBtnEnable");
            }
        }

        /// <summary>
        /// Step label colours come from language resources, and a label switches to the routine
        /// colour once its step is reached.
        /// </summary>
        private string _selectFileForeGround = LanguageResManager.GetResourceValue("RoutineStrFontColor");

        public string SelectFileForeGround
        {
            get
            {
                return _selectFileForeGround;
            }
            set
            {
                _selectFileForeGround = value;
                OnPropertyChanged("SelectFileForeGround");
            }
        }

        private string _processForeGround = LanguageResManager.GetResourceValue("ExplainStrFontColor");

        public string ProcessForeGround
        {
            get
            {
                return _processForeGround;
            }
            set
            {
                _processForeGround = value;
                OnPropertyChanged("ProcessForeGround");
            }
        }

        private string _completeForeGround = LanguageResManager.GetResourceValue("ExplainStrFontColor");

        public string CompleteForeGround
        {
            get
            {
                return _completeForeGround;
            }
            set
            {
                _completeForeGround = value;
                OnPropertyChanged("CompleteForeGround");
            }
        }

        private Visibility _rightNextBtnVisibility;

        public Visibility RightNextBtnVisibility
        {
            get
            {
                return _rightNextBtnVisibility;
            }
            set
            {
                _rightNextBtnVisibility = value;
                OnPropertyChanged("RightNextBtnVisibility");
            }
        }

        public SyncLibrary.IPod deviceIPod;
        public SetupViewEnum setupViewEnum;

        public AllToPCiTunesViewModel(List<MenuItemModel> allMenuItems, AllExportTypeEnum allExportEnum)
        {
            this.AllMenuItems = allMenuItems;

            this.AllExportType = allExportEnum;
        }

        /// <summary>
        /// 初始默认筛选和勾选相应的导出项目，检查是否有项目可以导出。
        /// </summary>
        /// <returns>是否可以继续进入导出流程</returns>
        public TransferToDeviceStopEnum InitSelectMenus(SyncLibrary.IPod ipod)
        {
            this.deviceIPod = ipod;
            ProgramCaches programCaches = ProgramCaches.getInstence();
            if (AllMenuItems == null)
            {
                return TransferToDeviceStopEnum.NoCategories;
            }

            // new Version throws if the device version string is not a valid version.
            Version DeviceVersion = new Version(ipod.DeviceInfo.Version);
            Version CompareVersion = new Version("8.3.0");
            // The comparison is strictly greater than 8.3.0. For example, 8.3.1 excludes the Apps
            // category, while 8.3.0 keeps it.
            bool IS_HIGHER_8 = false;
            if (DeviceVersion > CompareVersion)
            {
                IS_HIGHER_8 = true;
            }

            //设备在8.3之上不能备份app。
            if (IS_HIGHER_8)
            {
                CanExportMenus = AllMenuItems.Where(m => m.CountNumber > 0 && m.ItemCategory != MenuItemCategory.Apps);
            }
            else
            {
                CanExportMenus = AllMenuItems.Where(m => m.CountNumber > 0);
            }


                // Where never returns null, so only the empty case can stop the flow here.
                if (CanExportMenus == null || CanExportMenus.Count() == 0)
                {
                    return TransferToDeviceStopEnum.NoCategories;
                }
                foreach (var item in CanExportMenus)
                {
                    // IsSelected is set on the shared MenuItemModel objects, which are also held
                    // in AllMenuItems.
                    item.IsSelected = true;
                }
                this.ForwordBtnEnable = true;
                RightNextBtnVisibility = Visibility.Visible;
                return TransferToDeviceStopEnum.ContinueTransfer;
               
            
        }

        /// <summary>
        /// The Android variant uses the same filter without the version check, so Apps stays
        /// exportable.
        /// </summary>
        public TransferToDeviceStopEnum InitAndroidSelectMenus()
        {
            ProgramCaches programCaches = ProgramCaches.getInstence();
            if (AllMenuItems == null)
            {
                return TransferToDeviceStopEnum.NoCategories;
            }
            CanExportMenus = AllMenuItems.Where(m => m.CountNumber > 0);
            if (CanExportMenus == null || CanExportMenus.Count() == 0)
            {
                return TransferToDeviceStopEnum.NoCategories;
            }
            foreach (var item in CanExportMenus)
            {
                item.IsSelected = true;
            }
            this.ForwordBtnEnable = true;
            RightNextBtnVisibility = Visibility.Visible;
            return TransferToDeviceStopEnum.ContinueTransfer;
        }

        /// <summary>
        /// 加载项目列表界面
        /// </summary>
        /// <param name="isSwitch"></param>
        public void LoadExportSelMenuView(bool isSwitch)
        {
            // Each call builds a new control and a new SelectMenuViewModel, replacing the one the
            // forward step reads selections from.
            SelectMenuCategoryControl selectMenuVM = new SelectMenuCategoryControl();
            // Any export type other than ExportToPC uses the iTunes command.
            CommandType cmd = AllExportType == AllExportTypeEnum.ExportToPC ? CommandType.ToTransfer : CommandType.ToiTunes;
            _selectMenuVM = new SelectMenuViewModel(this, cmd);
            selectMenuVM.DataContext = _selectMenuVM;
            if (AllToPCiTunesView != null)
            {
                AllToPCiTunesView.CreateNextContentControlToView(selectMenuVM, isSwitch);
            }
        }

        SelectMenuViewModel _selectMenuVM;

        public AllExportingViewModel _allExportingVM;

        public ICommand ForwordCommand
        {
            get
            {
                // Each read of this property returns a new RelayCommand that calls
                // ForwordCommandMethod.
                return new RelayCommand(param => this.ForwordCommandMethod());
            }
            set
            {
                _forwordCommand = value;

                base.OnPropertyChanged("ExportToPcCommand");
            }
        }

        private ICommand _forwordCommand;

        public void ForwordCommandMethod()
        {
            // HarassmentView moves to the selection step, and SelectMenuView moves to the transfer
            // step. Other steps do nothing here.
            switch (setupViewEnum)
            {
                case SetupViewEnum.HarassmentView:
                    if (AllToPCiTunesView != null)
                    {
                        AllToPCiTunesView.topPanel.Visibility = System.Windows.Visibility.Visible;
                        AllToPCiTunesView.freetryImg.Visibility = System.Windows.Visibility.Collapsed;
                    }

                    setupViewEnum = SetupViewEnum.SelectMenuView;
                    this.LoadExportSelMenuView(true);
                    break;
                case SetupViewEnum.SelectMenuView:

                    List<MenuItemModel> selectItems = null;

                    if (_selectMenuVM == null)
                    {
                        return;
                    }
                    selectItems = _selectMenuVM.GetSelectedMenuItems();

                    // With nothing selected, an alert is shown and the step stays at
                    // SelectMenuView.
                    if (selectItems == null || selectItems.Count == 0)
                    {
                        ToolsHelperView.OpenConfirmWindow(LanguageResManager.GetResourceValue("MSG_COM_No_Item_Selected"),
                            ButtonType.Ok,
                            false,
                            "",
                            ImageType.Alert);
                        return;
                    }
                    if (AllToPCiTunesView != null)
                    {
                        AllToPCiTunesView.BtnRightNext.Visibility = System.Windows.Visibility.Collapsed;
                    }
                    //开始传输数据
                    setupViewEnum = SetupViewEnum.TransferView;           //下一步进入导出视图
                    isAllToPCTransfering = true;
                    ProcessForeGround = LanguageResManager.GetResourceValue("RoutineStrFontColor"); ;    //“进程”文字颜色
                    RecoverySingle.CreateInstence();                      //创建恢复队列对象
                    RightNextBtnVisibility = Visibility.Collapsed;

                    // The shared CommoniTunes flag is set before the export view model is created,
                    // true only for the iTunes type.
                    if (AllExportType == AllExportTypeEnum.iTunes)
                    {
                        CommoniTunes.getInstence().IsToiTunes = true;
                    }
                    else
                    {
                        CommoniTunes.getInstence().IsToiTunes = false;
                    }

                    // This step only builds the export view model and its view and subscribes to
                    // completion. Nothing here calls InitExportContent.
                    _allExportingVM = new AllExportingViewModel(
                                         selectItems, AllExportType);         //全部导出视图界面的VM

                    _allExportingVM.ExportCompletedEvent += allExportingVM_ExportCompletedEvent;
                    AllExportingControl allExportingView = new AllExportingControl();
                    allExportingView.DataContext = _allExportingVM;

                    if (AllToPCiTunesView != null)
                    {
                        AllToPCiTunesView.CreateNextContentControlToView(
                                          allExportingView, true);        //传输导出视图界面
                    }
                    break;
            }
        }

        /// <summary>
        /// Runs on the export worker thread. The one-second Sleep delays that thread before the
        /// handler unsubscribes and marshals the completion view onto the UI thread.
        /// </summary>
        void allExportingVM_ExportCompletedEvent(int exportCount, int totalCount)
        {
            System.Threading.Thread.Sleep(1000);
            if (_allExportingVM != null)
            {
                _allExportingVM.ExportCompletedEvent -= allExportingVM_ExportCompletedEvent;
            }

            if (Application.Current == null)
            {
                return;
            }

            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                isAllToPCTransfering = false;
                isAllToPCComplete = true;
                CompleteForeGround = LanguageResManager.GetResourceValue("RoutineStrFontColor"); ;       //“完成”文字颜色
                ExportCompletedViewModel exportCompletedVM = new ExportCompletedViewModel(exportCount, totalCount, AllExportType);

                ExportCompletedControl exportCompletedView = new ExportCompletedControl();
                exportCompletedView.DataContext = exportCompletedVM;

                if (AllToPCiTunesView != null)
                {

                    AllToPCiTunesView.CreateNextContentControlToView(
                                           exportCompletedView,   //传输完成界面
                                            true);
                }
            }));
        }

        /// <summary>
        /// 关闭窗口时清理对象
        /// </summary>
        public void CleanCaches()
        {
            // Drops the export view model and the view, but doesn't reset isAllToPCTransfering or
            // setupViewEnum.
            _allExportingVM = null;
            AllToPCiTunesView = null;
            isAllToPCComplete = false;
            GC.Collect();
        }

    }
}
