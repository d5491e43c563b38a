/*
 * Describes one message attachment by name, path, type text, int size and creation time, all as
 * plain auto-properties.
 */
using System;

namespace SqliteDAO.Model {
    public class SMSAttachFileModel {

        public string SMSAttachFileName { get; set; }

        public string SMSAttachFilePath { get; set; }

        public string AttachmentType { get; set; }

        public int AttachmentSize { get; set; }

        public DateTime CreateTime { get; set; }
    }
}
