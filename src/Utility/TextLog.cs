using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;


namespace CybeTia.Utility
{
    #region TXT文本写入
    public partial class TextLog : ILog
    {
        /// <summary>
        /// Appends one JSON line per message to the day's file, named the way XmlLog names its
        /// .xml; a null or empty batch writes nothing.
        /// </summary>
        public void Write(List<LogMessage> messages)
        {
            if (messages != null && messages.Count > 0)
            {
                var logPath = LoggerServer.Config.Path + DateTime.Now.ToString("yyyy-MM-dd") + ".txt";
                File.AppendAllLines(logPath, messages.Select(message => JsonConvert.SerializeObject(message)));
            }
        }
    }
    #endregion
}
