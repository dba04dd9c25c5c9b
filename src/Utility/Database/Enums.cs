namespace CybeTia.Utility.Database
{
    /// <summary>
    /// 比较运算符
    /// </summary>
    public enum CompareAction
    {
        Eq,
        NotEq,
        Gt,
        GtEq,
        Lt,
        LtEq
    }

    /// <summary>
    /// 排序规则
    /// </summary>
    public enum OrderRule
    {
        ASC,
        DESC
    }

    /// <summary>
    /// 模糊查询选项; each name is the string method that WhereClip.Like calls.
    /// </summary>
    public enum LikeOption
    {
        Contains,
        StartsWith,
        EndsWith
    }
}
