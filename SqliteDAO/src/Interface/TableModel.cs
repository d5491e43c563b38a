namespace SqliteDAO.Interface
{
    /// <summary>
    /// One column of a table, as PRAGMA table_info reports it.
    /// </summary>
    public class TableModel
    {
        public int Cid { get; set; }
        public string Name { get; set; }
        public string Type { get; set; }
    }
}
