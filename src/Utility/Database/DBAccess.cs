/*
 * Wraps one ADO.NET connection created through a DbProviderFactory and runs stored procedures or
 * SQL text on it, returning results through out parameters instead of throwing. Every RunProcess
 * overload follows the same sequence: Open, build a command bound to the shared connection,
 * execute or fill, then Close in a finally block, so the connection stays open only for the span
 * of one call. Failures come back as a false return plus an ErrInfo whose Value is ConnErr when
 * opening fails, or SqlErr with the exception in DBError when building or executing fails. The
 * CreateDbParameter overloads produce provider-specific parameters to pass into those calls.
 */
using System;
using System.Data;
using System.Data.Common;

namespace CybeTia.Utility.Database
{
    /// <summary>
    /// Close leaves the instance usable for further RunProcess calls, while Dispose releases the
    /// connection object itself.
    /// </summary>
    public class DBAccess : IDisposable
    {
        /// <summary>
        /// provString is kept after construction because BuildIntCommand compares it to decide
        /// whether to append a return-value parameter.
        /// </summary>
        string provString, connString;
        /// <summary>
        /// Factory for every connection, command, adapter and parameter this class creates, so all
        /// of them come from the same provider.
        /// </summary>
        DbProviderFactory provider;
        /// <summary>
        /// Created once in the constructor and shared by every command; it is opened and closed
        /// around each RunProcess call.
        /// </summary>
        private DbConnection conn;
        #region Init
        /// <summary>
        /// Defaults to the SQL Server provider name; the connection is created and given its string
        /// but not opened here, and GetFactory throws if the provider name is not registered.
        /// </summary>
        public DBAccess(string ConnString)
        {
            provString = "System.Data.SqlClient";
            this.connString = ConnString;
            this.provider = DbProviderFactories.GetFactory(provString);
            this.conn = provider.CreateConnection();
            this.conn.ConnectionString = connString;
        }
        /// <summary>
        /// Same steps with an explicit provider invariant name; any name other than
        /// System.Data.SqlClient means BuildIntCommand adds no return-value parameter.
        /// </summary>
        public DBAccess(string ConnString, string ProvString)
        {
            provString = ProvString;
            this.connString = ConnString;
            this.provider = DbProviderFactories.GetFactory(provString);
            this.conn = provider.CreateConnection();
            this.conn.ConnectionString = connString;
        }
        #endregion
        /// <summary>
        /// Lets callers create further provider objects, such as parameters or adapters, that match
        /// this connection's provider.
        /// </summary>
        public DbProviderFactory GetProvider
        {
            get
            {
                return this.provider;
            }
        }
        #region Database Operating
        /// <summary>
        /// Returns true without calling conn.Open when the state is anything other than Closed or
        /// Broken, for example already Open. When opening throws, the exception is swallowed,
        /// err.Value becomes ConnErr and no exception is stored in err.
        /// </summary>
        public bool Open(out ErrInfo err)
        {
            bool blnOK = true;
            err = new ErrInfo();
            err.Value = ErrInfo.NoErr;
            if (conn.State == ConnectionState.Broken ||
                conn.State == ConnectionState.Closed)
            {
                try
                {
                    conn.Open();
                }
                catch (Exception)
                {
                    err.Value = ErrInfo.ConnErr;
                    blnOK = false;
                }
            }
            return blnOK;
        }
        /// <summary>
        /// Called from each RunProcess finally block; the null check covers calls made after
        /// Dispose has cleared the field.
        /// </summary>
        public void Close()
        {
            if (this.conn != null)
            {
                this.conn.Close();
            }
        }
        /// <summary>
        /// Builds a stored-procedure command on the shared connection, with ProcessName as the
        /// procedure name.
        /// </summary>
        private DbCommand BuildQueryCommand(string ProcessName,
                                            IDataParameter[] parameters)
        {
            DbCommand command = this.provider.CreateCommand();
            command.Connection = this.conn;
            command.CommandText = ProcessName;
            command.CommandType = CommandType.StoredProcedure;
            // The foreach casts each IDataParameter to DbParameter; a null array or a
            // non-DbParameter element throws here, inside the caller's try block, and is reported
            // as SqlErr.
            foreach (DbParameter param in parameters)
            {
                command.Parameters.Add(param);
            }

            return command;
        }
        /// <summary>
        /// Used by the stored-procedure non-query overload to add a slot for the procedure's
        /// integer return code.
        /// </summary>
        private DbCommand BuildIntCommand(string ProcessName,
                                          IDataParameter[] parameters)
        {
            DbCommand command = BuildQueryCommand(ProcessName, parameters);

            // Ordinal, case-sensitive comparison against the provider name given to the
            // constructor.
            if (this.provString.Equals("System.Data.SqlClient"))
            {
                // A ReturnValue-direction parameter receives the integer a SQL Server procedure
                // RETURNs; after execution it sits in command.Parameters under this name.
                DbParameter paramReturnValue = provider.CreateParameter();
                paramReturnValue.ParameterName = "ReturnValue";
                paramReturnValue.DbType = DbType.Int32;
                paramReturnValue.Size = 4;
                paramReturnValue.Direction = ParameterDirection.ReturnValue;
                paramReturnValue.SourceColumn = string.Empty;
                paramReturnValue.SourceVersion = DataRowVersion.Default;
                paramReturnValue.Value = null;
                command.Parameters.Add(paramReturnValue);
            }

            return command;
        }
        /// <summary>
        /// Runs a stored procedure as a non-query; affectedRows is what ExecuteNonQuery reports,
        /// which is -1 when the server sends no row counts, for example under SET NOCOUNT ON.
        /// </summary>
        public bool RunProcess(string ProcessName, IDataParameter[] parameters,
                               out int affectedRows, out ErrInfo err)
        {
            Boolean blnOK = true;
            affectedRows = 0;
            err = new ErrInfo();
            err.Value = ErrInfo.NoErr;

            // Open replaces the err assigned just above, so a connection failure returns Open's
            // ConnErr object and skips the try block, meaning Close is not called on that path.
            if (this.Open(out err))
            {
                try
                {
                    DbCommand command = BuildIntCommand(ProcessName, parameters);
                    affectedRows = command.ExecuteNonQuery();
                }
                catch (Exception e)
                {
                    err.Value = ErrInfo.SqlErr;
                    err.DBError = e;
                    blnOK = false;
                }
                finally
                {
                    // Runs whether execution succeeded or threw, so the connection is closed
                    // before the result is returned.
                    this.Close();
                }
            }
            else
            {
                blnOK = false;
            }

            return blnOK;
        }
        /// <summary>
        /// Runs a stored procedure and loads its result sets into a new DataSet; dsProcess is
        /// assigned before anything can fail, so on error the caller gets an empty DataSet rather
        /// than null.
        /// </summary>
        public bool RunProcess(string ProcessName, IDataParameter[] parameters,
                               string TableName, out DataSet dsProcess,
                               out ErrInfo err)
        {
            Boolean blnOK = true;
            dsProcess = new DataSet();
            err = new ErrInfo();
            err.Value = ErrInfo.NoErr;

            if (this.Open(out err))
            {
                try
                {
                    DbCommand command = BuildQueryCommand(ProcessName, parameters);
                    DbDataAdapter adapter = provider.CreateDataAdapter();
                    adapter.SelectCommand = command;
                    // Fill names the first result set TableName and further result sets
                    // TableName1, TableName2 and so on; the connection is already open, so it
                    // stays open until the finally block.
                    adapter.Fill(dsProcess, TableName);
                }
                catch (Exception e)
                {
                    err.Value = ErrInfo.SqlErr;
                    err.DBError = e;
                    blnOK = false;
                }
                finally
                {
                    this.Close();
                }
            }
            else
            {
                blnOK = false;
            }

            return blnOK;
        }
        /// <summary>
        /// 查sql语句得到dataTable of sql
        /// </summary>
        /// <param name="SqlString">sql</param>
        /// <param name="dtProcess">dataTable of sql</param>
        /// <param name="err">错误信息</param>
        /// <returns>bool (true-成功 other-失败)</returns>
        public bool RunProcess(string SqlString, out DataTable dtProcess, out ErrInfo err)
        {
            // dtProcess is assigned an empty table before any step can fail, so callers receive an
            // empty table rather than null on error.
            bool blnOk = true;
            err = new ErrInfo();
            err.Value = ErrInfo.NoErr;
            dtProcess = new DataTable();

            if (this.Open(out err))
            {
                try
                {
                    DbDataAdapter adapter = provider.CreateDataAdapter();
                    DbCommand command = provider.CreateCommand();
                    command.Connection = this.conn;
                    // No parameters are attached, so SqlString must be complete executable SQL
                    // text.
                    command.CommandType = CommandType.Text;
                    command.CommandText = SqlString;
                    adapter.SelectCommand = command;
                    adapter.Fill(dtProcess);
                }
                catch (Exception e)
                {
                    err.Value = ErrInfo.SqlErr;
                    err.DBError = e;
                    blnOk = false;
                }
                finally
                {
                    this.Close();
                }
            }
            else
            {
                blnOk = false;
            }
            return blnOk;
        }
        // 加参数的查sql方法
        public bool RunProcess(string sqlString, DbParameter[] para, out DataTable dtProcess, out ErrInfo err)
        {
            // Same flow as the previous overload but binds para to placeholders in sqlString,
            // whose syntax depends on the provider, such as @name for SqlClient.
            bool blnOk = true;
            err = new ErrInfo();
            err.Value = ErrInfo.NoErr;
            dtProcess = new DataTable();

            if (this.Open(out err))
            {
                try
                {
                    DbDataAdapter adapter = provider.CreateDataAdapter();
                    DbCommand command = provider.CreateCommand();
                    command.Connection = this.conn;
                    command.CommandType = CommandType.Text;
                    command.CommandText = sqlString;
                    // The parameter objects are added by reference; their names must match the
                    // placeholders in sqlString.
                    command.Parameters.AddRange(para);
                    adapter.SelectCommand = command;
                    adapter.Fill(dtProcess);
                }
                catch (Exception e)
                {
                    err.Value = ErrInfo.SqlErr;
                    err.DBError = e;
                    blnOk = false;
                }
                finally
                {
                    this.Close();
                }
            }
            else
            {
                blnOk = false;
            }
            return blnOk;
        }

