using System.Collections.Generic;

namespace CybeTia.Utility
{
    #region 日志存储
    /// <summary>
    /// A storage that the log server hands each drained batch to.
    /// </summary>
    public interface ILog
    {
        void Write(List<LogMessage> messages);
    }
    #endregion
}
