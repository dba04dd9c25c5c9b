using System;
using System.Threading;
using CybeTia.Utility;

namespace CybeTia.LogServer
{
    /// <summary>
    /// Starts the log server with the settings of config.xml (see ConfigManage) and keeps the
    /// process alive until it is stopped.
    /// </summary>
    class Program
    {
        static void Main(string[] args)
        {
            LoggerServer.Start();
            Console.WriteLine("日志服务已启动: " + LoggerServer.Config.QueueName);
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
