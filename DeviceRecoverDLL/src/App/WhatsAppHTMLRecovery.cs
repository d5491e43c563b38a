using System.Collections.Generic;
using SqliteDAO.Model;
using SqliteDAO.Model.AppDataModel;

namespace DeviceRecoverDLL.RecoveryDevice.App
{
    /// <summary>
    /// Names the HTML/PDF file of a WhatsApp session; the page itself is written by HtmlCreater.
    /// </summary>
    class WhatsAppHTMLRecovery : DetailBaseRecovery
    {
        public string GetWFileName(ChatSessionModel model)
        {
            return ToolsHelper.Tool.Tools.CorrectFileName(model.ChatName);
        }

        public override string GetFileName(DataBaseModel model)
        {
            return GetWFileName(model as ChatSessionModel);
        }

        public override List<string> CreateDataContent(DataBaseModel model)
        {
            return null;
        }
    }
}
