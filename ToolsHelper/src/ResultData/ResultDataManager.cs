using System.Collections.Generic;
using ToolsHelper.Model;

namespace ToolsHelper.ResultData
{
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

        public List<ResultModel> FailedCollection { get; } = new List<ResultModel>();
        public List<ResultModel> SkipCollection { get; } = new List<ResultModel>();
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

        /// <summary>
        /// Every item the transfer handled: succeeded, failed or skipped.
        /// </summary>
        public int TotalCount
        {
            get { return SuccessCount + FailedCount + SkipCount; }
        }

        /// <summary>
        /// Without a reason key a failure shows as "-1" (failed) and a skip as "-2" (skipped).
        /// </summary>
        public void AddFailedToCollection(string name, string reasonKey = "-1")
        {
            lock (itemLock)
                FailedCollection.Add(new ResultModel { ResultMessage = name, Reason = reasonKey });
        }

        public void AddSkipToCollection(string name, string reasonKey = "-2")
        {
            lock (itemLock)
                SkipCollection.Add(new ResultModel { ResultMessage = name, Reason = reasonKey });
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
