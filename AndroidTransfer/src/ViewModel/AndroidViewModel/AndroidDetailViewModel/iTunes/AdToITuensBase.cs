/*
 * Holds the shared state and plumbing for the per-media iTunes exports. Subclasses run the item
 * loop in ToiTunes and pass CopyFileToiTunes as the export callback. That callback exports the
 * item stored in _exportObject through the communicator and then calls the overridable
 * FileFormatConvert. The constructor subscribes to the communicator's progress and item events,
 * and progress is rescaled over the whole batch using the size fields. To pause, a caller sets
 * IsSuspend, the worker blocks in CheckSuspendThread, and ResetThread releases it.
 */
using AdHttpCommLibrary.Communicate;
using AndroidTransfer.Export;
using AndroidTransfer.Model;
using AndroidTransfer.Utilities;
using AndroidTransfer.ViewModel.ControlViewModel;
using ToolsHelper.ResultData;
using ToolsHelper.SysLog;
using System;
using System.Threading;

namespace AndroidTransfer.ViewModel.AndroidViewModel.AndroidDetailViewModel.iTunes
{
    public abstract class AdToiTunesBase
    {
        /// <summary>
        /// Created anew by each ToiTunes call; the FileFormatConvert handlers add files to the
        /// library through it.
        /// </summary>
        protected ExportToiTunesManager exportToiTunesManager;
        protected BaseHttpCommunicate _mediaCommunicate;
        /// <summary>
        /// Subclasses set this to a one-item list before each export; CopyFileToiTunes returns -1
        /// while it is null.
        /// </summary>
        protected Object _exportObject;
        protected Int64 _totalSize;
        protected Int64 _completeSize;
        protected Int64 _currentSize;
        /// <summary>
        /// Set from the manager's TransferResultEvent and rounded to the nearest int.
        /// </summary>
        public int successCount;
        public AdToiTunesBase(BaseHttpCommunicate mediaCommunicate)
        {
            _mediaCommunicate = mediaCommunicate;
            _mediaCommunicate.TransferProgressEvent += MediaCommunicate_TransferProgressEvent;
            _mediaCommunicate.SingleTransferItemEvent += MediaCommunicate_SingleTransferItemEvent;
        }


        private bool _isSkip = false;

        public bool IsSkip
        {
            get
            {
                return _isSkip;
            }
            set
            {
                _isSkip = value;
            }
        }

        private bool _isSuspend = false;

        public bool IsSuspend
        {
            get { return _isSuspend; }
            set { _isSuspend = value; }
        }

        /// <summary>
        /// Blocks only when IsSuspend is set. The event starts unsignaled. If ResetThread ran while
        /// nothing was waiting, the next wait returns at once and resets the event.
        /// </summary>
        public void CheckSuspendThread()
        {
            if (IsSuspend)
            {
                if (autoReset != null)
                {
                    autoReset.WaitOne();
                }
            }
        }

        /// <summary>
        /// Signals before clearing IsSuspend, so a worker blocked in CheckSuspendThread is
        /// released.
        /// </summary>
        public void ResetThread()
        {
            if (autoReset != null)
            {
                autoReset.Set();
            }
            IsSuspend = false;
        }

        AutoResetEvent autoReset = new AutoResetEvent(false);

        public abstract void ToiTunes(MenuItemModel menuItemModel, object exportObject);



        /// <summary>
        /// Default with no conversion: adds the exported file straight to the library and reports
        /// true.
        /// </summary>
        public virtual bool FileFormatConvert(Target target)
        {
            if (exportToiTunesManager != null)
            {
                exportToiTunesManager.AddFileToiTunesLib(target);
            }
            return true;
        }

        /// <summary>
        /// Returns 0 on success and -3 when a skip is flagged after the export. It returns -1 when
        /// the communicator or the export object is missing, or when conversion reports false.
        /// IsSkip stays set on -3, so the caller's next loop pass records the remaining items as
        /// skipped.
        /// </summary>
        public int CopyFileToiTunes(Source source, Target target)
        {
            if ((_mediaCommunicate != null) && (_exportObject != null))
            {
                _mediaCommunicate.Export(target.TargetDir, _exportObject);
                CheckSuspendThread();
                if (IsSkip)
                {
                    LogMessager.WriteInfo("toiTunes:Convert format was stopped by user");
                    return -3;
                }
                if (FileFormatConvert(target))
                {
                    return 0;
                }
                else
                {
                    LogMessager.WriteInfo("toiTunes:Convert format failed");
                    return -1;
                }
            }
            else
            {
                return -1;
            }
        }

        #region transfer event
        public delegate void TransferProgressHandler(double progress);
        public event TransferProgressHandler TransferProgressEvent;
        protected void MediaCommunicate_TransferProgressEvent(double progress)
        {
            if (TransferProgressEvent != null)
            {
                // This is the fraction of the batch done. With _totalSize 300, _completeSize 100,
                // _currentSize 100 and progress 50, it gives (100 + 50) / 300 = 0.5. With
                // _totalSize 0, the double division gives NaN or infinity instead of throwing.
                double pe = (double)(_completeSize + _currentSize * progress * 0.01) / _totalSize;
                TransferProgressEvent(pe);
            }
        }

        public delegate void SingleTransferItemHandler(string itemName);
        public event SingleTransferItemHandler SingleTransferItemEvent;
        protected void MediaCommunicate_SingleTransferItemEvent(string name)
        {
            if (SingleTransferItemEvent != null)
            {
                SingleTransferItemEvent(name);
            }
        }

        public delegate void SingleTransferItemErrorHandler(string message, string errorCode);
        public event SingleTransferItemErrorHandler SingleTransferItemErrorEvent;

        public delegate void SingleTransferSuccessHandler(bool isSucess, int count, int totalCount);
        public event SingleTransferSuccessHandler SingleTransferSuccessEvent;

        public delegate void ConvertProcessHandler(short process);
        public event ConvertProcessHandler ConvertProcessEvent;
        protected void ConvertProcess(short process)
        {
            if (ConvertProcessEvent != null)
            {
                // Values above 100 are capped at 100; lower values, negatives included, pass
                // through.
                process = process > 100 ? (short)100 : process;
                ConvertProcessEvent(process);
            }
        }
        #endregion
    }

    public class Source
    {
    }

    public class Target
    {
        public string TargetDir { get; set; }
        public string FullFileName { get; set; }
        public string Album { get; set; }
        public string Artist { get; set; }
    }

    public class PrimaryInfo
    {
        public string SourcePath
        { get; set; }
        public string Name { get; set; }
        public string Extension { get; set; }
        public string Album { get; set; }
        public string Artist { get; set; }
    }

}
