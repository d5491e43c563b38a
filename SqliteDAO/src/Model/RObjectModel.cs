/*
 * An internal record whose properties can be set only inside its own assembly. Each property reads
 * its type's default, 0 or null, until assigned.
 */
namespace SqliteDAO.Model {
    internal class RObjectModel {
        public int ZENT { get; internal set; }
        public string ZTitle { get; internal set; }
        public double ZENDDATE { get; internal set; }
        public double ZCOMPLETIONDATE { get; internal set; }
        public int ZREMINDER { get; internal set; }
        public int ZTRIGGER { get; internal set; }
        public int ZPK { get; internal set; }
        public string ZLOCATIONUID { get; internal set; }
        public int ZREMINDER4 { get; internal set; }
    }
}