        /// <summary>
        /// 执行sql字符串非查询语句
        /// </summary>
        /// <param name="SqlString">sql字符串</param>
        /// <param name="affectedRows">影响行数</param>
        /// <param name="err">错误信息</param>
        /// <returns>bool (true-成功 other-失败)</returns>
        public bool RunProcess(string SqlString, out int affectedRows, out ErrInfo err)
        {
            // Executes SQL text that returns no result set; affectedRows stays 0 when opening
            // fails or execution throws.
            bool blnOk = true;
            err = new ErrInfo();
            err.Value = ErrInfo.NoErr;
            affectedRows = 0;
            if (this.Open(out err))
            {
                try
                {
                    DbCommand command = provider.CreateCommand();
                    command.Connection = this.conn;
                    command.CommandType = CommandType.Text;
                    command.CommandText = SqlString;
                    // Counts rows for INSERT, UPDATE and DELETE; other statements give -1.
                    affectedRows = command.ExecuteNonQuery();
                }
                catch (Exception e)
                {
                    err.Value = ErrInfo.SqlErr;
                    err.DBError = e;
                    blnOk = false;
                }
                finally
                {
                    this.Close();
                }
            }
            else
            {
                blnOk = false;
            }
            return blnOk;
        }

        // 加参数的非查询sql语句
        public bool RunProcess(string sqlString, DbParameter[] para, out int affectedRows, out ErrInfo err)
        {
            // Parameterized non-query; because the caller's parameter objects are added to the
            // command, values of Output-direction parameters can be read from para after the call.
            bool blnOK = true;
            err = new ErrInfo();
            err.Value = ErrInfo.NoErr;
            affectedRows = 0;
            if (this.Open(out err))
            {
                try
                {
                    DbCommand command = provider.CreateCommand();
                    command.Connection = this.conn;
                    command.CommandType = CommandType.Text;
                    command.CommandText = sqlString;
                    command.Parameters.AddRange(para);
                    affectedRows = command.ExecuteNonQuery();
                }
                catch (Exception e)
                {
                    err.Value = ErrInfo.SqlErr;
                    err.DBError = e;
                    blnOK = false;
                }
                finally
                {
                    this.Close();
                }
            }
            else
            {
                blnOK = false;
            }
            return blnOK;
        }
        /// <summary>
        /// Leaves Value unset and Direction at the provider default of Input; SourceColumn maps the
        /// parameter to a DataTable column when used with a data adapter.
        /// </summary>
        public DbParameter CreateDbParameter(string parameterName, DbType dbType, int size, string sourceColumn)
        {
            DbParameter dbParameter = provider.CreateParameter();
            dbParameter.ParameterName = parameterName;
            dbParameter.DbType = dbType;
            dbParameter.Size = size;
            dbParameter.SourceColumn = sourceColumn;
            return dbParameter;
        }
        /// <summary>
        /// Full form; paraDirection defaults to Input, so Output or InputOutput must be passed
        /// explicitly to read a value back after RunProcess.
        /// </summary>
        public DbParameter CreateDbParameter(string parameterName, DbType dbType,
                                             int size, string sourceColumn, object objValue,
                                             ParameterDirection paraDirection = ParameterDirection.Input)
        {
            DbParameter dbParameter = provider.CreateParameter();
            dbParameter.ParameterName = parameterName;
            dbParameter.DbType = dbType;
            dbParameter.Size = size;
            dbParameter.SourceColumn = sourceColumn;
            dbParameter.Value = objValue;
            dbParameter.Direction = paraDirection;
            return dbParameter;
        }

        /// <summary>
        /// Name and type only; Size, Value and Direction stay at provider defaults.
        /// </summary>
        public DbParameter CreateDbParameter(string parameterName, DbType dbType)
        {
            DbParameter dbParameter = provider.CreateParameter();
            dbParameter.ParameterName = parameterName;
            dbParameter.DbType = dbType;
            return dbParameter;
        }
        /// <summary>
        /// Like the full form but leaves Size and SourceColumn at provider defaults.
        /// </summary>
        public DbParameter CreateDbParameter(string parameterName, DbType dbType,
                                             object objValue, ParameterDirection paraDirection = ParameterDirection.Input)
        {
            DbParameter dbParameter = provider.CreateParameter();
            dbParameter.ParameterName = parameterName;
            dbParameter.DbType = dbType;
            dbParameter.Value = objValue;
            dbParameter.Direction = paraDirection;
            return dbParameter;
        }
        #endregion

        /// <summary>
        /// Disposes the connection and clears the field, so a second Dispose call does nothing.
        /// </summary>
        public void Dispose()
        {
            if (conn != null)
            {
                conn.Dispose();
                conn = null;
            }
        }
    }
}
