// Stands in for CommonModelLibrary.WindowModel of the absent CommonModelLibrary: the numbers the
// transfer-restart bookkeeping uses for a data category and for the step a transfer stopped at.
namespace CommonModelLibrary.WindowModel
{
    /// <summary>Category numbers of failed items (the message import passes 10 for SMS).</summary>
    public enum CategoryDataType
    {
        App = 1,
        Music,
        Calendar,
        CallHistory,
        Contact,
        Documents,
        iBooks,
        Photo,
        Ringtones,
        SMS,
        VideoPhoto
    }

    /// <summary>Steps of a backup-to-Android transfer: 1 download, 2 analyse, 3 prepare, 4 push to the phone's app.</summary>
    public enum TransferStep
    {
        PusgAppSuccessData = 4
    }
}
