/*
 * Stores a batch of log messages as rows of table t_log in one database transaction, using the
 * connection string and provider from LoggerServer.Config.
 */
using System.Collections.Generic;
using FluentData;
using System.Linq.Expressions;

namespace CybeTia.Utility
{
    #region 数据库写入
    public class DbLog : ILog
    {
        public void Write(List<LogMessage> messages)
        {
            // DbProviderType is nullable, and .Value throws when it is unset.
            var Db = new DbContext().ConnectionString(LoggerServer.Config.ConnectionString, LoggerServer.Config.DbProviderType.Value).UseTransaction(true);
            try
            {
                foreach (var message in messages)
                {
                    Db.Insert<LogMessage>("t_log", message).AutoMap().Execute();
                }
                // A failing insert skips Commit and the exception reaches the caller.
                Db.Commit();
            }
            finally
            {
                if (Db != null)
                    Db.Dispose();
            }
        }
    }
    #endregion
}
