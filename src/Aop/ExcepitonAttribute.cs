/*
 * Exception aspect that prints a heading and, only when the caught exception is an EFException,
 * its SQL.
 */
using System;

namespace CybeTia.Aop
{
    public class ExcepitonAttribute:ExceptionAspectAttribute
    {
        public override void Action(InvokeContext context)
        {
            Console.WriteLine("异常处理日志:");
            var ex = context.Ex.Ex as EFException;
            if (ex != null)
            {
                Console.WriteLine("sql:"+ ex.Sql);
            }
        }
    }
}
