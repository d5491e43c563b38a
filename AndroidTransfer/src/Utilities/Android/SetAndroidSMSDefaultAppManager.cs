/*
 * Checks over HTTP, through HttpGrantedPermission, whether a device reports the SMS default-app
 * setting as done, and asks the device to apply it, prompting the user in between.
 * CheckIsDefaultAPK starts a check. A "0000" or "0001" result updates the flags and raises
 * CheckISSetSMSDefaultAppCompleteEvent. Any other result shows SetSMSAPPWindow on the UI thread,
 * and the user's answer leads either to a new check or, through ClickCancelCheckDefaultAPP, to
 * SetSMSApp. Only one request is tracked at a time in grantPermission, and each result handler
 * unsubscribes itself and clears that field.
 */
using AdHttpCommLibrary.Communicate.Permission;
using AndroidTransfer.View.WindowView;
using CommonModelLibrary.Model;
using System;
using System.Windows;
using ToolsHelper.Tool;

namespace AndroidTransfer.Utilities.Android
{
    public class SetAndroidSMSDefaultAppManager
    {
        ARDeviceInfo currentDevice = null;

        private bool _isSetSMSApp = false;
        public bool IsSetSMSApp
        {
            // The getter refreshes the backing field from the device on every read, so a change
            // made to the device object elsewhere is seen here; with no device, the local value is
            // used.
            get
            {
                if (currentDevice != null)
                {
                    _isSetSMSApp = currentDevice.isSetSMSApp;
                }
                return _isSetSMSApp;
            }
            // The setter writes both the local field and the device, keeping the two equal.
            set
            {
                _isSetSMSApp = value;
                if (currentDevice != null)
                {
                    currentDevice.isSetSMSApp = value;
                }
            }
        }

        /// <summary>
        /// Holds the request whose result is pending; each handler unsubscribes and sets it to
        /// null, and each new request replaces it.
        /// </summary>
        HttpGrantedPermission grantPermission = null;
        public SetAndroidSMSDefaultAppManager(ARDeviceInfo targetDevice)
        {
            currentDevice = targetDevice;
        }

        public delegate void CheckISSetSMSDefaultAppCompleteHandler(SetAndroidSMSDefaultAppManager setManager);
        /// <summary>
        /// Raised only after the first check returns "0000" or "0001", on the thread that delivers
        /// the permission result; other results do not raise it.
        /// </summary>
        public event CheckISSetSMSDefaultAppCompleteHandler CheckISSetSMSDefaultAppCompleteEvent;

        public void CheckIsDefaultAPK()
        {
            grantPermission = new HttpGrantedPermission(currentDevice.IPAddressPort);
            grantPermission.PermissionResultEvent -= grantPermission_PermissionResultEvent;
            grantPermission.PermissionResultEvent += grantPermission_PermissionResultEvent;
            // The result arrives later through PermissionResultEvent, not as a return value.
            grantPermission.CheckIsSetSMSImport(true);
        }

