/*
 * Holds the shared state and helpers for one menu detail page. Subclasses implement the
 * per-category data operations, and the bindable properties raise change notifications for the WPF
 * view. Pause, resume and skip go through IsSuspend and IsSkip, which are copied to
 * adToiTunesManager when it is set. Worker threads block in CheckSuspendThread until ResetThread
 * releases them. StatisticalDatas caches a count and size and updates the menu item;
 * UpdateStatisticalDatas later turns that cache into StatisticalText. Members that touch controls
 * run on the UI dispatcher and do nothing when App.Current is null.
 */
using AdHttpCommLibrary.Communicate;
using AndroidTransfer.Export.GenerateFile;
using AndroidTransfer.Model;
using AndroidTransfer.Utilities;
using AndroidTransfer.Utilities.ViewCaches;
using AndroidTransfer.View;
using AndroidTransfer.View.CustomControl;
using AndroidTransfer.ViewModel.AndroidViewModel.AndroidDetailViewModel.iTunes;
using AndroidTransfer.ViewModel.ControlViewModel;
using SyncLibrary;
using System;
using System.Collections.ObjectModel;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace AndroidTransfer.ViewModel.ViewControlViewModel.MenuDetailViewModel {
	//最基础的异频类，继承ViewModelBase，可以预留功能属性和接口，方便后续拓展
	public abstract class DetailManagerBase : ViewModelBase {
		/// <summary>
		/// Subclasses implement these for their own data category. Of them, this class itself calls
		/// only SearchData, from ClearSearch.
		/// </summary>
		public abstract void AddData();
		public abstract void AddToiTunes(bool isAllExport);
		public abstract void ExportToPC(bool isAllExport);
		public abstract void ImportToDevice();
		public abstract int GetSelectCount();
		public abstract bool SearchData(string searchContent);
		public abstract void PreViewData();
		public abstract void MoveToIOSDevice(bool isAll);

		#region 线性变量
		/// <summary>
		/// Starts Collapsed. Like most setters here, it raises a notification on every assignment,
		/// even when the value is unchanged.
		/// </summary>
		private Visibility _isLineBgVisual = Visibility.Collapsed;

		public Visibility IsLineBgVisual {
			get { return _isLineBgVisual; }
			set {
				_isLineBgVisual = value;
				OnPropertyChanged("IsLineBgVisual");
			}
		}

		/// <summary>
		/// IsDropImport, DropFilePathes, IsSearchVisiable, IsDragExport and DragExportFolderPath
		/// raise no change notification, so bindings do not refresh when they are reassigned.
		/// </summary>
		private bool _isDropImport;

		public bool IsDropImport {
			get { return _isDropImport; }
			set { _isDropImport = value; }
		}

		private string[] _dropFilePathes;

		public string[] DropFilePathes {
			get { return _dropFilePathes; }
			set { _dropFilePathes = value; }
		}

		private Visibility _isSearchVisiable;

		public Visibility IsSearchVisiable {
			get { return _isSearchVisiable; }
			set { _isSearchVisiable = value; }
		}

		/// <summary>
		/// Starts Hidden. The setter keeps IsHasBorder opposite to it: Visible hides the border,
		/// while Hidden or Collapsed shows it.
		/// </summary>
		private Visibility _isHasData = Visibility.Hidden;

		public Visibility IsHasData {
			get { return _isHasData; }
			set {
				_isHasData = value;
				if (_isHasData == Visibility.Visible) {
					IsHasBorder = Visibility.Hidden;
				} else {
					IsHasBorder = Visibility.Visible;
				}
				OnPropertyChanged("IsHasData");
			}
		}

		private Visibility _isHasBorder;

		public Visibility IsHasBorder {
			get { return _isHasBorder; }
			set {
				_isHasBorder = value;
				OnPropertyChanged("IsHasBorder");
			}
		}

		private string _statisticalText = "";

		public string StatisticalText {
			get { return _statisticalText; }
			set {
				_statisticalText = value;
				this.OnPropertyChanged("StatisticalText");
			}
		}

		private string _itemName = "";

		public string ItemName {
			get { return _itemName; }
			set {
				// Unlike the other setters, an equal value is ignored and raises no notification.
				// UpdateStatisticalDatas reassigns the name on every call.
				if (value == _itemName) {
					return;
				}
				_itemName = value;
				this.OnPropertyChanged("ItemName");
			}
		}

		private bool? _isAllChecked;

		public bool? IsAllChecked {
			get { return _isAllChecked; }
			set {
				_isAllChecked = value;
				OnPropertyChanged("IsAllChecked");
			}
		}

		private ObservableCollection<ToolButtonModel> _toolButtonCollection = new ObservableCollection<ToolButtonModel>();

		public ObservableCollection<ToolButtonModel> ToolButtonCollection {
			get { return _toolButtonCollection; }
			set {
				_toolButtonCollection = value;
				OnPropertyChanged("ToolButtonCollection");
			}
		}

		private ToolBtnShowEnum _curToolBtnEnum;

		public ToolBtnShowEnum CurToolBtnEnum {
			get { return _curToolBtnEnum; }
			set {
				_curToolBtnEnum = value;
				OnPropertyChanged("CurToolBtnEnum");
			}
		}

		/// <summary>
		/// Starts unsignalled, so the first WaitOne in CheckSuspendThread blocks until ResetThread
		/// calls Set.
		/// </summary>
		public AutoResetEvent autoReset = new AutoResetEvent(false); //设置线程阻塞，使暂停时所有资源都不释放

		#region 变量
		public string SearchString = "";
		public IPod _ipod = null;
		public MenuItemModel menuItemModel;
		/// <summary>
		/// Written only by StatisticalDatas and read only by UpdateStatisticalDatas. Until
		/// StatisticalDatas runs, the count stays 0 and UpdateStatisticalDatas produces empty text.
		/// </summary>
		private int cacheItemCount = 0;
		private long cacheSize = 0;
		public long totalSize = 0;

		//导入、导出数据量
		public double copySize = 0;
		protected int successCount = 0;
		public int totalCount = 0;
		protected int currCount = 0;

		private int _loadDataCount = 0;

		public int LoadDataCount {
			get { return _loadDataCount; }
			// Only subclasses can change the count; outside code can only read it.
			protected set { _loadDataCount = value; }
		}

		#endregion 变量
		#endregion 线性变量

		#region 属性
		public ICommand AddCommand;
		/// <summary>
		/// When non-null, it receives every IsSkip, IsSuspend and ResetThread call made on this
		/// object, so one pause control drives both.
		/// </summary>
		protected AdToiTunesBase adToiTunesManager = null;

		#region 工具条属性

		private bool _toDeviceEnabled;

		public bool ToDeviceEnabled {
			get { return _toDeviceEnabled; }
			set {
				_toDeviceEnabled = value;
				OnPropertyChanged("ToDeviceEnabled");
			}
		}

		private bool _isUnfoldMenuBtn;

		public bool IsUnfoldMenuBtn {
			get { return _isUnfoldMenuBtn; }
			set {
				_isUnfoldMenuBtn = value;
				OnPropertyChanged("IsUnfoldMenuBtn");
			}
		}

		private Visibility _toItunesVisiable;

		public Visibility ToItunesVisiable {
			get { return _toItunesVisiable; }
			set {
				_toItunesVisiable = value;
				OnPropertyChanged("ToItunesVisiable");
			}
		}

		private Visibility _toDeviceVisiable;

		public Visibility ToDeviceVisiable {
			get { return _toDeviceVisiable; }
			set {
				_toDeviceVisiable = value;
				OnPropertyChanged("ToDeviceVisiable");
			}
		}

		private UserControl _loadingControl;

		public UserControl LoadingControl {
			get { return _loadingControl; }
			set {
				_loadingControl = value;
				OnPropertyChanged("LoadingControl");
			}
		}

		private UserControl _noDataTemplete;

		public UserControl NoDataTemplete {
			get { return _noDataTemplete; }
			set {
				_noDataTemplete = value;
				OnPropertyChanged("NoDataTemplete");
			}
		}

		private UserControl _noItemDataTemplete;

		public UserControl NoItemDataTemplete {
			get { return _noItemDataTemplete; }
			set {
				_noItemDataTemplete = value;
				OnPropertyChanged("NoItemDataTemplete");
			}
		}

		private Visibility _isDataLoading;

		public Visibility IsDataLoading {
			get { return _isDataLoading; }
			set {
				_isDataLoading = value;
				OnPropertyChanged("IsDataLoading");
				//添加LoadingContol 与 清除
				if (_isDataLoading == Visibility.Visible) {
					// Visible creates a LoadingControl if none exists yet. Hidden and Collapsed
					// both set it to null.
					SetLoadingControlToView(true);
				} else
					SetLoadingControlToView(false);
			}
		}

		private bool _isRefreshData;

		public bool IsRefreshData {
			get { return _isRefreshData; }
			set {
				_isRefreshData = value;
				// Setting true clears the search box and lastSearchData without re-running
				// SearchData. Setting false only stores the flag.
				if (value) {
					ClearSearch(false);
				}
			}
		}

		#endregion 工具条属性

		#region 拖拽数据
		private bool _isDragExport;

		public bool IsDragExport {
			get { return _isDragExport; }
			set { _isDragExport = value; }
		}
		#endregion 拖拽数据

		#region 数据传输
		public ImportViewModel transferVM;
        public GenerateRecoverBase exportDatas = null;
		public ImportSystemFileViewModel importSystemVM;
		public AndroidImportViewModel androidTransferVM;
		public BaseHttpCommunicate arCommunicate = null;

		public event TransferMessageHandler TransferMessageEvent;

		public event TransferFileInfoHandler TransferFileInfoEvent;

		public event TransferProgressHandler TransferProgressEvent;

		public event TransferAppProgressHandler TransferAppProgressEvent;

		public event TransferCountHandler TransferCountEvent;

		public event ImportResultHandler ImportResultEvent;

		public event OpenTransferViewHandler OpenTransferViewEvent;

		public event CloseTransferViewHandler CloseTransferViewEvent;

		private bool _isSkip = false;

		public bool IsSkip {
			get { return _isSkip; }
			set {
				_isSkip = value;
				if (adToiTunesManager != null) {
					adToiTunesManager.IsSkip = value;
				}
			}
		}

		private bool _isSuspend = false;

		public bool IsSuspend {
			get { return _isSuspend; }
			set {
				_isSuspend = value;
				if (adToiTunesManager != null) {
					adToiTunesManager.IsSuspend = value;
				}
			}
		}

		/// <summary>
		/// Releases a thread waiting in CheckSuspendThread and does the same inside
		/// adToiTunesManager. It leaves IsSuspend alone: if IsSuspend is still true, the released
		/// thread loops and waits again. To resume, call ReStartCommand before this.
		/// </summary>
		public void ResetThread() {
			if (autoReset != null) {
				autoReset.Set();
			}
			if (adToiTunesManager != null) {
				adToiTunesManager.ResetThread();
			}
		}

		/// <summary>
		/// Blocks the calling worker thread while IsSuspend is true, until ResetThread signals
		/// autoReset. Never call it on the UI thread, or the window freezes for the whole pause. An
		/// AutoResetEvent lets one waiter through and then resets. A Set with no waiter stays
		/// signalled, so the next wait returns at once and waits again while IsSuspend is set.
		/// </summary>
		public void CheckSuspendThread() {
			while (IsSuspend) {
				if (autoReset != null) {
					autoReset.WaitOne();
				}
			}
		}

		/// <summary>
		/// Suspend and BeginSet act only on exportDatas, apart from IsSuspend and autoReset, and do
		/// nothing while exportDatas is null. BeginSet clears the flag before resetting the thread,
		/// the same order as ReStartCommand followed by ResetThread.
		/// </summary>
		public void Suspend() {
			if (exportDatas != null) {
				exportDatas.IsSuspend = true;
			}
		}

		public void BeginSet() {
			if (exportDatas != null) {
				exportDatas.IsSuspend = false;
				exportDatas.ResetThread();
			}
		}

		#endregion 数据传输

		#endregion 属性
		public DetailControlViewModel detailControlVM;
		#region 函数
		#region 构造函数
		public DetailManagerBase() {
		}

		/// <summary>
		/// menuItem must not be null, because its name is read at once. ItemName is refreshed again
		/// by UpdateStatisticalDatas.
		/// </summary>
		public DetailManagerBase(MenuItemModel menuItem) {
			menuItemModel = menuItem;
			ItemName = menuItem.MenuItemName;
		}

		/// <summary>
		/// NoDataTemplete is replaced only when isAndroidDevice is true; otherwise the call changes
		/// nothing. The dispatcher call is synchronous and reads menuItemModel's category, so
		/// menuItemModel must be set by then.
		/// </summary>
		public void CreateNoDataControl(ICommand AddCommand = null, bool? IsMoveToIOS = null, MenuItemModel itemModel = null, bool isAndroidDevice = false) {
			if (App.Current != null) {
				App.Current.Dispatcher.Invoke(() => {
					if (isAndroidDevice) {
						NoDataTemplete = new NoDataControl(false, menuItemModel.ItemCategory, IsMoveToIOS, itemModel, isAndroidDevice);
					}
				});
			}
		}

		public MenuItemCategory GetItemCategoryType() {
			if (menuItemModel == null) {
				// This is the result after the parameterless constructor, which leaves
				// menuItemModel null.
				return MenuItemCategory.Other;
			} else
				return menuItemModel.ItemCategory;
		}

		#endregion 构造函数
		#region 实现基类父的接口
		/// <summary>
		///   跳过导出导入的属性
		/// </summary>
		public virtual void WriteSkipItem() { }

		/// <summary>
		/// IsSuspend is cleared before IsSkip is set, and both reach adToiTunesManager. No
		/// ResetThread happens here, so a thread already blocked in WaitOne stays blocked until
		/// ResetThread is called.
		/// </summary>
		public virtual void SkipCommand() {
			IsSuspend = false;
			IsSkip = true;
		}

		public virtual void PauseCommand() {
			// Worker threads pause only the next time they call CheckSuspendThread; work between
			// checks goes on.
			IsSuspend = true;
		}

		public virtual void ReStartCommand() {
			IsSuspend = false;
		}
		#endregion

		#region 公用函数

		/// <summary>
		///   添加Object数据
		/// </summary>
		public virtual void AddObjectData() {
		}

		/// <summary>
		/// The totalSize parameter hides the field of the same name, so only cacheSize receives it.
		/// The cache keeps the original itemCount even when CountNumber is forced to 0 below. For
		/// example, 5 items on a non-official item keep the count 5 and show it. A count of 0, or
		/// IsOfficialShow with any count, resets the count to 0 and picks one title: locked if the
		/// iCloud mark is Visible, else not-official, else no-data with selection cleared.
		/// </summary>
		public void StatisticalDatas(int itemCount, long totalSize) {
			cacheSize = totalSize;
			cacheItemCount = itemCount;

			menuItemModel.CountNumber = itemCount;
			
			
			if(!menuItemModel.IsOfficialShow&&menuItemModel.CountNumber>0)
			{
				menuItemModel.CountVisibiliy = Visibility.Visible;
            }
			else
			{
				menuItemModel.CountNumber = 0;
				if (menuItemModel.IcloudVisibiliy == Visibility.Visible)
				{
					menuItemModel.itemMennCountTitleKey = "AM_IOS_Locked";
					menuItemModel.ItemMenuCountTitle = LanguageResManager.GetResourceValue("AM_IOS_Locked");
				}
				else if (menuItemModel.IsOfficialShow)
				{
					menuItemModel.itemMennCountTitleKey = "DM_Connect_Menu_Tips_NotOffical";
					menuItemModel.ItemMenuCountTitle = LanguageResManager
						.GetResourceValue("DM_Connect_Menu_Tips_NotOffical");
					menuItemModel.NoDataBrush = LanguageResManager.GetBrushValue("DM_MenuBtn_Count_Des_Fg");
				}
				else
				{
					menuItemModel.IsSelected = false;
					menuItemModel.itemMennCountTitleKey = "DM_Connect_Nodata";
					menuItemModel.ItemMenuCountTitle = LanguageResManager.GetResourceValue("DM_Connect_Nodata");	
				}
			}
		}

		public void SetDetailToolsBtnEnable(bool isEnable) {
			if (App.Current == null) {
				return;
			}
			App.Current.Dispatcher.Invoke(() => {
				UserControl content1 = CacheControlManger.getInstence().GetContentControl(ControlViewEnum.DeviceView, menuItemModel.SerialNo);
				if (content1 != null) {
					if ((content1.DataContext is DeviceViewModel deviceVM) && deviceVM.detailManagerVM != null) {
						_ = deviceVM.detailManagerVM.CurrMenuItem;
					}
				}
			});
		}

		/// <summary>
		///   根据当前数据量及大小设置统计信息
		/// </summary>
		public void UpdateStatisticalDatas() {
			// Picks one of four formats by count and size. With 3 items and a size above 0, the
			// plural items-and-size text gets 3 and the size string. With 1 item and size 0, the
			// singular count-only text gets 1. A count of 0 or below clears the text.
			ItemName = menuItemModel.MenuItemName;
			if (cacheItemCount <= 0) {
				StatisticalText = "";
			} else {
				string statisticalstr = "";
				if (cacheSize > 0) {
					if (cacheItemCount > 1) {
						statisticalstr = LanguageResManager.GetResourceValue("MSG_COM_Items_Tips");
					} else {
						statisticalstr = LanguageResManager.GetResourceValue("MSG_COM_Item_Tips");
					}
					string size = ToolsHelperView.GetFileSizeString(cacheSize, 2, true);
					StatisticalText = string.Format(statisticalstr, cacheItemCount, size);
				} else {
					if (cacheItemCount > 1) {
						statisticalstr = LanguageResManager.GetResourceValue("MSG_COM_Items_Count_Tips");
					} else {
						statisticalstr = LanguageResManager.GetResourceValue("MSG_COM_Item_Count_Tips");
					}

					StatisticalText = string.Format(statisticalstr, cacheItemCount);
				}
			}
		}

		/// <summary>
		/// Ignores the cached values. Counts of 1, 0 or below use the singular text, whereas
		/// UpdateStatisticalDatas blanks the text for 0.
		/// </summary>
		public void StatisticalCount(int itemCount) {
			string statisticalstr = "";
			if (itemCount > 1) {
				statisticalstr = LanguageResManager.GetResourceValue("MSG_COM_Items_Count_Tips");
			} else {
				statisticalstr = LanguageResManager.GetResourceValue("MSG_COM_Item_Count_Tips");
			}

			StatisticalText = string.Format(statisticalstr, itemCount);
		}

		private void SetLoadingControlToView(bool isLoaded) {
			if (App.Current == null) {
				return;
			}
			// Invoke blocks the caller until the dispatcher has run the lambda. An existing
			// LoadingControl is kept rather than replaced.
			App.Current.Dispatcher.Invoke(() => {
				if (isLoaded) {
					if (LoadingControl == null) {
						LoadingControl = new LoadingControl();
					}
				} else {
					LoadingControl = null;
				}
			});
		}

		/// <summary>
		/// Animates ProgressScale on a background thread that will not keep the process alive.
		/// Until IsLoadComplete is set, it adds 0.02 every 120 ms and caps the value at 0.5; from 0
		/// that takes about 25 steps, roughly 3 s. After that it adds 0.05 per step until the value
		/// reaches 1; from 0.5 that is about ten steps, 1.2 s. ProgressScale is written from this
		/// thread, not the UI thread.
		/// </summary>
		public void UpdateLoadDataProgress() {
			Thread progressThread = new Thread(() => {
				while (!menuItemModel.IsLoadComplete) {
					menuItemModel.ProgressScale = menuItemModel.ProgressScale + 0.02;
					Thread.Sleep(120);
					if (menuItemModel.ProgressScale > 0.5) {
						menuItemModel.ProgressScale = 0.5;
					}
				}
				while (true) {
					if (menuItemModel.ProgressScale >= 1) {
						break;
					}
					menuItemModel.ProgressScale += 0.05;
					Thread.Sleep(120);
				}
			});
			progressThread.Name = "LoadProgressThread";
			progressThread.IsBackground = true;
			progressThread.Start();
		}

		public void LoadComplete() {
			// Setting IsLoadComplete lets the UpdateLoadDataProgress thread move to its final
			// phase. A positive count shows, enables and selects the item. Otherwise the item is
			// deselected and its count hidden. With no iCloud mark, the button is disabled,
			// IsHasData is cleared and only the title key changes. With the mark Visible, the
			// locked title is set and the button stays enabled.
			menuItemModel.IsLoadComplete = true;
			if (menuItemModel.CountNumber > 0) {
				menuItemModel.CountVisibiliy = Visibility.Visible;
				menuItemModel.IsBtnEnabled = true;
				menuItemModel.IsSelected = true;
				return;
			} else if (menuItemModel.IcloudVisibiliy != Visibility.Visible) {
				menuItemModel.itemMennCountTitleKey = "DM_Connect_Nodata";
				menuItemModel.IsBtnEnabled = false;
				menuItemModel.IsHasData = false;
			} else {
				menuItemModel.itemMennCountTitleKey = "AM_IOS_Locked";
				menuItemModel.ItemMenuCountTitle = LanguageResManager.GetResourceValue("AM_IOS_Locked");
				menuItemModel.IsBtnEnabled = true;
			}
			menuItemModel.IsSelected = false;
			menuItemModel.CountVisibiliy = Visibility.Collapsed;
		}

		#endregion 公用函数
		#region 事件回调处理
		public string currTransfer = "";
		public string lastSearchData = "";//记录搜索数据，用于对比数据是否修改

		/// <summary>
		///   触发传输设备消息事件
		/// </summary>
		/// <param name="message">传递的信息</param>
		public void OnTransferMessageEvent(string message) {
			// Each On... method raises its event only when a handler is attached, and runs the
			// handlers on the caller's thread. With no handler the call does nothing.
			if (TransferMessageEvent != null) {
				TransferMessageEvent(message);
			}
		}
		/// <summary>
		/// Set by OnTransferFileInfoEvent so that OnConvertFileInfoEvent can add a percentage to
		/// the current file. It is null before the first file. For example, file a.mp4 and process
		/// 40 give a.mp4 followed by the formatted resource text for 40% in parentheses.
		/// </summary>
		private string currentFileName = null;
		/// <summary>
		///   触发转换文件进度事件
		/// </summary>
		/// <param name="process">进度</param>
		public void OnConvertFileInfoEvent(short process) {
			if (TransferFileInfoEvent != null) {
				TransferFileInfoEvent(currentFileName + "(" + string.Format(LanguageResManager.GetResourceValue("ImportSync_id_13"), process + "%") + ")");
			}
		}

		/// <summary>
		///   触发传输数据显示事件
		/// </summary>
		/// <param name="fileName">传递的信息</param>
		public void OnTransferFileInfoEvent(string fileName) {
			currentFileName = fileName;
			if (TransferFileInfoEvent != null) {
				TransferFileInfoEvent(fileName);
			}
		}

		/// <summary>
		///   触发传输进度通知事件
		/// </summary>
		/// <param name="progresss">进度</param>
		public void OnTransferProgressEvent(double progresss) {
			if (TransferProgressEvent != null) {
				TransferProgressEvent(progresss);
			}
		}

		/// <summary>
		///   触发传输进度通知事件
		/// </summary>
		/// <param name="progress">进度</param>
		public void OnTransferAppProgressEvent(double progress, int currentPro, int totalPro) {
			if (TransferAppProgressEvent != null) {
				TransferAppProgressEvent(progress, currentPro, totalPro);
			}
		}

		/// <summary>
		///   触发传输数量变化通知事件
		/// </summary>
		/// <param name="success">成功数量</param>
		/// <param name="transferCount">传输总数量</param>
		public void OnTransferCountEvent(int success, int transferCount) {
			if (TransferCountEvent != null) {
				TransferCountEvent(success, transferCount);
			}
		}

		/// <summary>
		///   触发数据传输结果通知事件
		/// </summary>
		/// <param name="isSuccess">是否成功</param>
		public void OnImportResultEvent(bool isSuccess, int successCount) {
			if (ImportResultEvent != null) {
				ImportResultEvent(isSuccess, successCount);
			}
		}

		/// <summary>
		///   触发打开数据传输界面通知事件
		/// </summary>
		/// <param name="userControl"></param>
		public void OnOpenTransferViewEvent(UserControl userControl) {
			if (OpenTransferViewEvent != null) {
				OpenTransferViewEvent(userControl);
			}
		}

		/// <summary>
		///   触发关闭数据传输界面通知事件
		/// </summary>
		public void OnCloseTransferViewEvent() {
			if (CloseTransferViewEvent != null) {
				CloseTransferViewEvent();
			}
		}

		#endregion 事件回调处理
		#region 数据初始化

		/// <summary>
		///   恢复初始化(添加备份，传输ViewModel需要实现初始化)
		/// </summary>
		public void RecoveryInitStatus() {
			// Clearing IsSkip and IsSuspend also clears them in adToiTunesManager. ResetThread is
			// not called, so a thread blocked in CheckSuspendThread stays blocked. arCommunicate
			// is disposed but keeps its reference, as do importSystemVM and adToiTunesManager.
			// GC.Collect then forces a full collection after the other references are dropped.
			IsSkip = false;
			IsSuspend = false;
			transferVM = null;
			androidTransferVM = null;
			exportDatas = null;
            if (arCommunicate != null)
            {
				arCommunicate.DisposeAndroidCommunicate();
			}
			GC.Collect();
		}


		/// <summary>
		/// Runs synchronously on the dispatcher. With isDelete true, the subclass SearchData runs
		/// with empty text inside that call. With false, only lastSearchData is reset. If
		/// ARBaseView is null, the search box is left as it is.
		/// </summary>
		public void ClearSearch(bool isDelete) {
			if (App.Current != null) {
				App.Current.Dispatcher.Invoke(() => {
					ProgramCaches.getInstence().ARBaseView?.btn_Search.ClearText(false);
					if (isDelete) {
						SearchData("");
					} else {
						lastSearchData = "";
					}
				});
			}

		}
		#endregion
		#endregion 函数
		#region 事件委托

		public string DragExportFolderPath {
			get { return _dragExportFolderPath; }
			set { _dragExportFolderPath = value; }
		}
		

		//数据传输消息，如传输文件名等
		public delegate void TransferMessageHandler(string Message);

		//数据文件传输信息，如传输文件名等
		public delegate void TransferFileInfoHandler(string FileName);

		//数据传输进度
		public delegate void TransferProgressHandler(double Progress);

		#region app传输更新进度条

		/// <summary>
		/// Receives the progress value together with the current and total item numbers that
		/// OnTransferAppProgressEvent passes through.
		/// </summary>
		public delegate void TransferAppProgressHandler(double progress, int currentPro, int totalPro);

		#endregion app传输更新进度条

		//数据传输数量更新
		public delegate void TransferCountHandler(int success, int transferCount);

		//数据导入成功与否通知
		public delegate void ImportResultHandler(bool isImportSuccess, int SuccessCount);

		//打开传输进度界面
		public delegate void OpenTransferViewHandler(UserControl userControl);

		//关掉传输进度界面
		public delegate void CloseTransferViewHandler();

		#endregion 事件委托
		#region 预变量
		public bool isCreateFloderSuccess = true;
		/// <summary>
		/// Starts empty and is changed only through DragExportFolderPath.
		/// </summary>
		private string _dragExportFolderPath = string.Empty;
		#endregion
	}
}
