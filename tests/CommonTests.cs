using System;
using System.Data;
using System.Data.SqlClient;
using CybeTia.Utility.Database;
using Xunit;

namespace CybeTia.Tests
{
    public class CommonTests
    {
        [Fact]
        public void BuildConnection_wraps_a_closed_SqlConnection_over_the_model_resources()
        {
            var connection = Common.BuildConnection("Test", typeof(CommonTests).Assembly);

            var store = Assert.IsType<SqlConnection>(connection.StoreConnection);
            Assert.Equal(ConnectionState.Closed, store.State);
            Assert.Equal("data source=.;initial catalog=test;persist security info=True;user id=sa;password=<PASSWORD>", store.ConnectionString);
        }

        [Fact]
        public void BuildConnection_without_model_resources_throws()
        {
            Assert.Throws<ArgumentException>(() => Common.BuildConnection("Test", typeof(Common).Assembly));
        }
    }
}
