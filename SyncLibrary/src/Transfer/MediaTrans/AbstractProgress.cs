using System;
using System.Collections.Generic;
using System.Linq;
using SyncLibrary.Parsers;
using System.Timers;
using System.Threading;
using SyncLibrary.Parsers.iTunesDB;
using System.IO;
using IPhoneConnector;

namespace SyncLibrary.Transfer.MediaTrans
{
    /// <summary>
    /// Pairs a media kind name with an asset id as plain strings. Neither value is checked here.
    /// </summary>
    public class ParamsAssetEntity
    {
        public string MediaTypeStr { get; set; }

        public string AssetID { get; set; }
    }

    /// <summary>
    /// When do sync, progerss details notification class
    /// </summary>
    public abstract class AbstractProgress : IDisposable
    {       
        # region Member veriables

        /// <summary>
        /// Current operate pod instance
        /// </summary>
        public IPhone currPod = null;

        /// <summary>
        /// Mark current devide and Source Identify
        /// </summary>
        protected string SourceIdentify;

        /// <summary>
        /// Mark pod id and destination Identify
        /// </summary>
        protected string DesIdentify;

        //System sync type
        public SyncCtrType CtrType = SyncCtrType.None;

        //Operate type dictionary that import type mapping pod media type 
        public Dictionary<string, MediaType> OperateTypeDict = new Dictionary<string, MediaType>();

        /// <summary>
        /// Calculate tiemr , is used to calculate transfer rate
        /// </summary>
        public System.Timers.Timer CalculateTimer;

        /// <summary>
        /// Total size of the current transfer file
        /// </summary>
        protected long transTotalSize = 0;

        //Current file size
        protected long currentFileSize = 0;

        //Current file Copid size
        protected long currentFileCopidSize = 0;

        //Copid byte ,Is calculated by the timer
        protected long CopidByte = 0;

        //Along with the time
        protected double TakeTime = 0;

        //Time remaining
        protected long TotalTime = 0;

        //Transfer rate
        protected double TransferRate = 0;

        /// <summary>
        /// Indicates the start transfer file location, start at 1
        /// </summary>
        protected double CurrentItem = 0;

        /// <summary>
        /// The total file to be transfered
        /// </summary>
        protected double TotalItem = 0;

        // The detail collect progress completed idenify
        public AutoResetEvent detailCollectedEvent = new AutoResetEvent(false);

        // Mark whell start sync idenfiy ,when upgrade the device is true
        public bool IsDo = true;

        //Thread break
        protected bool threadBreak = false;

        /// <summary>
        /// Foe System Thread
        /// </summary>
        protected Thread threadHandle;

        /// <summary>
        /// Thread break, Close load progress
        /// </summary>
        public bool ThreadBreak { get { return this.threadBreak; } }
        
        #endregion

        #region Events

        /// <summary>
        /// Progress message handler
        /// </summary>
        /// <param name="messID"></param>
        public delegate void FileProgressMessageHandler(string messID, params object[] parms);
        /// <summary>
        /// Progress file error message handler
        /// </summary>
        /// <param name="messID"></param>
        public delegate void FileErrorMessageHandler(string messID, params object[] parms);

        //Sync cig error error display hanlder
        public delegate void SyncCigErrorMsgHandler(int errorCode);

        // Input pass code message handler
        public delegate void InputPassCodeMessageHandler(IPhone ipod);

        /// <summary>
        /// Total progress message handler
        /// </summary>
        /// <param name="messID"></param>
        public delegate void FileTotalProgressMessageHandler(string messID, params object[] parms);
        /// <summary>
        /// Progress file complete handlew
        /// </summary>
        /// <param name="messID"></param>
        public delegate void FileProgressCompleteHandle(string messID, params object[] parms);
        /// <summary>
        /// Start progress[As Define Progress Maximum Value]
        /// </summary>
        public delegate void StartProgressHandler();
        /// <summary>
        /// Progress value hanlder
        /// </summary>
        /// <param name="transVal"></param>
        public delegate void ProgressValueHandler(long transVal);
        /// <summary>
        /// Progress file name hanlder
        /// </summary>
        /// <param name="fileName"></param>
        public delegate void ProgressFileNameHandler(string fileName);
        /// <summary>
        /// Cancel sync hanlder
        /// </summary>
        public delegate void CancelSyncHandler();

