namespace SqliteDAO.DataBaseHelper
{
    /// <summary>
    /// Result codes of backup file operations; kMBErrorNoSpace is the full-disk code that
    /// ToolsHelper.Tool.Tools.TryCopyFile returns.
    /// </summary>
    public enum ErrorCode
    {
        kNoError = 0,
        kMBErrorNoSpace = -39
    }
}
