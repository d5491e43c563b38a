/*
 * A lightweight record with a type, a guid, a title, a row id and a double ModifyData, plus an
 * optional nested MessageList of the same type.
 */
using System;
using System.Collections.Generic;

namespace SqliteDAO.Model {
   public class IncreasseModel {
        /// <summary>
        /// A public delegate field, not an event, so any holder can replace or invoke it.
        /// GetCloneData leaves it null on the copy.
        /// </summary>
        public Func<IncreasseModel, string> MeasureGuidEvent;

        /// <summary>
        /// Copies DataGuid, DataType, ModifyData, Title and RowID, and rebuilds MessageList one
        /// level deep while dropping entries whose DataType is 1. For example, a list with types 0,
        /// 1 and 2 clones to two entries. A null list stays null. It does not copy the entries' own
        /// lists, IsCompared, ChatIdentifier, ServiceName or MeasureGuidEvent.
        /// </summary>
        public IncreasseModel GetCloneData()
        {
            var dataModel = new IncreasseModel()
            {
                DataGuid = this.DataGuid,
                DataType = this.DataType,
                ModifyData = this.ModifyData,
                Title = this.Title,
                RowID = this.RowID
            };

            if (this.MessageList != null)
            {
                dataModel.MessageList = new List<IncreasseModel>();
                for (int i = 0; i < this.MessageList.Count; i++)
                {
                    if (this.MessageList[i].DataType != 1)
                    {
                        IncreasseModel cloneModel = new IncreasseModel();
                        cloneModel.DataGuid = this.MessageList[i].DataGuid;
                        cloneModel.DataType = this.MessageList[i].DataType;
                        cloneModel.ModifyData = this.MessageList[i].ModifyData;
                        cloneModel.Title = this.MessageList[i].Title;
                        cloneModel.RowID = this.MessageList[i].RowID;

                        dataModel.MessageList.Add(cloneModel);
                    }
                }
            }
            return dataModel;
        }
        public int DataType { get; set; } = -1;

        public string DataGuid { get; set; }

        public double ModifyData { get; set; }

        public string Title { get; set; }

        public int RowID { get; set; }
        public List<IncreasseModel> MessageList { get; set; }
        
        public bool IsCompared { get; set; }

        public string ChatIdentifier { get; set; }

        public string ServiceName { get; set; }
    }
}
