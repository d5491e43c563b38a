using System.Collections.Generic;

namespace ToolsHelper.ResultData
{
    /// <summary>
    /// One item that a transfer failed on or skipped, with the language key of the reason.
    /// </summary>
    public class ResultDataItem
    {
        public string Name { get; set; }
        public string ReasonKey { get; set; }
    }

    /// <summary>
    /// Outcome of one transferred item.
    /// </summary>
    public enum EnumTransferResult
    {
        Note_SUCCESS,
        REPEAT
    }

    /// <summary>
    /// Collects the outcome of the running transfer (successes, failures, skips) for its summary.
    /// </summary>
    public class ResultDataManager
    {
        private static ResultDataManager _instence;
        private readonly object itemLock = new object();

        public static ResultDataManager getInstence()
        {
            if (_instence == null)
                _instence = new ResultDataManager();
            return _instence;
        }

        public List<ResultDataItem> FailedCollection { get; } = new List<ResultDataItem>();
        public List<ResultDataItem> SkipCollection { get; } = new List<ResultDataItem>();
        public int SuccessCount { get; set; }

        /// <summary>
        /// While false, ReleaseResultData keeps the collected data (a transfer is filling it).
        /// </summary>
        public bool isCanReleaseData { get; set; } = true;

        public int FailedCount
        {
            get { lock (itemLock) return FailedCollection.Count; }
        }

        public int SkipCount
        {
            get { lock (itemLock) return SkipCollection.Count; }
        }

        public void AddFailedToCollection(string name, string reasonKey = null)
        {
            lock (itemLock)
                FailedCollection.Add(new ResultDataItem { Name = name, ReasonKey = reasonKey });
        }

        public void AddSkipToCollection(string name, string reasonKey = null)
        {
            lock (itemLock)
                SkipCollection.Add(new ResultDataItem { Name = name, ReasonKey = reasonKey });
        }

        /// <summary>
        /// A repeated item counts as skipped, any other result as a success.
        /// </summary>
        public void AddTransferResult(EnumTransferResult result, string name)
        {
            if (result == EnumTransferResult.REPEAT)
                AddSkipToCollection(name, result.ToString());
            else
                lock (itemLock)
                    SuccessCount++;
        }

        public void ReleaseResultData()
        {
            if (!isCanReleaseData)
                return;
            lock (itemLock)
            {
                FailedCollection.Clear();
                SkipCollection.Clear();
                SuccessCount = 0;
            }
        }
    }
}
