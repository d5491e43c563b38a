using AndroidTransfer.ViewModel;
using SqliteDAO.Model;

namespace AndroidTransfer.Model
{
    /// <summary>A row of the device's call history list, read from its backup.</summary>
    public class CallHistoryItemModel : ViewModelBase
    {
        public CallHistoryModel _callHistoryModel;

        public CallHistoryItemModel(CallHistoryModel callHistory)
        {
            _callHistoryModel = callHistory;
        }
    }
}
