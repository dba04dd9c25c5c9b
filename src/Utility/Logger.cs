/*
 * Sends log messages from client code to a message queue. Setting Config builds that queue, so
 * Config must be assigned before Write.
 */
using System;
namespace CybeTia.Utility
{
    #region 日志写入端
    public class Logger
    {
        private static IQueue _Queue;

        private static ClientConfig _Config;

        public static void Write(LogMessage message)
        {
            // Only the fields of Config are checked here. The queue keeps whatever address it was
            // built with.
            if (Config == null || string.IsNullOrWhiteSpace(Config.MsmqIP)
                || string.IsNullOrWhiteSpace(Config.MsmqName))
            {
                throw new Exception("尚未配置消息队列");
            }
            _Queue.Send(message);
        }

        public static ClientConfig Config
        {
            get
            {
                return _Config;
            }
            set
            {
                _Config = value;
                // Assigning null throws here, since value is read at once.
                _Queue = new MSMQ(value.MsmqIP, value.MsmqName);
            }
        }
    }
    #endregion
}