        /// <summary>
        /// Handler types with no events declared on this class.
        /// </summary>
        public delegate void ProgressThreadHanlder();

        public delegate void TrackCreateCompletedHandler(object completeObj);
        public delegate void TrackFileIsExistHandler(bool IsExist,int TrackId);
        public delegate void TransferFileCountHandler(double transCount);
        public delegate void CurrentTransferTypeHandler(string typeName);

        /// <summary>
        /// Progress message event
        /// </summary>
        public event FileProgressMessageHandler FileProgressMessageEvent;
        /// <summary>
        /// Progress file error event
        /// </summary>
        public event FileErrorMessageHandler FileErrorMessageEvent;

        //Sync cig error event
        public event SyncCigErrorMsgHandler SyncCigErrorMsgEvent;

        /// <summary>
        /// Input pass code event
        /// </summary>
        public event InputPassCodeMessageHandler InputPassCodeMessageEvent;

        /// <summary>
        /// Total message event
        /// </summary>
        public event FileTotalProgressMessageHandler FileTotalProgressMessageEvent;
        /// <summary>
        /// Progress file complete event
        /// </summary>
        public event FileProgressCompleteHandle FileProgressCompleteEvent;
        /// <summary>
        /// Start progress event
        /// </summary>
        public event StartProgressHandler StartProgressEvent;
        /// <summary>
        /// Progress value event
        /// </summary>
        public event ProgressValueHandler ProgressValueEvent;
        /// <summary>
        /// Progress file name event
        /// </summary>
        public event ProgressFileNameHandler ProgressFileNameEvent;
        /// <summary>
        /// Cancel sync event
        /// </summary>
        public event CancelSyncHandler CancelSyncEvent;

        /// <summary>
        /// These are raised only through the matching protected On methods that subclasses call.
        /// </summary>
        public event TrackCreateCompletedHandler TrackCreateCompletedEvent;
        public event TrackFileIsExistHandler TrackFileIsExistEvent;

        /// <summary>
        /// The count is a double, matching CurrentItem and TotalItem.
        /// </summary>
        public event TransferFileCountHandler TransferFileCountEvent;
        //Current transfer type name
        public event CurrentTransferTypeHandler CurrentTransferTypeEvent;
        #endregion

        #region Live virtual method

        #region calculate transfer speed and estimated time

        protected void CalculateTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            //Calculate transfer rate
            if (TakeTime > 0)
                TransferRate = CopidByte / TakeTime;
            else TransferRate = 0;
            // The rate divides the bytes counted so far by this accumulated figure, which grows by
            // 0.01 per tick whatever interval CalculateTimer is set to. A 10 ms interval makes it
            // seconds; at any other interval the rate is in bytes per this unit. The first tick
            // always sees zero and reports a rate of 0.
            TakeTime += 0.01;
        }
        
        #endregion

        /// <summary>
        /// Get  fil size
        /// </summary>
        protected void CalculateFileSize(string path)
        {
            long size = 0;
            // A missing file leaves both the current size and the batch total unchanged. A file
            // that exists but cannot be read counts as 0 bytes and still replaces the current
            // size.
            if (System.IO.File.Exists(path))
            {
                try
                {
                    size = new System.IO.FileInfo(path).Length;
                }
                catch
                {
                    size = 0;
                }
                this.currentFileSize = size;
                // Sizes add up across calls and nothing in this class resets the total, so every
                // file in a batch should be counted exactly once.
                transTotalSize += this.currentFileSize;
            }
        }

