using System.Collections.Generic;
using System.Data.SQLite;
using System.Reflection;
using System.Runtime.Serialization;
using IPhoneConnector;

namespace SyncLibrary.Tests
{
    static class DeviceStandIn
    {
        /// <summary>
        /// An IPhone that is not connected, with the version and lockdown values a connection would
        /// have read. Only the calls that read those values may be made on it.
        /// </summary>
        public static IPhone Disconnected(string productVersion, Dictionary<string, string> properties = null)
        {
            IPhone phone = (IPhone)FormatterServices.GetUninitializedObject(typeof(IPhone));
            typeof(IPhone).GetField("_productVersion", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(phone, productVersion);
            phone.IPhoneProperty = properties;
            return phone;
        }

        public static void Execute(string databasePath, string sql)
        {
            using (SQLiteConnection connection = new SQLiteConnection("Data Source=" + databasePath + ";Version=3;"))
            {
                connection.Open();
                using (SQLiteCommand command = new SQLiteCommand(sql, connection))
                {
                    command.ExecuteNonQuery();
                }
            }
        }
    }
}
