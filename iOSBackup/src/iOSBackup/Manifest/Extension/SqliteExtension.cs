using System;
using System.Data.SQLite;
using System.Diagnostics;

namespace iOSBackup.Manifest.Extension
{
    /// <summary>
    /// Runs an action inside a transaction on the command's connection, which must already be open.
    /// The transaction commits if the action returns normally. On an exception it rolls back, logs
    /// a trace warning and does not rethrow, so callers cannot tell success from rollback.
    /// </summary>
    public static class SqliteExtension
    {
        internal static void OpenTransAction(this SQLiteCommand cmd, Action action)
        {
            using (SQLiteTransaction tran = cmd.Connection.BeginTransaction())
            {
                try
                {
                    if (action != null)
                        action.Invoke();
                    tran.Commit();
                }
                catch (Exception ex)
                {
                    tran.Rollback();
                    Trace.TraceWarning($"sqlite transaction ex:{ex}");
                }
            }
        }
    }
}