        /// <summary>
        /// calculate file size
        /// </summary>
        /// <param name="fileSize"></param>
        protected void CalculateFileSize(long fileSize)
        {
            this.currentFileSize = fileSize;
            transTotalSize += this.currentFileSize;
        }

        /// <summary>
        /// calculate file size
        /// </summary>
        /// <param name="fileSize"></param>
        protected void CalculateFileSize(uint fileSize)
        {
            // A uint always fits in a long, so the widening cannot overflow or go negative.
            this.currentFileSize = fileSize;
            transTotalSize += this.currentFileSize;
        }

        /// <summary>
        /// Check support iphone/ipod/iPad media type
        /// </summary>
        /// <param name="MediaType">By Int Type (MediaTypeEx)</param>
        /// <returns>True: support. False: can't support</returns>
        protected bool CheckSupportMediaType(int MediaTypeInt, bool IsVideo)
        {
            // Dereferences currPod without a check, so this throws once CleanTransferData has set
            // currPod to null or before a device is assigned.
            switch ((MediaType)MediaTypeInt)
            {
                case MediaType.Audio:
                case MediaType.AudioAndVideo:
                    return currPod.DeviceInfo.IsSupportMusic;
                case MediaType.Video:
                    return currPod.DeviceInfo.IsSupportMovie;
                case MediaType.Podcast:
                    return currPod.DeviceInfo.IsSupportiPodcast;
                case MediaType.VideoPodcast:
                    // A video podcast needs both podcast and video support on the device.
                    return currPod.DeviceInfo.IsSupportiPodcast && currPod.DeviceInfo.IsSupportVideo;
                case MediaType.Audiobook:
                    return currPod.DeviceInfo.IsSupportAudioBook;
                case MediaType.MusicVideo:
                    return currPod.DeviceInfo.IsSupportMV;
                case MediaType.TVShow:
                case MediaType.TVAndMusic:
                    return currPod.DeviceInfo.IsSupportTVShow;
                case MediaType.Ringtone:
                    return currPod.DeviceInfo.IsSupportRingtone;
                case MediaType.iTunesUGroup:
                case MediaType.iTunesU:
                case MediaType.iTunesUVideo:
                    // Both branches return the same flag, so IsVideo has no effect on any outcome
                    // of this switch.
                    if (IsVideo)
                    {
                        return currPod.DeviceInfo.IsSupportiTunesU;
                    }
                    else
                    {
                        return currPod.DeviceInfo.IsSupportiTunesU;
                    }
                case MediaType.Books:
                case MediaType.PDFBooks:
                    return currPod.DeviceInfo.IsSupportIBook;
                // Any value outside the listed cases, including photo, app and voice memo types,
                // is treated as unsupported.
                default:
                    return false;
            }
        }

        /// <summary>
        /// Do end syn 
        /// </summary>
        /// <returns></returns>
        public virtual bool EndSync()
        {
            //Stop calculate timer
            if (CalculateTimer != null) CalculateTimer.Stop();

            //pod
            if (currPod != null)
            {
                // Called on each EndSync, and EndSync can run several times per transfer: on
                // completion, on error, and on dispose.
                currPod.EndSync();
            }

            return true;
        }

        /// <summary>
        /// Cancel sync
        /// </summary>
        public virtual bool SyncCancel()
        {
            // The flag is set before ending the sync so that worker loops checking ThreadBreak
            // stop, even if EndSync fails.
            this.threadBreak = true;

            //End call
            return EndSync();
        }

        /// <summary>
        /// Cancel transfer
        /// </summary>
        public void CancelTransfer()
        {
            // This only raises the flag. Unlike SyncCancel, it leaves the timer running and the
            // device sync open.
            this.threadBreak = true;
        }

