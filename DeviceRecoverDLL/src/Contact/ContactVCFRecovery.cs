using System.Collections.Generic;
using SqliteDAO.Model;

namespace DeviceRecoverDLL.RecoveryDevice.Contact
{
    /// <summary>
    /// VCF export of one contact per file; the card itself is written by FormatHelpers' VCFHelper.
    /// </summary>
    class ContactVCFRecovery : DetailBaseRecovery
    {
        public override string GetFileName(DataBaseModel model)
        {
            ContactDALModel contactModel = model as ContactDALModel;
            return contactModel == null ? "" : ToolsHelper.Tool.Tools.CorrectFileName(contactModel.ContactName);
        }

        public override List<string> CreateDataContent(DataBaseModel model)
        {
            return new FormatHelpers.Contact.VCFHelper().CreateOneVcfData(ContactRecover.ConvertToIosModel(model as ContactDALModel));
        }
    }
}
