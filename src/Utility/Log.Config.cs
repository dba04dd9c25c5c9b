/*
 * Holds the log pipeline's settings: ServerConfig tells LoggerServer which queue to drain and how
 * to store entries, and ClientConfig tells Logger which queue to send to.
 */
namespace CybeTia.Utility
{
    #region 服务端配置
    public class ServerConfig
    {
        public string Path { get; set; }

        public string ConnectionString { get; set; }

        public FluentData.DbProviderTypes? DbProviderType { get; set; }

        public StorageTypes StorageType { get; set; }

        public string QueueIp { get; set; }

        public string QueueName { get; set; }
    }
    #endregion

    #region 客户端配置
    public class ClientConfig
    {
        public string MsmqIP { get; set; }

        public string MsmqName { get; set; }
    }
    #endregion
}