        /// <summary>
        /// Get file name from local path
        /// </summary>
        /// <param name="LocalPath"></param>
        /// <returns></returns>
        public string GetFileName(string LocalPath, string title)
        {
            string fileName = string.Empty;
            try
            {
                fileName = System.IO.Path.GetFileName(LocalPath);
            }
            catch
            {
                fileName = string.Empty;
            }

            // Path.GetFileName returns an empty result for paths ending in a separator, and an
            // invalid path throws. FileInfo.Name is the second attempt before falling back to the
            // title.
            if (string.IsNullOrEmpty(fileName))
            {
                try
                {
                    fileName = new System.IO.FileInfo(LocalPath).Name;
                }
                catch
                {
                    fileName = string.Empty;
                }
            }

            // The literal is used only when both the path and the title give nothing.
            if (string.IsNullOrEmpty(fileName) && string.IsNullOrEmpty(title)) fileName = "Unkown Name";
            else if (string.IsNullOrEmpty(fileName)) fileName = title;

            return fileName;
        }

        /// <summary>
        /// Check Import File Type
        /// </summary>
        /// <param name="fileType"></param>
        public void CheckImportFileType(string mediaType)
        {
            switch (mediaType)
            {
                case "Ringtone":
                case "VoiceMemo":
                    // Ringtone and voice memo are keyed by the input text, which matches the enum
                    // name. Other cases key by the enum name, and all unknown kinds, including
                    // null, collapse to the Audio entry.
                    if (!this.OperateTypeDict.ContainsKey(mediaType))
                    {
                        // Only "Ringtone" or "VoiceMemo" reach this point, so the else case is
                        // always the voice memo.
                        if (mediaType == "Ringtone")
                            this.OperateTypeDict.Add(mediaType, MediaType.Ringtone);
                        else this.OperateTypeDict.Add(mediaType, MediaType.VoiceMemo);
                    }
                    break;
                case "PDFBooks":
                // PDF books and books share a single Books entry.
                case "Books":
                    if (!this.OperateTypeDict.ContainsKey(MediaType.Books.ToString()))
                        this.OperateTypeDict.Add(MediaType.Books.ToString(), MediaType.Books);
                    break;
                case "Photo":
                    if (!this.OperateTypeDict.ContainsKey(MediaType.Photo.ToString()))
                        this.OperateTypeDict.Add(MediaType.Photo.ToString(), MediaType.Photo);
                    break;
                case "PhotoVideo":
                    if (!this.OperateTypeDict.ContainsKey(MediaType.PhotoVideo.ToString()))
                        this.OperateTypeDict.Add(MediaType.PhotoVideo.ToString(), MediaType.PhotoVideo);
                    break;
                case "App":
                    if (!this.OperateTypeDict.ContainsKey(MediaType.App.ToString()))
                        this.OperateTypeDict.Add(MediaType.App.ToString(), MediaType.App);
                    break;
                default:
                    //Import defalut type
                    if (!this.OperateTypeDict.ContainsKey(MediaType.Audio.ToString()))
                        this.OperateTypeDict.Add(MediaType.Audio.ToString(), MediaType.Audio);
                    break;
            }
        }


        #region Transfer progress event

        /// <summary>
        /// Send transfer file count evetn
        /// </summary>
        /// <param name="transCount"></param>
        protected virtual void OnTransferFileCountEvent(double transCount)
        {
            if (TransferFileCountEvent != null) TransferFileCountEvent(transCount);
        }

        /// <summary>
        /// Send current Transfer MediaType
        /// </summary>
        /// <param name="typeName"></param>
        protected virtual void OnCurrentTransferTypeEvent(string typeName)
        {
            if (CurrentTransferTypeEvent != null) CurrentTransferTypeEvent(typeName);
        }

        /// <summary>
        /// Send start progress event
        /// </summary>
        protected virtual void OnStartProgressEvent()
        {
            if (StartProgressEvent != null)
                StartProgressEvent();
        }

