/*
 * Wraps a MobileSyncClient opened on one IPhone device, exposing session calls for a sync domain,
 * an iCloud-enabled check, and a send-and-parse helper for plist replies. The mobieSync field is
 * the shared state: OpenMobileSync sets it, CloseMobileSync disconnects and clears it, and each
 * session method quietly does nothing, or returns null, while it is null. Callers open first, run
 * query, insert, modify, delete or send calls, then finish the session and close. IsICloudOpen
 * opens and closes the client by itself, so mobieSync is null once it has closed.
 */
using IPhoneConnector;
using SyncLibrary.Parsers.Information;
using System;
using System.Collections.Generic;
using System.Linq;
using ToolsHelper.Plist;
using ToolsHelper.SysLog;
using System.Text;
using System.Threading;

namespace ElsaRo.DataCenter.Contacts
{
    public class MobieSyncBase
    {
        #region Field
        /// <summary>
        /// iOS设备类
        /// </summary>
        private IPhone iphone;
        /// <summary>
        /// Null until OpenMobileSync succeeds and again after CloseMobileSync; it is public, so
        /// outside code can also reach the client directly.
        /// </summary>
        public MobileSyncClient mobieSync;

        private object lockMsg = new object();
        #endregion

        #region Constructor
        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="iPhone"></param>
        public MobieSyncBase(IPhone iPhone)
        {
            this.iphone = iPhone;
        }
        #endregion

        #region Mobile Sync Command
        /// <summary>
        /// 初始化
        /// </summary>
        public bool OpenMobileSync()
        {
            //创建MobileSync对象
            bool ret = false;
            // With no device there is nothing to open, so the result is false and mobieSync keeps
            // its old value.
            if (iphone != null)
            {
                try
                {
                    // An exception from Open is logged and treated the same as a null client, so
                    // callers only see the false result.
                    mobieSync = MobileSyncClient.Open(iphone);
                }
                catch
                {
                    mobieSync = null;
                    LogMessager.WriteInfo("Open Mobile Sync Is Error.");
                }
                if (mobieSync != null)
                {
                    ret = true;
                }
                else
                {
                    ret = false;
                }
            }
            else
            {
                ret = false;
            }
            return ret;
        }

        /// <summary>
        /// 关闭MobileSync
        /// </summary>
        public void CloseMobileSync()
        {
            if (mobieSync != null)
            {
                // The field is cleared after disconnecting, so a second close call does nothing.
                mobieSync.Disconnect();
                mobieSync = null;
            }
        }

        /// <summary>
        /// 查询最大和最小的锚点
        /// </summary>
        /// <returns>replymessage</returns>
        public List<object> StartQuerySession(string domain)
        {
            //如果MobileSync对象为空，直接返回NULL
            if (mobieSync == null)
            {
                // A null result here means the client was never opened, not that the device sent
                // an empty reply.
                return null;
            }
            // The returned list is the client's reply for the domain and is passed back unchanged.
            return mobieSync.StartQuerySessionWithDomain(domain);
        }

        /// <summary>
        /// 关闭会话
        /// </summary>
        /// <param name="domain"></param>
        public void EndSession(string domain)
        {
            if (mobieSync == null)
            {
                return;
            }
            mobieSync.FinishSession(domain);
        }
        /// <summary>
        /// 插入会话
        /// </summary>
        /// <param name="domainName"></param>
        /// <param name="anchor"></param>
        public void InsertSession(string domainName, string anchor)
        {
            if (mobieSync == null)
            {
                return;
            }
            // A null or empty domain or anchor sends nothing to the device and reports no error,
            // so the caller cannot tell this apart from a successful start.
            if (string.IsNullOrEmpty(domainName) || string.IsNullOrEmpty(anchor))
            {
                return;
            }
            mobieSync.StartInsertSessionWithDomain(domainName, anchor);
        }
        /// <summary>
        /// 更新会话
        /// </summary>
        /// <param name="domainName"></param>
        /// <param name="anchor"></param>
        public void ModifySession(string domainName, string anchor)
        {
            if (mobieSync == null)
            {
                return;
            }
            if (string.IsNullOrEmpty(domainName) || string.IsNullOrEmpty(anchor))
            {
                return;
            }
            mobieSync.StartModifySessionWithDomain(domainName, anchor);
        }
        /// <summary>
        /// 删除会话
        /// </summary>
        /// <param name="domainName"></param>
        /// <param name="anchor"></param>
        public void DeleteSession(string domainName, string anchor)
        {
            if (mobieSync == null)
            {
                return;
            }
            if (string.IsNullOrEmpty(domainName) || string.IsNullOrEmpty(anchor))
            {
                return;
            }
            mobieSync.StartDeleteSessionWithDomain(domainName, anchor);
        }

