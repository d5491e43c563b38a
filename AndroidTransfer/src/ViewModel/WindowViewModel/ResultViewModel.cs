/*
 * Builds the transfer result summary on a background thread from ResultDataManager's shared
 * collections. It produces the counts, a title picked by whether anything was skipped or failed,
 * and one entry per failed or skipped file with a localized status. IsDataLoading drives a
 * LoadingControl: both constructors set it to Visible, and the worker sets it to Collapsed when
 * done. Every change to the collections and to the loading control goes through the WPF
 * dispatcher. InitResultDataInfo is the entry point that starts the work.
 */
using AndroidTransfer.Transfer;
using AndroidTransfer.Utilities;
using AndroidTransfer.View.CustomControl;
using AndroidTransfer.View.WindowView;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Controls;
using System.Threading;
using System.Windows;
using ToolsHelper;
using ToolsHelper.Tool;
using ToolsHelper.Model;
using ToolsHelper.ResultData;

namespace AndroidTransfer.ViewModel.WindowViewModel
{
    /// <summary>
    /// Transfer result window view model.
    /// </summary>
    public class ResultViewModel : ViewModelBase
    {
        public ResultWindow resultWin;
        ResultDetailViewModel resultDetailVM;
        /// <summary>
        /// resultType stays Other. Setting IsDataLoading here already creates the loading control
        /// through the dispatcher when an Application exists.
        /// </summary>
        public ResultViewModel()
        {
            this.IsDataLoading = Visibility.Visible;
        }
        public ResultViewModel(ResultEnum resultEnum)
        {
            this.resultType = resultEnum;
            this.IsDataLoading = Visibility.Visible;
        }

        /// <summary>
        /// 标题文字
        /// </summary>
        private TextBlock _title;
        public TextBlock Title
        {
            get { return _title; }
            set
            {
                _title = value;
                this.OnPropertyChanged("Title");
            }
        }

        /// <summary>
        /// 详情文字
        /// </summary>
        private TextBlock _detail;
        public TextBlock Detail
        {
            get { return _detail; }
            set
            {
                _detail = value;
                this.OnPropertyChanged("Detail");
            }
        }

        /// <summary>
        /// 实际描述
        /// </summary>
        public string FreeRemark
        {
            get { return _freeRemark; }
            set
            {
                _freeRemark = value;
                this.OnPropertyChanged("FreeRemark");
            }
        }

        /// <summary>
        /// 跳过文件的数量
        /// </summary>
        private string _allSkippedCount;
        public string AllSkippedCount
        {
            get { return _allSkippedCount; }
            set
            {
                _allSkippedCount = value;
                this.OnPropertyChanged("AllSkippedCount");
            }
        }

        /// <summary>
        /// 是否加载数据
        /// </summary>
        private Visibility _isDataLoading = Visibility.Collapsed;
        /// <summary>
        /// Any value other than Visible, Hidden included, removes the loading control.
        /// </summary>
        public Visibility IsDataLoading
        {
            get
            {
                return _isDataLoading;
            }
            set
            {
                _isDataLoading = value;
                this.OnPropertyChanged("IsDataLoading");

                if (_isDataLoading == Visibility.Visible)
                {
                    SetLoadingControlToView(true);
                }
                else
                {
                    SetLoadingControlToView(false);
                }
            }
        }

        /// <summary>
        /// 加载控件
        /// </summary>
        private UserControl _loadingControl;
        public UserControl LoadingControl
        {
            get { return _loadingControl; }
            set
            {
                _loadingControl = value;
                this.OnPropertyChanged("LoadingControl");
            }
        }
        /// <summary>
        /// 传输结果集合
        /// </summary>
        private ObservableCollection<ResultDetailViewModel> _resultCollection = new ObservableCollection<ResultDetailViewModel>();
        /// <summary>
        /// Each InitResultDataInfo run adds a single summary entry here.
        /// </summary>
        public ObservableCollection<ResultDetailViewModel> ResultCollection
        {
            get
            {
                return _resultCollection;
            }
            set
            {
                _resultCollection = value;
                this.OnPropertyChanged("TransCountCollection");
            }
        }

        /// <summary>
        /// 期间所有被跳过的文件
        /// </summary>
        private ObservableCollection<ResultItemInfoViewModel> _allSkippedItems = new ObservableCollection<ResultItemInfoViewModel>();
        /// <summary>
        /// Failed files come first, then skipped ones, in the order ResultDataManager holds them.
        /// </summary>
        public ObservableCollection<ResultItemInfoViewModel> AllSkippedItems
        {
            get
            {
                return _allSkippedItems;
            }
            set
            {
                _allSkippedItems = value;
                this.OnPropertyChanged("AllSkippedItems");
            }
        }

        /// <summary>
        /// Set by InitResultDataInfo to the localized title chosen from the skip count.
        /// </summary>
        string _titleHeader = "";
        string _detailHeader = "";
        string _freeRemark = "";

        private ResultEnum resultType = ResultEnum.Other;