        /// <summary>
        /// Send progress value event
        /// </summary>
        /// <param name="transVal"></param>
        protected virtual void OnProgressValueEvent(long transVal)
        {
            if (ProgressValueEvent != null)
                ProgressValueEvent(transVal);
        }

        /// <summary>
        /// Send progress error event
        /// </summary>
        /// <param name="messID"></param>
        protected virtual void OnFileErrorMessageEvent(string messID, params object[] parms)
        {
            if (FileErrorMessageEvent != null)
                FileErrorMessageEvent(messID, parms);
        }

        //Send Sync cig error code
        protected virtual void OnSyncCigErrorMsgEvent(int errorCode)
        {
            if (SyncCigErrorMsgEvent != null) SyncCigErrorMsgEvent(errorCode);
        }

        // On pass code event
        protected virtual void OnInputPassCodeMessageEvent(IPhone ipod)
        {
            if (InputPassCodeMessageEvent != null) InputPassCodeMessageEvent(ipod);
        }

        /// <summary>
        /// Send progress file name event
        /// </summary>
        /// <param name="fileName"></param>
        protected virtual void OnProgressFileNameEvent(string fileName)
        {
            if (ProgressFileNameEvent != null)
                ProgressFileNameEvent(fileName);
        }

        /// <summary>
        /// Send progress message event
        /// </summary>
        /// <param name="messID"></param>
        protected virtual void OnFileProgressMessageEvent(string messID, params object[] parms)
        {
            if (FileProgressMessageEvent != null)
                FileProgressMessageEvent(messID, parms);
        }

        /// <summary>
        /// Send total message event
        /// </summary>
        /// <param name="transVal"></param>
        /// <param name="status"></param>
        protected virtual void OnFileTotalProgressMessageEvent(string messID, params object[] parms)
        {
            if (FileTotalProgressMessageEvent != null)
                FileTotalProgressMessageEvent(messID, parms);
        }

        /// <summary>
        /// Send progress file event
        /// </summary>
        public virtual void OnFileProgressCompleteEvent(string messID, bool closeflag, params object[] parms)
        {
            if (FileProgressCompleteEvent != null)
            {
                // Subscribers get one array of two items: the close flag, then the original parms
                // array nested inside it, not spread out.
                FileProgressCompleteEvent(messID, new object[] { closeflag, parms });
                // Ending the sync and collecting happen only when someone subscribes. With no
                // handler the device sync is not ended here.
                this.EndSync();
                GC.Collect();
            }
        }

        /// <summary>
        /// Send cancel sync event
        /// </summary>
        protected virtual void OnSyncCancelled(object sender, EventArgs e)
        {
            // The flag is set before subscribers are told, so a handler that reads ThreadBreak
            // already sees the cancel.
            this.threadBreak = true;
            if (CancelSyncEvent != null)
                CancelSyncEvent();
        }

        /// <summary>
        /// Raise file copy progress event
        /// </summary>
        /// <param name="transVal"></param>
        protected virtual void OnFileCopyProgress(long totalsize, long copiedsize, int byteCopy)
        {
            this.currentFileSize = totalsize;
            this.currentFileCopidSize = copiedsize;

            if (totalsize > 0)
            {
                // The percentage is worked out but neither stored nor raised, so subscribers get
                // no percent value from this method.
                double procentOfCopied = Convert.ToDouble((double)copiedsize / (double)totalsize * 100);
            }
            // CopidByte only ever grows for the life of this instance and feeds the rate in
            // CalculateTimer_Elapsed, so byteCopy should be the bytes of this chunk, not a running
            // total.
            this.CopidByte += byteCopy;

            //Calculate Estimated Time
            if (TransferRate > 0)
            {
                // Estimated time is the whole batch size, not the part still left, divided by the
                // current rate, floored to a whole number. For example, 50,000,000 bytes at
                // 2,000,000 per unit gives 25. Round-tripping through a string can throw if the
                // quotient does not fit a long.
                TotalTime = long.Parse(System.Math.Floor(transTotalSize / TransferRate).ToString());
            }
            else
                TotalTime = 0;
        }

