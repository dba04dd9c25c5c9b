/*
 * Builds the shared test environment once, in the static constructor, on the first use of any
 * member. It creates the run folder and database, writes a copy of config.xml there, and makes
 * ConfigManage reload from it. Load is empty; calling it only forces that constructor to run.
 * Execute and Scalar each open a new SQLite connection for a single command and dispose it
 * afterwards. They use this run's database unless another connection string is passed.
 */
using System;
using System.Data;
using System.Data.Common;
using System.IO;
using System.Xml.Linq;
using CybeTia.Utility;
using Microsoft.Win32;

namespace CybeTia.Tests
{
    /// <summary>
    /// One folder per test run with an SQLite database made from the shipped schema.sql and a
    /// config.xml made from the shipped one; ConfigManage is loaded from it through the registry
    /// value LogPath, which is put back afterwards.
    /// </summary>
    public static class TestConfig
    {
        /// <summary>
        /// A new GUID per run keeps runs apart. The trailing slash lets callers append file names
        /// directly.
        /// </summary>
        public static readonly string Dir = Path.Combine(Path.GetTempPath(), "cybetia-tests-" + Guid.NewGuid().ToString("N")) + "/";
        public static readonly string Db = "Data Source=" + Dir + "cybetia.db";
        public static readonly string QueueName = "cybetia_test_" + Guid.NewGuid().ToString("N");

        static TestConfig()
        {
            Directory.CreateDirectory(Dir);
            // Runs all of schema.sql as a single command against the run's database.
            Execute(File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "schema.sql")));

            var config = XElement.Load(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "config.xml"));
            // Only the copy saved in Dir is changed; the shipped config.xml is left as it is.
            config.Element("Log").Element("ConnectionString").Value = Db;
            config.Element("Log").Element("Path").Value = Dir;
            config.Element("Log").Element("QueueName").Value = QueueName;
            config.Element("Language").Element("ConnectionString").Value = Db;
            config.Save(Dir + "config.xml");

            // ConfigManage is expected to find config.xml in the folder named by the LogPath
            // value. Writing under HKLM needs the matching rights.
            var key = Registry.LocalMachine.CreateSubKey("SOFTWARE\\CybeTia");
            var old = key.GetValue("LogPath");
            key.SetValue("LogPath", Dir);
            try
            {
                ConfigManage.ReLoad();
            }
            finally
            {
                // When no earlier value existed the value is deleted, so the registry is left as
                // it was found.
                if (old == null) key.DeleteValue("LogPath"); else key.SetValue("LogPath", old);
            }
        }

        public static void Load() { }

        private static DbConnection Open(string db)
        {
            var connection = DbProviderFactories.GetFactory("Mono.Data.Sqlite").CreateConnection();
            // A null db means this run's database.
            connection.ConnectionString = db ?? Db;
            connection.Open();
            return connection;
        }

        public static int Execute(string sql, string db = null)
        {
            using (var connection = Open(db))
            using (var command = connection.CreateCommand())
            {
                command.CommandText = sql;
                return command.ExecuteNonQuery();
            }
        }

        public static object Scalar(string sql, string db = null)
        {
            using (var connection = Open(db))
            using (var command = connection.CreateCommand())
            {
                command.CommandText = sql;
                return command.ExecuteScalar();
            }
        }
    }
}
