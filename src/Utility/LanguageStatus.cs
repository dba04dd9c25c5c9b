namespace CybeTia.Utility
{
    #region 语言状态
    /// <summary>
    /// Stored in T_Language.status; Language loads only the languages whose status is '1'.
    /// </summary>
    public enum LanguageStatus
    {
        Inactive = 0,
        Active = 1
    }
    #endregion
}
