/*
 * Lists what a text export supplies: an item name and the header lines written before the data.
 */
using System.Collections.Generic;

namespace DeviceRecoverDLL.Interface
{
    /// <summary>
    /// TXT 格式导出
    /// </summary>
    public interface IRecoveryTXT
    {
        string GetRecoveryItemName();
        List<string> CreateTxtFileHeadData();
    }
}
