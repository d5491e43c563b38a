/*
 * Holds one browser history row with its title, visit data and redirect links, and inherits
 * selection, deletion and backup-location state from DataBaseModel. Defaults differ by field: ids
 * start at -1, Title and the destination URL start as "--", the source URL and DomainExpansion
 * start empty, and VisitCount starts at 1.
 */
namespace SqliteDAO.Model {
    public class SafariHistoryModel:DataBaseModel {
        private int _rowId = -1;
        public int RowId {
            get {
                return _rowId;
            }

            set {
                _rowId = value;
            }
        }

        private string _title = "--";
        public string Title {
            get {
                return _title;
            }

            set {
                _title = value;
            }
        }

        private string _domainExpansion = "";
        public string DomainExpansion {
            get {
                return _domainExpansion;
            }

            set {
                _domainExpansion = value;
            }
        }

        /// <summary>
        /// RedirectSourceId and RedirectDestinationId start at -1, and the URL fields are set on
        /// their own. A row can therefore have an id of -1 with a filled URL.
        /// </summary>
        private int _redirectSourceId = -1;
        public int RedirectSourceId {
            get {
                return _redirectSourceId;
            }

            set {
                _redirectSourceId = value;
            }
        }

        private int _redirectDestinationId = -1;
        public int RedirectDestinationId {
            get {
                return _redirectDestinationId;
            }

            set {
                _redirectDestinationId = value;
            }
        }

        private string _redirectDistinationUrl = "--";
        public string RedirectDistinationUrl {
            get {
                return _redirectDistinationUrl;
            }

            set {
                _redirectDistinationUrl = value;
            }
        }

        private string _redirectSourceUrl = "";
        public string RedirectSourceUrl {
            get {
                return _redirectSourceUrl;
            }

            set {
                _redirectSourceUrl = value;
            }
        }

        /// <summary>
        /// Starts at 1, not 0, so a row whose count was never set reads as one visit.
        /// </summary>
        private int _visitCount = 1;
        public int VisitCount {
            get {
                return _visitCount;
            }

            set {
                _visitCount = value;
            }
        }

        /// <summary>
        /// Raw bytes that start null. This class does not parse them or relate them to VisitCount.
        /// </summary>
        private byte[] dailiyVisitCount;
        public byte[] DailiyVisitCount {
            get {
                return dailiyVisitCount;
            }

            set {
                dailiyVisitCount = value;
            }
        }

        /// <summary>
        /// A double with a default of 0, and this class fixes no unit for it.
        /// </summary>
        private double _lastVisitDate=0;
        public double LastVisitDate {
            get {
                return _lastVisitDate;
            }

            set {
                _lastVisitDate = value;
            }
        }
        private string dataGuid;
        public string DataGuid {
            get {
                return dataGuid;
            }
            set {
                dataGuid = value;
            }
        }
    }
}
