using System;
using System.Collections.Generic;

namespace CybeTia.Utility
{
    #region 消息队列
    public class MSMQ : IQueue
    {
        private System.Messaging.MessageQueue logQueue;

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

        /// <summary>
        /// On an error, returns the messages already taken off the queue: a body that is no
        /// LogMessage is taken off and dropped, and the rest wait for the next call.
        /// </summary>
        public List<LogMessage> Recive()
        {
            var returnMessages = new List<LogMessage>();
            try
            {
                lock (syncroot)
                {
                    var messages = logQueue.GetAllMessages();
                    // Removes one message per message read from the snapshot; messages arriving in
                    // between can make the removed ones differ from those returned.
                    foreach (var msg in messages)
                    {
                        logQueue.Receive();
                        returnMessages.Add((LogMessage)msg.Body);
                    }
                    return returnMessages;
                }

            }
            catch (Exception)
            {
                return returnMessages;
            }
        }
    }
    #endregion
}
