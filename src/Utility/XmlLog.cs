/*
 * Appends log messages as Item elements under a Log root in a per-day XML file. Each batch loads
 * the whole file, adds its items and saves it back.
 */
using System;
using System.Collections.Generic;
using System.Xml.Linq;
using System.IO;

namespace CybeTia.Utility
{
    #region Xml文件写入
    public class XmlLog : ILog
    {
        /// <summary>
        /// Set by LoadFile and used by the save in Write, so the batch goes to the file it was
        /// loaded from even if the day changes in between.
        /// </summary>
        private string LogPath;


        #region 加载日志文件
        /// <summary>
        /// The path is Config.Path followed by the date and .xml, with no separator added, so Path
        /// must end with one.
        /// </summary>
        private XDocument LoadFile()
        {
            //日志路径
            LogPath = LoggerServer.Config.Path + DateTime.Now.ToString("yyyy-MM-dd") + ".xml";
            //判断是否存在
            if (File.Exists(LogPath))
            {
                return XDocument.Load(LogPath);
            }
            else
            {
                // A missing file starts as an empty Log root and is created by the save.
                return new XDocument(
                    new XElement("Log"));
            }
        }
        #endregion


        /// <summary>
        /// 日志写入
        /// </summary>
        /// <param name="messages"></param>
        public void Write(List<LogMessage> messages)
        {
            // A null or empty batch leaves the file untouched.
            if (messages != null && messages.Count > 0)
            {
                //加载文件
                var doc = LoadFile();
                //获取根节点
                var root = doc.Element("Log");

                // Enum fields are written by name, null strings give empty elements, and the time
                // is cut to whole seconds.
                foreach (var message in messages)
                {
                    //添加一个新的节点
                    root.Add(new XElement("Item",
                             new XElement("CID", message.CID),
                             new XElement("Log_Type", message.Log_Type),
                             new XElement("Log_Option", message.Log_Option),
                             new XElement("Log_User", message.Log_User),
                             new XElement("Log_Info", message.Log_Info),
                             new XElement("SQL", message.SQL),
                             new XElement("Log_DateTime",
                            message.Log_DateTime.ToString("yyyy-MM-dd HH:mm:ss")),
                             new XElement("Status", message.Status)

                            ));
                }
                // Save rewrites the whole file, so each batch costs as much as the day's log so
                // far.
                doc.Save(LogPath);
            }
        }
    }
    #endregion
}
