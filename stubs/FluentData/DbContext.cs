// Stand-in for the FluentData micro-ORM, which no package registry here serves. Only the members
// that DbLog and Language call, over plain ADO.NET providers found through DbProviderFactories.
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;

namespace FluentData
{
    public enum DbProviderTypes
    {
        /// <summary>Mono.Data.Sqlite, registered in Mono's machine.config.</summary>
        Sqlite,
        /// <summary>System.Data.SqlClient.</summary>
        SqlServer
    }

    public interface IDbContext : IDisposable
    {
        IDbContext ConnectionString(string connectionString, DbProviderTypes dbProvider);
        IDbContext UseTransaction(bool useTransaction);
        InsertBuilder<T> Insert<T>(string tableName, T item);
        SqlQuery Sql(string sql, params object[] parameters);
        IDbContext Commit();
    }

    public class DbContext : IDbContext
    {
        private DbProviderFactory _factory;
        private string _connectionString;
        private bool _useTransaction;
        private DbConnection _connection;
        private DbTransaction _transaction;

        public IDbContext ConnectionString(string connectionString, DbProviderTypes dbProvider)
        {
            _connectionString = connectionString;
            // FluentData itself has providers for further databases such as Oracle and MySQL; this
            // stub resolves only these two invariant names through DbProviderFactories, and any
            // value other than Sqlite gets System.Data.SqlClient.
            _factory = DbProviderFactories.GetFactory(dbProvider == DbProviderTypes.Sqlite ? "Mono.Data.Sqlite" : "System.Data.SqlClient");
            return this;
        }

        public IDbContext UseTransaction(bool useTransaction)
        {
            _useTransaction = useTransaction;
            return this;
        }

        public InsertBuilder<T> Insert<T>(string tableName, T item)
        {
            return new InsertBuilder<T>(this, tableName, item);
        }

        public SqlQuery Sql(string sql, params object[] parameters)
        {
            var values = new Dictionary<string, object>();
            for (int i = 0; i < parameters.Length; i++)
            {
                values.Add("@" + i, parameters[i]);
            }
            return new SqlQuery(this, sql, values);
        }

        public IDbContext Commit()
        {
            if (_transaction != null)
            {
                _transaction.Commit();
                _transaction = null;
            }
            return this;
        }

        /// <summary>
        /// Rolls back what was not committed and closes the connection.
        /// </summary>
        public void Dispose()
        {
            if (_transaction != null)
            {
                _transaction.Rollback();
                _transaction = null;
            }
            if (_connection != null)
            {
                _connection.Dispose();
                _connection = null;
            }
        }

        /// <summary>
        /// Runs one command. Inside a transaction the connection stays open until Commit or
        /// Dispose; otherwise it is opened and closed for this command alone.
        /// </summary>
        internal TResult Run<TResult>(string sql, IDictionary<string, object> parameters, Func<DbCommand, TResult> run)
        {
            if (_connection == null)
            {
                _connection = _factory.CreateConnection();
                _connection.ConnectionString = _connectionString;
                _connection.Open();
                if (_useTransaction)
                {
                    _transaction = _connection.BeginTransaction();
                }
            }
            try
            {
                using (var command = _connection.CreateCommand())
                {
                    command.CommandText = sql;
                    command.Transaction = _transaction;
                    foreach (var parameter in parameters)
                    {
                        var dbParameter = command.CreateParameter();
                        dbParameter.ParameterName = parameter.Key;
                        dbParameter.Value = parameter.Value ?? DBNull.Value;
                        command.Parameters.Add(dbParameter);
                    }
                    return run(command);
                }
            }
            finally
            {
                if (!_useTransaction)
                {
                    _connection.Dispose();
                    _connection = null;
                }
            }
        }
    }

    public class InsertBuilder<T>
    {
        private readonly DbContext _context;
        private readonly string _tableName;
        private readonly T _item;
        private readonly Dictionary<string, object> _columns = new Dictionary<string, object>();

        internal InsertBuilder(DbContext context, string tableName, T item)
        {
            _context = context;
            _tableName = tableName;
            _item = item;
        }

        /// <summary>
        /// Every public property becomes the column of the same name; an enum is stored as its
        /// number.
        /// </summary>
        public InsertBuilder<T> AutoMap()
        {
            foreach (var property in typeof(T).GetProperties().Where(p => p.CanRead))
            {
                var value = property.GetValue(_item, null);
                if (value is Enum)
                {
                    value = Convert.ChangeType(value, Enum.GetUnderlyingType(value.GetType()));
                }
                _columns[property.Name] = value;
            }
            return this;
        }

        public int Execute()
        {
            var sql = string.Format("insert into {0}({1}) values({2})", _tableName,
                string.Join(",", _columns.Keys),
                string.Join(",", _columns.Keys.Select(k => "@" + k)));
            return _context.Run(sql, _columns.ToDictionary(c => "@" + c.Key, c => c.Value), command => command.ExecuteNonQuery());
        }
    }

    public class SqlQuery
    {
        private readonly DbContext _context;
        private readonly string _sql;
        private readonly IDictionary<string, object> _parameters;

        internal SqlQuery(DbContext context, string sql, IDictionary<string, object> parameters)
        {
            _context = context;
            _sql = sql;
            _parameters = parameters;
        }

        public DataTable QueryDataTable()
        {
            return _context.Run(_sql, _parameters, command =>
            {
                var table = new DataTable();
                using (var reader = command.ExecuteReader())
                {
                    table.Load(reader);
                }
                return table;
            });
        }
    }
}
