/*
 * Tests DBAccess against PostgreSQL. xUnit runs the constructor on a fresh instance before each
 * test; it recreates dbaccess_item with pen 3, ink 7 and pad 5 and redefines two SQL functions, so
 * every test starts from the same rows. Dispose releases the DBAccess afterwards. The tests cover
 * queries into a DataTable, non-queries with affected-row counts, parameters, functions filling a
 * named DataSet table, and the ErrInfo values set on bad SQL and on a failed login.
 */
using System;
using System.Data;
using System.Linq;
using CybeTia.Utility.Database;
using Xunit;

namespace CybeTia.Tests
{
    /// <summary>
    /// Runs on PostgreSQL through Npgsql, registered in App.config; the README's test command
    /// starts the server and creates the role and database.
    /// </summary>
    [Collection("App.config")]
    public class DBAccessTests : IDisposable
    {
        private readonly string ConnString;
        private readonly DBAccess db;

        public DBAccessTests(AppConfig config)
        {
            ConnString = config.PostgresConnection;
            db = new DBAccess(ConnString, "Npgsql");
            int rows;
            ErrInfo err;
            // The whole setup script is sent as one command text; if it fails, the assertion
            // message joins the ErrInfo value and the driver's error.
            Assert.True(db.RunProcess(@"
                drop table if exists dbaccess_item cascade;
                create table dbaccess_item(id serial primary key, name text not null, qty int not null);
                insert into dbaccess_item(name, qty) values ('pen', 3), ('ink', 7), ('pad', 5);
                create or replace function dbaccess_add(p_name text, p_qty int) returns void as
                    $$ insert into dbaccess_item(name, qty) values (p_name, p_qty) $$ language sql;
                create or replace function dbaccess_list(p_min int) returns setof dbaccess_item as
                    $$ select * from dbaccess_item where qty >= p_min order by id $$ language sql;", out rows, out err), err.Value + err.DBError);
        }

        public void Dispose()
        {
            db.Dispose();
        }

        private static string[] Names(DataTable table)
        {
            return table.Rows.Cast<DataRow>().Select(r => (string)r["name"]).ToArray();
        }

        [Fact]
        public void Sql_text_fills_a_table_and_runs_non_queries()
        {
            DataTable table;
            ErrInfo err;
            Assert.True(db.RunProcess("select name from dbaccess_item order by id", out table, out err));
            Assert.Equal(new[] { "pen", "ink", "pad" }, Names(table));
            Assert.Equal(ErrInfo.NoErr, err.Value);

            // The parameter is named without the @ that the SQL text uses.
            var min = db.CreateDbParameter("min", DbType.Int32, 5);
            Assert.True(db.RunProcess("select name from dbaccess_item where qty >= @min order by id", new[] { min }, out table, out err));
            Assert.Equal(new[] { "ink", "pad" }, Names(table));

            int rows;
            Assert.True(db.RunProcess("update dbaccess_item set qty = qty + 1 where qty > 4", out rows, out err));
            // Only ink (7) and pad (5) have qty above 4, so two rows change.
            Assert.Equal(2, rows);

            var name = db.CreateDbParameter("name", DbType.String, 10, "name", "pen");
            Assert.True(db.RunProcess("delete from dbaccess_item where name = @name", new[] { name }, out rows, out err));
            Assert.Equal(1, rows);
        }

        [Fact]
        public void Stored_procedures_run_as_non_query_and_fill_a_named_table()
        {
            int rows;
            ErrInfo err;
            var parameters = new IDataParameter[]
            {
                db.CreateDbParameter("p_name", DbType.String, "cap"),
                db.CreateDbParameter("p_qty", DbType.Int32, 9)
            };
            // Adds cap with qty 9, so the table now holds pen 3, ink 7, pad 5 and cap 9.
            Assert.True(db.RunProcess("dbaccess_add", parameters, out rows, out err), err.DBError + "");

            DataSet set;
            Assert.True(db.RunProcess("dbaccess_list", new IDataParameter[] { db.CreateDbParameter("p_min", DbType.Int32, 6) }, "Items", out set, out err), err.DBError + "");
            // Only ink (7) and cap (9) reach the minimum of 6, and the function returns them in id
            // order.
            Assert.Equal(new[] { "ink", "cap" }, Names(set.Tables["Items"]));
        }

        [Fact]
        public void Bad_sql_returns_false_and_the_next_call_works()
        {
            DataTable table;
            ErrInfo err;
            // A failing query sets SqlErr and the driver's message, and the out table is an empty
            // DataTable rather than null.
            Assert.False(db.RunProcess("select * from no_such_table", out table, out err));
            Assert.Equal(ErrInfo.SqlErr, err.Value);
            Assert.NotNull(err.DBError);
            Assert.Equal(0, table.Rows.Count);

            DataSet set;
            Assert.False(db.RunProcess("no_such_function", new IDataParameter[0], "Items", out set, out err));
            Assert.Equal(ErrInfo.SqlErr, err.Value);
            Assert.Empty(set.Tables);

            // The same DBAccess succeeds after two failures, so a failed call leaves it usable;
            // all three rows remain because this test changed none.
            Assert.True(db.RunProcess("select name from dbaccess_item", out table, out err));
            Assert.Equal(3, table.Rows.Count);
        }

        [Fact]
        public void A_wrong_password_returns_ConnErr()
        {
            // The password cybetia in the connection string is swapped for a wrong one, so the
            // login fails before any SQL runs.
            using (var wrong = new DBAccess(ConnString.Replace("Password=cybetia", "Password=wrong"), "Npgsql"))
            {
                DataTable table;
                ErrInfo err;
                Assert.False(wrong.RunProcess("select 1", out table, out err));
                Assert.Equal(ErrInfo.ConnErr, err.Value);
                Assert.NotNull(table);

                int rows;
                Assert.False(wrong.RunProcess("select 1", out rows, out err));
                Assert.Equal(ErrInfo.ConnErr, err.Value);
            }
        }
    }
}