        //Creat Track completed
        protected virtual void OnTrackCreateCompletedEvent(object completedObject)
        {
            if (TrackCreateCompletedEvent != null) TrackCreateCompletedEvent(completedObject);
        }

        //Check Track is exist
        protected virtual void OnTrackFileIsExistEvent(bool IsExist, int TrackId)
        {
            if (TrackFileIsExistEvent != null) TrackFileIsExistEvent(IsExist, TrackId);
        }

        #endregion

        #endregion

        #region Constrator and Dispose

        /// <summary>
        /// Constrator
        /// </summary>
        protected AbstractProgress() { }

        //Dispose
        public void Dispose()
        {
            // Dispose is not guarded against repeat calls. A second call runs EndSync again with
            // currPod already null.
            this.OnDispose();
        }


        /// <summary>
        /// On Dispose
        /// </summary>
        protected virtual void OnDispose()
        {
            //End sync
            this.EndSync();

            //Clean transfer progress cache
            this.CleanTransferData();
        }

        //Clean transfer data
        private void CleanTransferData()
        {
            // Runs after EndSync, which needs currPod. Clearing currPod first would skip ending
            // the device sync.
            this.CtrType = SyncCtrType.None;
            //Reset current instance
            this.currPod = null;
            this.SourceIdentify = null;
            this.DesIdentify = null;           
            // Imported kinds are forgotten, so reusing this instance starts with no recorded
            // types.
            this.OperateTypeDict.Clear();

            //Destory calc timer
            if (this.CalculateTimer != null)
            {
                // The timer is disposed and set to null, so a later EndSync skips stopping it
                // rather than touching a disposed timer.
                this.CalculateTimer.Dispose();
                this.CalculateTimer = null;
            }

            GC.Collect();
        }
        #endregion

        #region Abtrack methods

        /// <summary>
        /// Prepare data
        /// </summary>
        /// <returns></returns>
        public abstract bool PrepareData();

        /// <summary>
        /// Start transfer
        /// </summary>
        public abstract void StartTransfer();
        #endregion

        #region Public methods

        /// <summary>
        /// Start progress. False when an error ended it before its complete event was raised.
        /// </summary>
        public virtual bool startProgress()
        {
            //Init thread handle
            this.threadHandle = Thread.CurrentThread;
            // Every failure ends the sync and is only logged. Nothing is rethrown to the caller
            // and no error event is raised here.
            try
            {
                //Check whell can start
                if (this.PrepareData())
                {
                    //Start transfer
                    this.StartTransfer();
                }
                else
                {
                    //Fire progress complete event
                    this.OnFileProgressCompleteEvent("MSG_COM_Transfer_Completed", false, null);
                    // The complete event already calls EndSync when it has a subscriber, so
                    // EndSync can run twice on this path. EndSync must therefore tolerate repeated
                    // calls.
                    this.EndSync();
                    ToolsHelper.SysLog.LogMessager.WriteDebug("Prepare Data is Error. " +
                        "StackTrace: AbstractProgress.");
                }
                return true;
            }
            catch (SyncLibrary.Exceptions.BaseCalrivioTransLibException ex)
            {
                // Library exceptions and all other exceptions are handled the same way, by logging
                // at info level and ending the sync.
                ToolsHelper.SysLog.LogMessager.WriteInfo(string.Format(
                           "StackTrace:{0}---Message:{1}",
                           ex.StackTrace, ex.Message));
                this.EndSync();
                return false;
            }
            catch (Exception ex)
            {
                ToolsHelper.SysLog.LogMessager.WriteInfo(string.Format(
                    "StackTrace:{0}---Message:{1}",
                    ex.StackTrace, ex.Message));
                this.EndSync();
                return false;
            }
        }
        #endregion
    }
}
