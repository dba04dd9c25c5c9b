using System.Collections.Generic;

namespace CybeTia.Utility
{
    #region 消息队列接口
    /// <summary>
    /// Carries log messages from the client to the log server.
    /// </summary>
    public interface IQueue
    {
        void Send(LogMessage message);

        List<LogMessage> Recive();
    }
    #endregion
}
