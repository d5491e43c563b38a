/*
 * A single shared hub through which windows and view models announce device connection changes,
 * loaded device data, language and theme switches, search edits and key presses to each other
 * without holding direct references. Publishers call the On… methods, each of which raises its
 * event only when it has subscribers, so raising with none does nothing. Subscribers attach
 * directly to the events, which keeps them alive as long as this instance lives, or use the two
 * weak helpers for language and theme changes.
 */
using AndroidTransfer.Model;
using SyncLibrary;
using System;

namespace AndroidTransfer.Utilities
{
    #region 消息传递(无Markup扩展书写方式)
    public class RadioNotification
    {
        #region Fields
        /// <summary>
        /// Only stored and returned through IsSendRadio.
        /// </summary>
        bool _isSendRadio;
        #endregion

        #region Properties

        public bool IsSendRadio
        {
            get { return _isSendRadio; }
            set { _isSendRadio = value; }
        }
        #endregion

        #region Singleton
        private static RadioNotification _instence = null;

        /// <summary>
        /// Created on the first call; every later caller gets the same instance and so the same
        /// subscriber lists.
        /// </summary>
        public static RadioNotification getInstence()
        {
            if (_instence == null)
            {
                _instence = new RadioNotification();
                return _instence;
            }
            return _instence;
        }
        #endregion

        #region Define Events
        public event UpdateLanguageHandler UpdateLanguageEvent;
        public delegate void UpdateLanguageHandler();

        public event WindowDragOrDeactivatedHandler WindowDragOrDeactivatedEvent;
        public delegate void WindowDragOrDeactivatedHandler();
        public event LoadDeviceDataCompleteHandler LoadDeviceDataCompleteEvent;

        /// <summary>
        /// 加载设备完成时的广播通知消息处理
        /// </summary>
        public delegate void LoadDeviceDataCompleteHandler(string serialNumber);

        public event DisconnectDeviceHandler DisconnectDeviceEvent;
        /// <summary>
        /// 断开连接时的广播消息通知
        /// </summary>
        public delegate void DisconnectDeviceHandler(string serialNumber);

        public event ConnectdeviceHandler ConnectdeviceEvent;

        /// <summary>
        /// 连接时的广播消息通知
        /// </summary>
        public delegate void ConnectdeviceHandler(IPod ipod);

        public event ConnectingDeviceHandler ConnectingDeviceEvent;
        /// <summary>
        /// 正在连接设备的广播消息通知
        /// </summary>
        public delegate void ConnectingDeviceHandler();
        public event SwitchThemeHandler SwitchThemeEvent;

        public delegate void SwitchThemeHandler();
        public event KeyDownEnterHandler KeyDownEnterEvent;

        /// <summary>
        /// 窗口处理输入回车键
        /// </summary>
        public delegate void KeyDownEnterHandler();

        public event DisconnectRemoveTabMenuHandler DisconnectRemoveTabMenuEvent;

        /// <summary>
        /// 断开连接时的移除触发事件
        /// </summary>
        /// <param name="srialNumber">设备序列号</param>
        public delegate void DisconnectRemoveTabMenuHandler(string srialNumber);

        public event SearchDataChangeedHandler SearchDataChangeedEvent;

        /// <summary>
        /// 搜索框内容变化是触发
        /// </summary>
        public delegate void SearchDataChangeedHandler();

        public event ConnectAllDeviceHandler ConnectAllDeviceEvent;
        public delegate void ConnectAllDeviceHandler(MenuTabEnum connectedType,string seriaNumber);

        public event DisconnectAllDeviceHandler DisconnectAllDeviceEvent;
        public delegate void DisconnectAllDeviceHandler(MenuTabEnum disConnectedType, string seriaNumber);


        public event ConnectingIOSDeviceHandler ConnectingIOSDeviceEvent;
        /// <summary>
        /// 正在连接设备的广播消息通知
        /// </summary>
        public delegate void ConnectingIOSDeviceHandler();

        public event ChildWindowClosingHandler ChildWindowClosingEvent;

        /// <summary>
        /// Unlike the other handlers, this one returns a value, which OnChildWindowClosing passes
        /// back to the caller.
        /// </summary>
        public delegate bool ChildWindowClosingHandler();

        public event ChildWindowKeyDownHandler ChildWindowKeyDownEvent;

        public delegate void ChildWindowKeyDownHandler(System.Windows.Input.KeyEventArgs e);
        #endregion

