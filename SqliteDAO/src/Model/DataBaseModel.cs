/*
 * Base class for the row models that derive from it. It holds each row's deleted and selected
 * marks, an integer DataType, and where the row came from in a backup: BackupPath, EncryptionPath,
 * an MBFileRecord and an AbstractData reference.
 */
using iOSBackup.Manifest.Model;
using SqliteDAO.DeviceData;

namespace SqliteDAO.Model {
    public class DataBaseModel {
        private bool _isDeleteData;
        public bool IsDeleteData {
            get {
                return _isDeleteData;
            }

            set {
                _isDeleteData = value;
            }
        }

        private bool _isSelected = false;
        public bool IsSelected {
            get {
                return _isSelected;
            }

            set {
                _isSelected = value;
            }
        }

        /// <summary>
        /// Starts at -1, so a model whose type was never set can be told apart from type 0.
        /// </summary>
        public int DataType { get; set; } = -1;

        public AbstractData SQLiteDAL { get; set; }

        public MBFileRecord MBFile { get; set; }

        public string EncryptionPath { get; set; }

        private string _backupPath = "";
        public string BackupPath {
            get {
                return _backupPath;
            }

            set {
                _backupPath = value;
            }
        }
    }
}
