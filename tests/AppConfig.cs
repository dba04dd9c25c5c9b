using System.Configuration;
using System.Data.Common;
using Xunit;

namespace CybeTia.Tests
{
    /// <summary>
    /// Under Mono, System.Web (an HttpContext, a SOAP client) swaps in its own configuration
    /// system, which no longer reads App.config; this reads App.config before any test of the
    /// collection runs.
    /// </summary>
    public class AppConfig
    {
        public string PostgresConnection { get; private set; }
        public string WebExampleUrl { get; private set; }

        public AppConfig()
        {
            PostgresConnection = ConfigurationManager.AppSettings["PostgresConnection"];
            WebExampleUrl = ConfigurationManager.AppSettings["WebExampleUrl"];
            DbProviderFactories.GetFactory("Npgsql");
        }
    }

    [CollectionDefinition("App.config")]
    public class AppConfigCollection : ICollectionFixture<AppConfig>
    {
    }
}