        void grantPermission_PermissionResultEvent(string resultStr)
        {
            ToolsHelper.SysLog.LogMessager.WriteInfo("SetAndroidSMSDefaultAppManager CheckDevicePermission end,Check result:" + resultStr);
            if (grantPermission != null)
            {
                grantPermission.PermissionResultEvent -= grantPermission_PermissionResultEvent;
                grantPermission = null;
            }
            // "0000" sets both flags to true and "0001" sets both to false; in either case the
            // completion event fires.
            if (resultStr == "0000")
            {//success
                IsSetSMSApp = true;
                isSupportSMS = true;
                if (CheckISSetSMSDefaultAppCompleteEvent != null)
                {
                    CheckISSetSMSDefaultAppCompleteEvent(this);
                }
            }
            else if (resultStr == "0001")
            {//The application has been exited.
                IsSetSMSApp = false;
                isSupportSMS = false;
                if (CheckISSetSMSDefaultAppCompleteEvent != null)
                {
                    CheckISSetSMSDefaultAppCompleteEvent(this);
                }
            }
            else
            {
                IsSetSMSApp = false;
                isSupportSMS = false;
                // Any other code clears both flags and, when a WPF application exists, shows the
                // prompt modally on the UI thread; confirming restarts CheckIsDefaultAPK, which
                // can show the prompt again for as long as the result differs.
                if (Application.Current != null)
                    Application.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        string deviceName = currentDevice != null ? currentDevice.DeviceName : " ";
                        SetSMSAPPWindow setWindow = new SetSMSAPPWindow(true, deviceName);
                        CommonLayeredWindow showWindow = new CommonLayeredWindow(setWindow);

                        if (ProgramCaches.getInstence().MainWindowObject != null)
                        {
                            showWindow.Owner = (Window)ProgramCaches.getInstence().MainWindowObject;
                            showWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                        }

                        showWindow.ShowDialog();
                        if (setWindow.isResult)
                        {
                            CheckIsDefaultAPK();
                        }
                        else
                        {
                            // Declining runs one more check, with false, and its result decides
                            // whether SetSMSApp runs.
                            ClickCancelCheckDefaultAPP();
                        }
                    }));
            }
        }

        /// <summary>
        /// Determine whether text messages have been checked in any of the following situations
        /// The user clicked the setting button. Verify whether the user has clicked the cancel button. Within the total duration.
        /// </summary>
        private void ClickCancelCheckDefaultAPP()
        {
            grantPermission = new HttpGrantedPermission(currentDevice.IPAddressPort);
            grantPermission.PermissionResultEvent -= clickCancel_CheckSMSEvent;
            grantPermission.PermissionResultEvent += clickCancel_CheckSMSEvent;
            // The flag passed is false here, unlike the true that CheckIsDefaultAPK uses.
            grantPermission.CheckIsSetSMSImport(false);
        }

        void clickCancel_CheckSMSEvent(string resultStr)
        {
            // With no WPF application running, nothing in this handler runs.
            if (Application.Current != null)
            {
                ToolsHelper.SysLog.LogMessager.WriteInfo("start CheckDevicePermission end.Check result:" + resultStr);
                if (grantPermission != null)
                {
                    grantPermission.PermissionResultEvent -= clickCancel_CheckSMSEvent;
                    grantPermission = null;
                }
                if (resultStr == "0000")
                {//success，continue execute import
                    IsSetSMSApp = true;
                    SetSMSApp();
                }
                else
                {
                    IsSetSMSApp = false;
                }
            }
        }

        /// <summary>
        /// set sms default app.
        /// </summary>
        public void SetSMSApp()
        {
            bool isHavePermissionSMSAPK = CheckDeviceSMSPermission();
            // The set request is sent only when the flag is already true and the Android version
            // is at least 4.4.0; otherwise the call does nothing.
            if (IsSetSMSApp && isHavePermissionSMSAPK)
            {
                ToolsHelper.SysLog.LogMessager.WriteInfo("SetSMSApp method.set sms is default app .");
                grantPermission = new HttpGrantedPermission(currentDevice.IPAddressPort);
                grantPermission.PermissionResultEvent -= setSMSApp_CheckSMSEvent;
                grantPermission.PermissionResultEvent += setSMSApp_CheckSMSEvent;
                grantPermission.SetSMSApp();
            }
        }

        /// <summary>
        /// Starts true and is set only by the first check's result; the set step leaves it
        /// unchanged.
        /// </summary>
        public bool isSupportSMS = true;
        void setSMSApp_CheckSMSEvent(string resultStr)
        {
            if (Application.Current != null)
            {
                ToolsHelper.SysLog.LogMessager.WriteInfo("start CheckDevicePermission end.Check result:" + resultStr);
                if (grantPermission != null)
                {
                    grantPermission.PermissionResultEvent -= setSMSApp_CheckSMSEvent;
                    grantPermission = null;
                }
                // Any result other than "0000" shows the failure prompt, and confirming it calls
                // SetSMSApp again, so the user can retry until it succeeds or they decline.
                if (resultStr != "0000")//Failed to set the system message default program
                {
                    Application.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        SetSMSAPPWindow setWindow = new SetSMSAPPWindow(false, "");
                        CommonLayeredWindow showWindow = new CommonLayeredWindow(setWindow);

                        if (ProgramCaches.getInstence().MainWindowObject != null)
                        {
                            showWindow.Owner = (Window)ProgramCaches.getInstence().MainWindowObject;
                            showWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                        }

                        showWindow.ShowDialog();
                        if (setWindow.isResult == true)
                        {
                            SetSMSApp();
                        }
                    }));
                }
            }
        }

        /// <summary>
        /// Check whether the device has permission to APP support this feature.
        /// AndroidVersion above 4.4.0 is supported. 4.4.0 only support backup not Restore
        /// </summary>
        /// <returns></returns>
        private bool CheckDeviceSMSPermission()
        {
            bool result = false;
            // Without a device, the result stays false.
            if (currentDevice != null)
            {
                string androidVersion = currentDevice.DeviceBaseData.androidVersion;
                try
                {
                    Version targetVersion = new Version("4.4.0");
                    if (string.IsNullOrEmpty(androidVersion))
                    {
                        result = false;
                    }
                    else
                    {
                        // A version with no dot, such as "9", becomes "9.0" because Version needs
                        // at least a major and a minor part; "9.0" then compares as at least 4.4.0
                        // and gives true.
                        if (!androidVersion.Contains("."))
                        {
                            androidVersion += ".0";
                        }
                        //msil version str specification is 'major.minor.build.revision'
                        //So if pars exception,please find cause to fix,or use a normal version code
                        if (new Version(androidVersion) >= targetVersion)
                        {
                            result = true;
                        }
                        else
                        {
                            result = false;
                        }
                    }
                }
                catch (Exception)
                {
                    // Strings that Version cannot parse, such as ones with letters or more than
                    // four parts, are logged and give false.
                    ToolsHelper.SysLog.LogMessager.WriteInfo("CheckDeviceSMSPermission method,androidVersion:" + androidVersion);
                    result = false;
                }
            }
            return result;
        }

    }
}
