using Newtonsoft.Json;


namespace CybeTia.Utility
{
    #region TXT文本写入
    public partial class TextLog : ILog
    {
    }
    #endregion
}
