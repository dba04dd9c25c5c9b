using System;
using System.Collections.Generic;

namespace CybeTia.Utility
{
    #region 消息队列
    public class MSMQ : IQueue
    {
        /// <summary>
        /// The queue field is static, so creating one MSMQ redirects every instance to the latest
        /// address.
        /// </summary>
        private static System.Messaging.MessageQueue logQueue;

        private object syncroot = new object();

        public MSMQ(string queueIp, string queueName)
        {
            // Uses a direct TCP format name, so queueIp has to be an IP address of the machine
            // hosting the private queue.
            logQueue = new System.Messaging.MessageQueue(string.Format("FormatName:DIRECT=TCP:{0}\\private$\\{1}", queueIp, queueName));
            logQueue.Formatter = new System.Messaging.XmlMessageFormatter(new Type[] { typeof(LogMessage) });
        }

        public void Send(LogMessage message)
        {
            var msg = new System.Messaging.Message();
            msg.Body = message;
            logQueue.Send(msg);
        }

        public List<LogMessage> Recive()
        {

            try
            {
                lock (syncroot)
                {
                    var messages = logQueue.GetAllMessages();
                    var returnMessages = new List<LogMessage>();
                    // Removes one message per message read from the snapshot; messages arriving in
                    // between can make the removed ones differ from those returned.
                    foreach (var msg in messages)
                    {
                        returnMessages.Add((LogMessage)msg.Body);
                        logQueue.Receive();
                    }
                    return returnMessages;
                }

            }
            catch (Exception)
            {
                return null;
            }
        }
    }
    #endregion
}
