/*
 * Tests Common.BuildConnection, each run in a fresh AppDomain so App.config's connection strings
 * are read again; the result comes back across the domain boundary as a string stored with
 * SetData. Built from this test assembly, it wraps a closed SqlConnection of the Test connection
 * string. Built from Common's own assembly, which has no model resources, it throws
 * ArgumentException.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using CybeTia.Utility.Database;
using Xunit;

namespace CybeTia.Tests
{
    public class CommonTests
    {
        /// <summary>
        /// Under Mono, once other tests have used System.Web, ConfigurationManager no longer reads
        /// App.config in this AppDomain; a new one reads it afresh.
        /// </summary>
        private static string InNewDomain(CrossAppDomainDelegate action)
        {
            var domain = AppDomain.CreateDomain("CommonTests", null, AppDomain.CurrentDomain.SetupInformation);
            try
            {
                domain.DoCallBack(action);
                return (string)domain.GetData("result");
            }
            finally
            {
                // Unloading sits in finally, so a callback that throws does not leave the domain
                // loaded; the second test relies on DoCallBack's exception still reaching the
                // caller.
                AppDomain.Unload(domain);
            }
        }

        [Fact]
        public void BuildConnection_wraps_a_closed_SqlConnection_of_the_named_connection_string()
        {
            var result = InNewDomain(() =>
            {
                var store = Common.BuildConnection("Test", typeof(CommonTests).Assembly).StoreConnection;
                AppDomain.CurrentDomain.SetData("result", string.Join("|", store.GetType().Name, store.State, store.ConnectionString));
            });
            Assert.Equal(string.Join("|", typeof(SqlConnection).Name, ConnectionState.Closed, "data source=.;initial catalog=cybetia_model;integrated security=True"), result);
        }

        [Fact]
        public void BuildConnection_without_model_resources_throws()
        {
            Assert.Throws<ArgumentException>(() => InNewDomain(() => Common.BuildConnection("Test", typeof(Common).Assembly)));
        }
    }
}
