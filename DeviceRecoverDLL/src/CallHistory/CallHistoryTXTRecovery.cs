/*
 * Builds the plain-text lines for one call record in the call history text export.
 * CreateDataContent starts with a title from GetFileName, then adds the separator and column
 * header from CreateTxtFileHeadData. Next comes one tab-separated row of number, call type, time
 * and duration, and the block ends with two line-break entries. Every value in the row passes
 * through ConvertContent, which is inherited from DetailBaseRecovery.
 */
using DeviceRecoverDLL.Interface;
using SqliteDAO.Model;
using System.Collections.Generic;

namespace DeviceRecoverDLL.RecoveryDevice.CallHistory
{
    class CallHistoryTXTRecovery : DetailBaseRecovery, IRecoveryTXT
    {

        #region 公共接口实现方法
        /// <summary>
        /// 返回数据类型名字
        /// </summary>
        /// <returns></returns>
        public string GetRecoveryItemName()
        {
            return "CallHistory";
        }

        /// <summary>
        /// 创建文本文件（txt）头数据信息
        /// </summary>
        /// <returns></returns>
        public List<string> CreateTxtFileHeadData()
        {
            return new List<string>() { "-------------------------------------------------------------------------------------------------------------------",
            "Number\tType\tCall Time\tDuration"};
        }

        /// <summary>
        /// 返回备份文件名
        /// </summary>
        /// <param name="model">数据</param>
        /// <returns></returns>
        public override string GetFileName(DataBaseModel model)
        {
            // Expects a CallHistoryModel, since the as cast is not checked. When the record has no
            // Name, the title uses the Address instead, and either value goes through
            // CorrectFileName.
            CallHistoryModel DataModel = model as CallHistoryModel;
            if (string.IsNullOrEmpty(DataModel.Name))
            {
                return ToolsHelper.Tool.Tools.CorrectFileName(DataModel.Address);
            }
            else
            {
                return ToolsHelper.Tool.Tools.CorrectFileName(DataModel.Name);
            }

        }
        /// <summary>
        /// 返回相应格式的备份文件的内容
        /// </summary>
        /// <param name="model">数据</param>
        /// <returns></returns>
        public override List<string> CreateDataContent(DataBaseModel model)
        {
            CallHistoryModel DataModel = model as CallHistoryModel;
            List<string> dataList = new List<string>();
            dataList.Add(GetFileName(model));
            dataList.AddRange(CreateTxtFileHeadData());
            // The column order must match the header line: Address under Number, CallingType under
            // Type, DateText under Call Time and DurationText under Duration.
            dataList.Add(ConvertContent(DataModel.Address) + "\t"
                + ConvertContent(DataModel.CallingType.ToString()) + "\t"
                + ConvertContent(DataModel.DateText) + "\t"
                + ConvertContent(DataModel.DurationText)
                );
            // Two separate break entries end each call's block, so consecutive blocks in a group's
            // file stay apart.
            dataList.Add("\r\n");
            dataList.Add("\r\n");
            return dataList;
        }
        #endregion


    }
}
