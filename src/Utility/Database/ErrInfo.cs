/*
 * Holds an error message and the exception behind it, with shared static messages for the
 * no-error, login-failure and query-failure cases.
 */
using System;

namespace CybeTia.Utility.Database
{
    /// <summary>
    /// Summary description for ErrInfo.
    /// </summary>
    public class ErrInfo
    {
        #region 公开字段

        public string Value;
        public Exception DBError = null;

        #endregion

        #region 静态Field

        public static string NoErr = "";
        public static string ConnErr = "用户名或密码有误！";
        public static string SqlErr = "数据查询有误，请联系管理人员！";

        #endregion
    }
}