        /// <summary>
        /// 判断iCloud同步是否开启
        /// </summary>
        /// <returns></returns>
        public bool IsICloudOpen(ServiceType serviceType)
        {
            //判断苹果设备类是否为空,为空直接返回false
            if (iphone == null)
            {
                // No device means iCloud is reported as off, without trying to open the sync
                // client.
                return false;
            }
            //声明返回值
            bool ret = false;
            //判断MobieSync服务是否启动,启动获取iCloud服务状态;不启动返回FALSE
            if (OpenMobileSync())
            {
                object plist = null;
                Dictionary<string, object> iCloudState = null;
                try
                {
                    //获取iCloud服务状态
                    string valueSTR = iphone.CopyValueForStr(null, ServiceParameter.iCloudService);
                    //判断获取到的字符串是否为空或NULL,为空或NULL返回false
                    if (string.IsNullOrEmpty(valueSTR))
                    {
                        return false;
                    }
                    //解析字符串
                    plist = PListReadWrite.readPlist(Encoding.UTF8.GetBytes(valueSTR));
                }
                catch (Exception ex)
                {
                    LogMessager.WriteInfo("Read iCloud State Exception! " + ex.Message);
                    plist = null;
                }
                //判断解析结果是否为空,不为空转化为对象
                if (plist != null)
                {
                    // A parsed plist that is not a string-keyed dictionary leaves iCloudState
                    // null, which is handled by the else branch below.
                    iCloudState = plist as Dictionary<string, object>;
                }

                //判断转化结果是否为空以及对象键的个数是否大于0
                if (iCloudState != null && iCloudState.Keys.Count() > 0)
                {
                    //判断对象的键包含参数的项
                    if (iCloudState.ContainsKey(serviceType.ToString()))
                    {
                        //获取包含的项
                        Dictionary<string, object> service = (Dictionary<string, object>)iCloudState[serviceType.ToString()];

                        if (service != null && service.Count > 0)
                        {
                            //判断包含的项对象的键是否包含“Sources”
                            List<object> sourceList = null;
                            // Example: if the entry for the service maps "Sources" to a list with
                            // one item, ret becomes true; if "Sources" is missing or its list is
                            // empty, ret stays false.
                            if (service.ContainsKey("Sources"))
                            {
                                sourceList = (List<object>)service["Sources"];
                            }
                            //判断Sources
                            if (sourceList != null && sourceList.Count > 0)
                            {
                                ret = true;
                            }
                        }
                    }
                }
                else
                {
                    ret = true;
                }
            }
            //关闭MobieSync服务
            CloseMobileSync();
            LogMessager.WriteInfo(serviceType.ToString() + "iCloud Is Open:" + ret.ToString());
            return ret;
        }
        #endregion

        /// <summary>
        /// 发送信息并且得到返回
        /// </summary>
        /// <param name="SendMsg"></param>
        /// <returns></returns>
        public List<object> SendMessageGetReply(string SendMsg, bool waitingReply)
        {
            List<object> ret = null;
            byte[] replyByte = null;
            // Needs a client from a successful OpenMobileSync; waitingReply is passed straight to
            // the client.
            replyByte = mobieSync.SendReciveMessage(SendMsg, waitingReply);

            if (replyByte != null)
            {
                try
                {
                    object plist = PListReadWrite.readPlist(replyByte);
                    // A reply that parses to anything other than a list, such as a single
                    // dictionary, gives a null result.
                    if (plist is List<object>)
                    {
                        ret = plist as List<object>;
                    }
                }
                catch (Exception ex)
                {
                    // A reply that cannot be parsed is logged and gives null, the same result as
                    // no reply.
                    ret = null;
                    LogMessager.WriteInfo("Send Message Get Rely Is Error. Exception:" + ex.Message);
                }
            }
            else
            {
                //若回复的数据为空时，由此休眠100毫秒，可能设备数据没有返回完全
                Thread.Sleep(100);
            }

            return ret;
        }

        /// <summary>
        /// 从返回信息中获取Dictionary
        /// </summary>
        /// <param name="replyMessage"></param>
        /// <returns></returns>
        public Dictionary<string, object> GetDictionaryFromReply(List<object> replyMessage)
        {
            Dictionary<string, object> ret = null;
            // A null or empty reply list gives null.
            if (replyMessage != null && replyMessage.Count > 0)
            {
                foreach (object replyItem in replyMessage)
                {

                    // Items of other types, such as strings in the reply, are skipped; the type
                    // check uses the item's runtime type.
                    if (typeof(Dictionary<string, object>).IsAssignableFrom(replyItem.GetType()))
                    {
                        // The loop keeps going after a match, so the last dictionary wins: for a
                        // reply of a string, dictionary A and dictionary B, the result is B.
                        ret = (Dictionary<string, object>)replyItem;
                    }
                }
            }
            return ret;
        }
    }
}
