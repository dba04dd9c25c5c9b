/*
 * Defines a log entry as it is queued, drained and stored by the log writers.
 */
using System;
namespace CybeTia.Utility
{
    #region 日志主体
    public class LogMessage
    {
        public string CID { get; set; }

        public LogType Log_Type { get; set; }

        public string Log_Option { get; set; }

        public string Log_User { get; set; }

        public string Log_Info { get; set; }

        public string SQL { get; set; }

        public DateTime Log_DateTime { get; set; }

        public LogStatus Status { get; set; }
        /// <summary>
        /// Every new message gets a fresh id from StringDeal.NewCombGuid, its local creation time
        /// and Normal status. Setters can overwrite all three before sending.
        /// </summary>
        public LogMessage()
        {
            this.CID = StringDeal.NewCombGuid();
            this.Log_DateTime = DateTime.Now;
            this.Status = LogStatus.Normal;
        }
    }
    #endregion
}
