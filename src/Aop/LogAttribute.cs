using System;

namespace CybeTia.Aop
{
    /// <summary>
    /// Reads Method, which is always set before any aspect runs.
    /// </summary>
    public class LogPreAttribute:PreAspectAttribute
    {
        public override void Action(InvokeContext context)
        {
            Console.WriteLine(string.Format("方法名：{0}",context.Method.MethodName));
        }
    }

    /// <summary>
    /// Result is null for void methods, which log an empty result.
    /// </summary>
    public class LogPostAttribute:PostAspectAttribute
    {
        public override void Action(InvokeContext context)
        {
            Console.WriteLine(string.Format("方法名：{0},结果：{1}",context.Method.MethodName,context.Result == null ? null : context.Result.Result));
        }
    }
}
