using System;
using System.Collections.Generic;

namespace CybeTia.Utility
{
    #region 日志服务端
    /// <summary>
    /// Drains the queue every five seconds and hands each batch to the configured storage on a
    /// separate task.
    /// </summary>
    public class LoggerServer
    {
        private static System.Threading.Timer timer;

        private static ILog _Log;

        private static IQueue _Queue;

        public static ServerConfig Config { get; set; }

        /// <summary>
        /// 定时器工作
        /// </summary>
        private static void Flush(object state)
        {
            System.Threading.Tasks.Task tk;

            // Recive returns no messages when the queue cannot be read, so a failed read is skipped
            // until the next tick.
            var messages = _Queue.Recive();
            if (messages != null && messages.Count > 0)
            {
                // The write is not awaited; a slow write can overlap the next tick. When the batch
                // fails, each message is written alone, so one that cannot be stored holds back no
                // other, and each that still fails goes back on the queue for a later tick.
                tk = new System.Threading.Tasks.Task(() =>
                {
                    try
                    {
                        _Log.Write(messages);
                    }
                    catch (Exception)
                    {
                        foreach (var message in messages)
                        {
                            try
                            {
                                _Log.Write(new List<LogMessage> { message });
                            }
                            catch (Exception)
                            {
                                _Queue.Send(message);
                            }
                        }
                    }
                });
                tk.Start();
            }
        }
        /// <summary>
        /// Falls back to ConfigManage.LogServerConfig only when no Config was set beforehand.
        /// </summary>
        public static void Start()
        {
            if (Config == null)
            {
                Config = ConfigManage.LogServerConfig;
            }
            _Log = CreateLogInstance(Config.StorageType);
            _Queue = new MSMQ(Config.QueueIp, Config.QueueName);
            // The first drain runs immediately, then every 5000 ms.
            timer = new System.Threading.Timer(Flush, null, 0, 5000);
        }

        /// <summary>
        /// 创建日志实例
        /// </summary>
        private static ILog CreateLogInstance(StorageTypes StorageType)
        {
            switch (StorageType)
            {
                case StorageTypes.Text:
                    return new TextLog();
                case StorageTypes.Xml:
                    return new XmlLog();
                case StorageTypes.Database:
                    return new DbLog();
                default:
                    throw new Exception("不支持的存储类型");
            }
        }
    }
    #endregion
}
