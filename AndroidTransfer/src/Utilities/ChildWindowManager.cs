/*
 * Shows user controls in modal ChildBaseWindow dialogs. Most requests go through one shared static
 * base window. OpenChildWindow wraps the content in a ChildWindowModel and shows it at once if the
 * base window is free. If the base window is already showing, it queues the model in controlList
 * instead. When the base window closes, BaseWindow_Closed does one of two things: it restores the
 * most recently hidden window, or it builds a fresh base window and opens the next queued model.
 * GetInstance must run before other calls, because it is what creates the base window.
 * ChildWindowModel carries the content, tag and host window, and raises its closing events at most
 * once.
 */
using AndroidTransfer.View.WindowView.NewWindow;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace AndroidTransfer.Utilities
{
    public class ChildWindowManager
    {
        /// <summary>
        /// Only GetInstance locks on this object; the other members touch the shared lists and
        /// window without locking.
        /// </summary>
        public static object lockObj = new object();

        public static ChildWindowManager childWindowManager;

        /// <summary>
        /// The single reusable dialog host. It is replaced whenever it closes or is hidden.
        /// </summary>
        static ChildBaseWindow baseWindow;

        /// <summary>
        /// Records the model most recently opened; it is cleared when a close leaves nothing
        /// queued.
        /// </summary>
        ChildWindowModel currentChildWindowModel;

        /// <summary>
        /// Holds models that were opened while the base window was busy. Entries already shown
        /// (IsLoaded true) stay here until the next base window close removes them.
        /// </summary>
        List<ChildWindowModel> controlList = new List<ChildWindowModel>();

        /// <summary>
        /// Hidden windows are inserted at index 0, so both restore paths take the most recently
        /// hidden window first.
        /// </summary>
        List<ChildBaseWindow> hideWindowList = new List<ChildBaseWindow>();

        public static ChildWindowManager GetInstance()
        {
            lock (lockObj)
            {
                if (childWindowManager == null)
                {
                    childWindowManager = new ChildWindowManager();
                }
                // The window is rebuilt whenever it is null, not only on first use. Without
                // Application.Current, CreateWindow does nothing and it stays null.
                if (baseWindow == null)//基础窗体对象
                {
                    childWindowManager.CreateWindow();
                }
                return childWindowManager;
            }
        }

        /// <summary>
        /// Creates the window synchronously on the UI thread through Dispatcher.Invoke. The Closed
        /// handler is attached through the static instance, so childWindowManager must already be
        /// assigned.
        /// </summary>
        void CreateWindow()
        {
            if (System.Windows.Application.Current != null)
            {
                System.Windows.Application.Current.Dispatcher.Invoke(() => {

                    baseWindow = new ChildBaseWindow() { ResizeMode = ResizeMode.NoResize, ShowInTaskbar = false };
                    baseWindow.Closed += childWindowManager.BaseWindow_Closed;

                });
            }
        }

        void BaseWindow_Closed(object sender, EventArgs e)
        {
            // Ignores windows that are no longer the current base window, such as a hidden window
            // closed while another window holds the base role.
            if (sender != baseWindow)
            {
                return;
            }
            if (hideWindowList.Count > 0)
            {
                // Restores the newest hidden window as the base. ShowDialog blocks inside this
                // handler until that window closes.
                baseWindow = hideWindowList[0];
                hideWindowList.RemoveAt(0);
                baseWindow.ShowDialog();
            }
            else
            {
                CreateWindow();
                if (controlList.Count == 0)
                {
                    currentChildWindowModel = null;
                    return;
                }
                // Example: with [A shown, B, C], A is removed and i is stepped back to 0. B is
                // then opened and the method returns. B stays listed until the next close removes
                // it, and then C opens.
                for (int i = 0; i < controlList.Count; i++)
                {
                    if (controlList[i].IsLoaded == true)
                    {
                        controlList.RemoveAt(i);
                        i--;
                    }
                    else
                    {
                        OpenChildWindow(controlList[i], true);
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// 打开子窗体
        /// </summary>
        /// <param name="userControl"></param>
        /// <param name="isSetTitle"></param>
        public void OpenChildWindow(object userControl, bool isSetTitle = true)
        {
            // Accepts a UserControl, whose Tag becomes WindowTag, or a ready ChildWindowModel; any
            // other value is ignored.
            if (userControl != null)
            {
                ChildWindowModel windowModel = null;
                if (userControl is UserControl)
                {
                    windowModel = new ChildWindowModel()
                    {
                        ContentControl = userControl as UserControl,
                        WindowTag = (userControl as UserControl).Tag?.ToString(),
                    };
                }
                else if (userControl is ChildWindowModel)
                {
                    windowModel = userControl as ChildWindowModel;
                }
                if (windowModel != null)
                {
                    currentChildWindowModel = windowModel;
                    // A busy base window means the model is only queued, and this call returns
                    // without blocking. Otherwise it shows the model now and blocks in ShowDialog.
                    if (baseWindow.IsLoaded)
                    {
                        controlList.Add(windowModel);
                    }
                    else
                    {
                        // Marking the model as shown is what lets BaseWindow_Closed drop it from
                        // controlList later.
                        windowModel.IsLoaded = true;
                        baseWindow.Width = windowModel.ContentControl.Width;
                        baseWindow.Height = windowModel.ContentControl.Height;

                        var mainWindow = ProgramCaches.getInstence().MainWindowObject;
                        if (mainWindow != null)
                        {
                            baseWindow.Owner = mainWindow;
                            baseWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                        }
                        else
                        {
                            baseWindow.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                        }
                        if (!string.IsNullOrEmpty(windowModel.WindowTag))
                        {
                            baseWindow.Tag = windowModel.WindowTag;
                        }
                        windowModel.BaswWindow = baseWindow;
                        baseWindow.ControlContent = windowModel.ContentControl;
                        // Keeps the window fitted to the content, adding 30 to the height. For
                        // example, an actual height of 400 gives a 430 window. The first size uses
                        // Width and Height without the 30.
                        windowModel.ContentControl.SizeChanged += (a, b) => {

                            baseWindow.Width = windowModel.ContentControl.ActualWidth;
                            baseWindow.Height = windowModel.ContentControl.ActualHeight + 30;
                        };

                        if (isSetTitle)
                        {
                            baseWindow.SetWindowTitle();
                        }
                        baseWindow.ShowDialog();
                        // A window that was moved to hideWindowList is left without its closing
                        // events, so they are not raised while it is only hidden.
                        if (hideWindowList.Contains(windowModel.BaswWindow))
                        {
                            return;
                        }
                        // Passing true keeps both calls from re-entering CloseChildWindow. Because
                        // isEventActioned is shared, only WindowClosedEvent fires if both events
                        // have subscribers.
                        windowModel.OnWindowClosedEvent(false, true);
                        windowModel.OnWindowClosedEvent1(false, true);
                    }
                }
            }
        }

        /// <summary>
        /// 关闭子窗体
        /// </summary>
        /// <param name="tag"></param>
        public void CloseChildWindow(string tag = "")
        {
            // An empty tag closes the base window. A tag matching the base window's Tag also
            // closes it. Otherwise the first queued model with that tag is removed so it is never
            // shown. Hidden windows are not affected.
            if (System.Windows.Application.Current != null)
            {
                System.Windows.Application.Current.Dispatcher.Invoke(() => {

                    if (baseWindow != null)
                    {
                        if (string.IsNullOrEmpty(tag))//如果无参数
                        {
                            baseWindow.Close();
                        }
                        else//如果有参数
                        {
                            if (baseWindow.Tag?.ToString().Equals(tag) == true)
                            {
                                baseWindow.Close();
                            }
                            else
                            {
                                var dd = controlList.FirstOrDefault(p => p.WindowTag == tag);
                                if (dd != null)
                                {
                                    controlList.Remove(dd);
                                }
                            }
                        }
                    }

                });
            }
        }

        /// <summary>
        /// 隐藏当前子窗口
        /// </summary>
        public void HideChildWindow()
        {
            if (System.Windows.Application.Current != null)
            {
                System.Windows.Application.Current.Dispatcher.Invoke(() => {

                    // Only a window that is showing is hidden. A fresh base window is created
                    // right away so later OpenChildWindow calls show at once instead of queueing.
                    if (baseWindow != null && baseWindow.IsLoaded)
                    {
                        hideWindowList.Insert(0, baseWindow);
                        baseWindow.Hide();

                        CreateWindow();
                    }

                });
            }
        }

        /// <summary>
        /// 显示隐藏的窗口
        /// </summary>
        public void ShowHideWindow(Action LoadedEvent = null)
        {
            FunctionInvoke.InvokeByMainThread(() => {

                if (hideWindowList.Count > 0)
                {

                    // The restored window becomes the base only if the current base is not
                    // showing; otherwise it is shown as an extra dialog whose close
                    // BaseWindow_Closed ignores.
                    var hiddenWindow = hideWindowList[0];
                    hideWindowList.RemoveAt(0);
                    if (baseWindow == null || !baseWindow.IsLoaded)
                    {
                        baseWindow = hiddenWindow;
                    }

                    // LoadedEvent is scheduled before ShowDialog, which blocks this call until the
                    // restored window closes.
                    FunctionInvoke.InvokeByTaskFactory(() => {

                        FunctionInvoke.InvokeByMainThread(() => {

                            LoadedEvent?.Invoke();
                        });
                    });


                    hiddenWindow.ShowDialog();
                }
            });
        }

        /// <summary>
        /// 直接关闭掉隐藏的窗口
        /// </summary>
        public void CloseHideWindow()
        {
            FunctionInvoke.InvokeByMainThread(() => {

                // Closes the newest hidden window without showing it; when it is not the base
                // window, BaseWindow_Closed returns at once.
                if (hideWindowList.Count > 0)
                {
                    var hiddenWindow = hideWindowList[0];
                    hideWindowList.RemoveAt(0);
                    hiddenWindow.Close();
                }
            });
        }

        /// <summary>
        /// 打开不透明背景的无边框窗口
        /// </summary>
        /// <param name="userControl"></param>
        public void OpenNormalWindow(object userControl, bool isHideClose = false)
        {
            // Uses a new window on every call instead of the shared base, with no queueing, so it
            // can open on top of a child window.
            if (userControl != null)
            {
                ChildWindowModel windowModel = null;
                if (userControl is UserControl)
                {
                    windowModel = new ChildWindowModel()
                    {
                        ContentControl = userControl as UserControl,
                        WindowTag = (userControl as UserControl).Tag?.ToString(),
                    };
                }
                else if (userControl is ChildWindowModel)
                {
                    windowModel = userControl as ChildWindowModel;
                }
                if (windowModel != null)
                {
                    currentChildWindowModel = windowModel;
                    windowModel.IsLoaded = true;
                    ChildBaseWindow window = new ChildBaseWindow();
                    windowModel.BaswWindow = window;
                    if (isHideClose)
                    {
                        // This must follow the BaswWindow assignment because SetCloseBtn does
                        // nothing while the host is null.
                        windowModel.SetCloseBtn(System.Windows.Visibility.Collapsed);
                    }
                    window.ShowInTaskbar = false;
                    window.Width = windowModel.ContentControl.Width;
                    window.Height = windowModel.ContentControl.Height;

                    var mainWindow = ProgramCaches.getInstence().MainWindowObject;
                    if (mainWindow != null)
                    {
                        window.Owner = mainWindow;
                        window.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                    }
                    else
                    {
                        window.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                    }
                    if (!string.IsNullOrEmpty(windowModel.WindowTag))
                    {
                        window.Tag = windowModel.WindowTag;
                    }
                    window.ControlContent = windowModel.ContentControl;
                    windowModel.ContentControl.SizeChanged += (a, b) => {

                        window.Width = windowModel.ContentControl.ActualWidth;
                        window.Height = windowModel.ContentControl.ActualHeight + 30;
                    };

                    window.SetWindowTitle();

                    window.ShowDialog();
                    // Whichever of these two calls first sees isEventActioned false raises its
                    // event, so subscribers get one notification.
                    windowModel.OnWindowClosedEvent1(false, true);
                    windowModel.OnNormalWindowClosedEvent(false);
                }
            }
        }
    }


    /// <summary>
    /// Links one piece of content to its host window and to the callbacks raised when that window
    /// closes.
    /// </summary>
    public class ChildWindowModel
    {
        public string WindowTag { get; set; }

        /// <summary>
        /// A one-shot flag shared by all three closing methods and never reset, so a model raises
        /// at most one closing event in its lifetime.
        /// </summary>
        bool isEventActioned;

        System.Windows.Controls.UserControl _contentControl;

        ChildBaseWindow _baswWindow;

        bool _isLoaded;

        public event Action<bool> WindowClosedEvent;

        public event Action<bool?> WindowClosedEvent1;

        public System.Windows.Controls.UserControl ContentControl
        {
            get { return _contentControl; }
            set { _contentControl = value; }
        }

        public ChildBaseWindow BaswWindow
        {
            get { return _baswWindow; }
            set { _baswWindow = value; }
        }

        public bool IsLoaded
        {
            get { return _isLoaded; }
            set { _isLoaded = value; }
        }

        /// <summary>
        /// 窗口关闭事件触发            
        /// </summary>
        /// <param name="result"></param>
        public void OnWindowClosedEvent(bool? result, bool isFromWindowClose = false)
        {
            FunctionInvoke.InvokeByMainThread(() => {

                // When called from the content rather than from the manager, the current base
                // window is closed first. This raises BaseWindow_Closed, which moves on to the
                // next queued model.
                if (!isFromWindowClose)
                {
                    ChildWindowManager.GetInstance().CloseChildWindow("");
                }
                if (isEventActioned == false && WindowClosedEvent != null)
                {
                    isEventActioned = true;
                    // A null or false result becomes false; only true is reported as true.
                    WindowClosedEvent(result == true);
                }
                if (BaswWindow != null && BaswWindow.IsLoaded)
                {
                    BaswWindow.Close();
                }
            });
        }

        /// <summary>
        /// 窗口关闭事件触发            
        /// </summary>
        /// <param name="result"></param>
        public void OnWindowClosedEvent1(bool? result, bool isFromWindowClose = false)
        {
            FunctionInvoke.InvokeByMainThread(() => {

                // Same flow as OnWindowClosedEvent, but the nullable result is passed on
                // unchanged, so null stays distinct from false.
                if (!isFromWindowClose)
                {
                    ChildWindowManager.GetInstance().CloseChildWindow("");
                }
                if (isEventActioned == false && WindowClosedEvent1 != null)
                {
                    isEventActioned = true;
                    WindowClosedEvent1(result);
                }
                if (BaswWindow != null && BaswWindow.IsLoaded)
                {
                    BaswWindow.Close();
                }
            });
        }

        /// <summary>
        ///关闭不透明背景的无边框窗口
        /// </summary>
        /// <param name="result"></param>
        public void OnNormalWindowClosedEvent(bool? result)
        {
            FunctionInvoke.InvokeByMainThread(() => {

                // Closes the model's own window before notifying. It does not call
                // CloseChildWindow, so the shared base window is left alone.
                if (BaswWindow != null && isEventActioned == false)
                {
                    isEventActioned = true;
                    BaswWindow.Close();
                    WindowClosedEvent?.Invoke(result == true);
                }
            });
        }

        public void SetCloseBtn(Visibility setValue)
        {
            // Runs on the UI thread and has no effect until the model has a host window.
            if (System.Windows.Application.Current != null && BaswWindow != null)
            {
                System.Windows.Application.Current.Dispatcher.Invoke(() => {

                    BaswWindow.Close_Btn.Visibility = setValue;

                });
            }
        }
    }
}
