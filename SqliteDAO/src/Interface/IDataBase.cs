namespace SqliteDAO.Interface
{
    /// <summary>
    /// Marks a class that reads one database of an iOS backup.
    /// </summary>
    public interface IDataBase
    {
    }
}
