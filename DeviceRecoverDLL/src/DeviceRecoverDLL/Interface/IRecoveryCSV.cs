namespace DeviceRecoverDLL.Interface
{
    /// <summary>
    /// CSV 格式导出
    /// </summary>
    public interface IRecoveryCSV
    {
        string GetRecoveryItemName();
        string CreateCSVFileHeadData();
    }
}