        #region Weak Subscriptions
        /// <summary>
        /// Subscribes handler for target to UpdateLanguageEvent through a weak reference, so this
        /// singleton does not keep a list item alive; the subscription removes itself once target
        /// has been collected.
        /// </summary>
        public void AddWeakUpdateLanguage<T>(T target, Action<T> handler) where T : class
        {
            // Only a weak reference to target is captured, so this subscription alone does not
            // keep target from being collected.
            WeakReference weak = new WeakReference(target);
            // Declared before it is assigned so that the anonymous method can refer to itself and
            // unsubscribe.
            UpdateLanguageHandler relay = null;
            relay = delegate
            {
                T item = weak.Target as T;
                // After target is collected, the next raise removes this relay and skips the
                // handler; until then, the dead relay stays in the list. The handler should use
                // its argument rather than capture target, or the relay keeps target alive through
                // it.
                if (item == null)
                {
                    UpdateLanguageEvent -= relay;
                    return;
                }
                handler(item);
            };
            UpdateLanguageEvent += relay;
        }

        /// <summary>
        /// The same as AddWeakUpdateLanguage, for SwitchThemeEvent.
        /// </summary>
        public void AddWeakSwitchTheme<T>(T target, Action<T> handler) where T : class
        {
            // Same weak relay pattern as for language changes: the relay removes itself at the
            // first raise after target is collected.
            WeakReference weak = new WeakReference(target);
            SwitchThemeHandler relay = null;
            relay = delegate
            {
                T item = weak.Target as T;
                if (item == null)
                {
                    SwitchThemeEvent -= relay;
                    return;
                }
                handler(item);
            };
            SwitchThemeEvent += relay;
        }
        #endregion

        #region Functions For Define Events
        /// <summary>
        /// Every On… method checks for subscribers first, because invoking a null event would
        /// throw.
        /// </summary>
        public void OnConnectingDeviceEvent()
        {
            if (ConnectingDeviceEvent != null)
            {
                ConnectingDeviceEvent();
            }
        }

        public void OnConnectingIOSDeviceEvent()
        {
            if (ConnectingIOSDeviceEvent != null)
            {
                ConnectingIOSDeviceEvent();
            }
        }

        public void OnLoadDeviceDataCompleteEvent(string serialNumber)
        {
            if (LoadDeviceDataCompleteEvent != null)
            {
                LoadDeviceDataCompleteEvent(serialNumber);
            }
        }

        public void OnDisconnectDeviceEvent(string serialNumber)
        {
            if (DisconnectDeviceEvent != null)
            {
                DisconnectDeviceEvent(serialNumber);
            }
        }

        public void OnDisconnectRemoveTabEvent(string serialNumber)
        {
            if (DisconnectRemoveTabMenuEvent != null)
            {
                DisconnectRemoveTabMenuEvent(serialNumber);
            }
        }

        public void OnConnectdeviceEvent(IPod ipod)
        {
            if (ConnectdeviceEvent != null)
            {
                ConnectdeviceEvent(ipod);
            }
        }

        public void OnConnectAllDeviceEvent(MenuTabEnum connectDeviceType, string seriaNumber)
        {
            if (ConnectAllDeviceEvent != null)
            {
                ConnectAllDeviceEvent(connectDeviceType, seriaNumber);
            }
        }

        public void OnDisconnectAllDeviceEvent(MenuTabEnum connectDeviceType, string seriaNumber)
        {
            if (DisconnectAllDeviceEvent != null)
            {
                DisconnectAllDeviceEvent(connectDeviceType, seriaNumber);
            }
        }

        public void OnWindowKeyDownEnterEvent()
        {
            if (KeyDownEnterEvent != null)
            {
                KeyDownEnterEvent();
            }
        }

        public void OnWindowDragOrDeactivatedEvent()
        {
            if (WindowDragOrDeactivatedEvent != null)
            {
                WindowDragOrDeactivatedEvent();
            }
        }

        public void OnUpdateLanguageNotification()
        {
            if (UpdateLanguageEvent != null)
            {
                UpdateLanguageEvent();
            }
        }

        /// <summary>
        /// 皮肤变化时触发
        /// </summary>
        public void OnSwitchThemeNotification()
        {
            if (SwitchThemeEvent != null)
            {
                SwitchThemeEvent();
            }
        }

        public void OnSearchDataChangedNotification()
        {
            if (SearchDataChangeedEvent != null)
            {
                SearchDataChangeedEvent();
            }
        }

        /// <summary>
        /// With several subscribers, the multicast call returns the value of the last handler
        /// invoked; with none, it returns false.
        /// </summary>
        public bool OnChildWindowClosing()
        {
            bool ret = false;
            if (ChildWindowClosingEvent != null)
            {
                ret = ChildWindowClosingEvent();
            }

            return ret;
        }

        /// <summary>
        /// Passes the key event arguments through unchanged, so any handler can read them, as well
        /// as its Handled flag.
        /// </summary>
        public void OnChildWindowKeyDown(System.Windows.Input.KeyEventArgs e)
        {
            if (ChildWindowKeyDownEvent != null)
            {
                ChildWindowKeyDownEvent(e);
            }
        }

        #endregion
    }
    #endregion
}
