/*
 * Lists the pieces an HTML export is built from: a name plus the head, body and closing lines.
 */
using System.Collections.Generic;

namespace DeviceRecoverDLL.Interface
{
    /// <summary>
    /// HTML 格式导出
    /// </summary>
    public interface IRecoveryHTML
    {
        string GetRecoveryItemName();
        List<string> GenerateHeadHtml();
        List<string> GenerateBodyHtml();
        List<string> GenerateEndHtml();
    }
}
