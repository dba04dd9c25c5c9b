using System.Configuration;
using System.Data.EntityClient;
using System.Data.SqlClient;
using System.Reflection;
namespace CybeTia.Utility.Database
{
    public class Common
    {
        /// <summary>
        /// 设置连接字符串
        /// </summary>
        /// <param name="connectionStringName">连接字符串Key</param>
        /// <param name="ass">实体类型程序集</param>
        public static EntityConnection BuildConnection(string connectionStringName, Assembly ass)
        {
            //获取数据库连接字符串
            string connectionString = ConfigurationManager.ConnectionStrings[connectionStringName].ConnectionString;

            //Dll中的资源文件
            string[] resArray = { @"res://*/" };

            //只有一个程序集
            Assembly[] assArray = { ass };

            //元数据工场
            var mdw = new System.Data.Metadata.Edm.MetadataWorkspace(resArray, assArray);

            // The SqlConnection is only created here, not opened; the EntityConnection wraps it
            // together with the metadata workspace.
            var conn = new SqlConnection(connectionString);

            var entityConnection = new EntityConnection(mdw, conn);
            return entityConnection;
        }
    }
}
