using System.Linq;
using System.Text;

namespace SqliteDAO.Interface
{
    public enum SqlType
    {
        Select,
        Insert
    }

    /// <summary>
    /// Builds a select or an insert statement from a comma separated column list; insert values
    /// are the parameters @column.
    /// </summary>
    public static class SqlCreater
    {
        public static string CreateSql(SqlType sqlType, string tableName, StringBuilder fields)
        {
            string columns = fields.ToString();
            if (sqlType == SqlType.Select)
            {
                return "select " + columns + " from " + tableName;
            }
            string values = string.Join(",", columns.Split(',').Select(c => "@" + c.Trim()));
            return "insert into " + tableName + "(" + columns + ") values(" + values + ")";
        }
    }
}