        /// <summary>
        /// Clears the summary on the calling thread, then starts a named worker that builds the
        /// result and finally hides the loading control.
        /// </summary>
        public void InitResultDataInfo()
        {
            ResultCollection.Clear();
            Thread thrad = new Thread(() =>
            {
                // Runs on the worker thread and blocks on one dispatcher call per failed or
                // skipped file.
                ResultDetailViewModel resultDetailVM = CreateTransferResult();
                // With no Application the worker exits early and IsDataLoading is never set to
                // Collapsed.
                if (Application.Current == null)
                {
                    return;
                }
                Application.Current.Dispatcher.Invoke(() =>
                {
                    // TransferSkipedCount includes failures, so any failed or skipped file selects
                    // ResultWindow_result_3, and a clean run selects ResultWindow_result_4.
                    if (resultDetailVM.TransferSkipedCount > 0)
                    {
                        _titleHeader = LanguageResManager.GetResourceValue("ResultWindow_result_3");
                    }
                    else
                    {
                        _titleHeader = LanguageResManager.GetResourceValue("ResultWindow_result_4");
                    }
                    ResultCollection.Add(resultDetailVM);
                });

                // Set from the worker thread; the setter marshals the removal of the loading
                // control through the dispatcher.
                IsDataLoading = Visibility.Collapsed;
            })
            {
                Name = "ResultThread"
            };

            thrad.Start();         //启动线程
        }

        /// <summary>
        /// 构建传输结果对象
        /// </summary>
        /// <returns></returns>
        private ResultDetailViewModel CreateTransferResult()
        {
            // Example: TotalCount 10 with 2 skipped and 1 failed gives 3 skipped and 7
            // transferred.
            ResultDetailViewModel detailModel = new ResultDetailViewModel();
            ResultDataManager manager = ResultDataManager.getInstence();
            detailModel.TransferSkipedCount = manager.SkipCollection.Count + manager.FailedCollection.Count;
            // A TotalCount of 0 pins the transferred count to 0 instead of letting leftover skip
            // or fail entries push it below zero.
            if (manager.TotalCount == 0)
            {
                detailModel.TransferedCount = 0;
            }
            else
            {
                detailModel.TransferedCount = manager.TotalCount - detailModel.TransferSkipedCount; //总数 - 跳过文件的数量
            }
            List<ResultModel> failedAndSkip = new List<ResultModel>();
            failedAndSkip.AddRange(manager.FailedCollection);
            failedAndSkip.AddRange(manager.SkipCollection);
            foreach (ResultModel model in failedAndSkip)
            {
                ResultItemInfoViewModel resultItem = new ResultItemInfoViewModel();
                // The file's ResultMessage serves both as the shown name and as the format
                // argument below.
                resultItem.ItemName = model.ResultMessage;
                // "0", "-1" and "-2" are status codes; any other Reason is used as a resource key.
                if (model.Reason != "0" && model.Reason != "-1" && model.Reason != "-2") //未知错误或已失败
                {
                    string resultMessage = LanguageResManager.GetResourceValue(model.Reason);
                    // An unknown key, or one whose resource text is empty, falls back to
                    // ResultWindow_result_2, since Reason cannot be "-1" in this branch.
                    if (string.IsNullOrEmpty(resultMessage))
                    {
                        resultItem.Status = model.Reason == "-1" ? LanguageResManager.GetResourceValue("ResultWindow_result_1") : LanguageResManager.GetResourceValue("ResultWindow_result_2");
                    }
                    else
                    {
                        // For these three keys, a {0} placeholder in the resource text is replaced
                        // by the file's ResultMessage. If formatting throws, the raw resource text
                        // is used.
                        switch (model.Reason)
                        {
                            case "Ex_Op_NotAllowed_File_Invalided":
                            case "Ex_OutOfDiskSpace":
                            case "MSG_TranResult_Skiped_Existed":
                                try
                                {
                                    resultItem.Status = string.Format(resultMessage, model.ResultMessage);
                                }
                                catch
                                {
                                    resultItem.Status = resultMessage;
                                }
                                break;
                            default:
                                resultItem.Status = resultMessage;
                                break;
                        }
                    }
                }
                else
                {
                    // "-1" maps to ResultWindow_result_1, while "0" and "-2" map to
                    // ResultWindow_result_2.
                    resultItem.Status = model.Reason == "-1" ? LanguageResManager.GetResourceValue("ResultWindow_result_1") : LanguageResManager.GetResourceValue("ResultWindow_result_2");
                }

                // If the application is gone, adding stops, and the skipped count reflects only
                // the items already added.
                if (Application.Current == null)
                {
                    break;
                }
                Application.Current.Dispatcher.Invoke(() =>
                {
                    AllSkippedItems.Add(resultItem);
                });
            }
            // The count is joined directly to the localized Messsage_items text with no separator
            // added, for example 3 followed by that text.
            AllSkippedCount = AllSkippedItems.Count + LanguageResManager.GetResourceValue("Messsage_items");
            return detailModel;
        }

        /// <summary>
        /// 设置加载进度条或删除进度条
        /// </summary>
        /// <param name="isLoaded"></param>
        private void SetLoadingControlToView(bool isLoaded)
        {
            // Without an Application the loading control is left as it is.
            if (Application.Current == null)
            {
                return;
            }
            Application.Current.Dispatcher.Invoke(() =>
            {
                if (isLoaded)
                {
                    // An existing control is reused, so setting Visible again does not replace it.
                    if (LoadingControl == null)
                    {
                        LoadingControl = new LoadingControl();
                    }
                }
                else
                {
                    // Setting null removes the loading control from the bound view.
                    LoadingControl = null;
                }
            });
        }
    }
}
