/*
 * Keeps per-key caches of page UserControls and their DetailManagerBase view models, so a page can
 * be fetched again instead of being rebuilt, alongside a serial number and page number held for
 * the caller. Lookups by key return null on a miss and record the requested key in PageKeyName
 * whether or not they hit. The setters add or overwrite by key and log instead of throwing on
 * failure. Clearing empties only the control cache, while view models are removed one key at a
 * time.
 */
using System;
using System.Collections.Generic;
using System.Windows.Controls;
using AndroidTransfer.ViewModel.ViewControlViewModel.MenuDetailViewModel;
using ToolsHelper.SysLog;

namespace AndroidTransfer.Model
{
    public class CachePageModel
    {
        private String _serialNo = "";
        /// <summary>
        /// Controls and view models live in separate dictionaries, so a key stored in one need not
        /// exist in the other; each has its own set and get path.
        /// </summary>
        private Dictionary<String, UserControl> _pageControlDict = new Dictionary<String, UserControl>();
        private Dictionary<String, DetailManagerBase> _pageViewModelDict = new Dictionary<String, DetailManagerBase>();
        /// <summary>
        /// Holds the last key passed to GetPageControl or GetPageViewModel, hit or miss; nothing in
        /// this class resets it.
        /// </summary>
        private String _pageKeyName = "";

        public int PageNum { get => _pageNum; set => _pageNum = value; }
        public String SerialNo { get => _serialNo; set => _serialNo = value; }

        public Dictionary<String, UserControl> PageControlDict { get => _pageControlDict; set => _pageControlDict = value; }

        public Dictionary<String, DetailManagerBase> PageViewModelDict { get => _pageViewModelDict; set => _pageViewModelDict = value; }

        public string PageKeyName { get => _pageKeyName; set => _pageKeyName = value; }
        private int _pageNum;

        /// <summary>
        /// 获取页面UserControl
        /// </summary>
        /// <param name="keyName"></param>
        /// <returns></returns>
        public UserControl GetPageControl(String keyName)
        {
            // This is set before the lookup, so a miss still changes PageKeyName.
            PageKeyName = keyName;
            if (PageControlDict.ContainsKey(keyName))
            {
                return PageControlDict[keyName];
            }
            return null;
        }

        /// <summary>
        /// 添加页面UserControl
        /// </summary>
        /// <param name="keyName"></param>
        /// <param name="userControl"></param>
        public void SetPageUserControl(String keyName, UserControl userControl)
        {
            try
            {
                // Add is used for a new key and the indexer for an existing one, so the net effect
                // is an upsert: a second call with the same key replaces the first control.
                if (!PageControlDict.ContainsKey(keyName))
                {
                    PageControlDict.Add(keyName, userControl);
                }
                else
                {
                    PageControlDict[keyName] = userControl;
                }
            }
            catch (Exception ex)
            {
                // A null key makes the dictionary throw; this is caught and only logged, so the
                // caller gets no sign that nothing was stored.
                LogMessager.WriteInfo("Set Page Control Exception." + ex.Message);
            }
        }

        /// <summary>
        /// 清空缓存页面
        /// </summary>
        public void CleanCachePageDict()
        {
            // Only the controls are dropped. PageViewModelDict keeps its entries, so
            // GetPageViewModel can still return a view model for a page whose control has to be
            // rebuilt.
            if (PageControlDict.Count > 0)
            {
                PageControlDict.Clear();
            }
        }
        /// <summary>
        /// 添加页面ViewModel
        /// </summary>
        /// <param name="keyName"></param>
        /// <param name="detailVMBase"></param>
        public void SetPageUserViewModel(String keyName, DetailManagerBase detailVMBase)
        {
            try
            {
                // This is the same upsert as SetPageUserControl: an existing key is overwritten,
                // and failures are logged, not thrown.
                if (!PageViewModelDict.ContainsKey(keyName))
                {
                    PageViewModelDict.Add(keyName, detailVMBase);
                }
                else
                {
                    PageViewModelDict[keyName] = detailVMBase;
                }
            }
            catch (Exception ex)
            {
                LogMessager.WriteInfo("Set Page ViewModel Exception." + ex.Message);
            }
        }

        /// <summary>
        /// 获取页面ViewModel
        /// </summary>
        /// <param name="keyName"></param>
        /// <returns></returns>
        public DetailManagerBase GetPageViewModel(String keyName)
        {
            // As in GetPageControl, the key is recorded before the lookup, so misses also update
            // PageKeyName.
            PageKeyName = keyName;
            if (PageViewModelDict.ContainsKey(keyName))
            {
                return PageViewModelDict[keyName];
            }
            return null;
        }
        /// <summary>
        /// 移除页面ViewModel
        /// </summary>
        /// <param name="keyName"></param>
        public void RemovePageViewModel(String keyName)
        {
            // Removing a key that is not present does nothing.
            if (PageViewModelDict.ContainsKey(keyName))
            {
                PageViewModelDict.Remove(keyName);
            }
        }
    }
}
