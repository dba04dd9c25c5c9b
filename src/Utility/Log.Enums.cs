/*
 * Enumerations for the logging code: storage kinds, message status and message types.
 */
namespace CybeTia.Utility
{
    #region 存储类型
    public enum StorageTypes
    {
        Text,
        Xml,
        Database
    }
    #endregion

    #region 日志状态
    public enum LogStatus
    {
        Normal
    }
    #endregion

    #region 日志类型
    public enum LogType
    {
        Info,
        Warning,
        Error
    }
    #endregion
}
