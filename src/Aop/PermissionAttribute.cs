/*
 * Pre aspect whose Action only prints a permission-check heading.
 */
using System;

namespace CybeTia.Aop
{
    public class PermissionAttribute:PreAspectAttribute
    {
        public override void Action(InvokeContext context)
        {
            Console.WriteLine("权限判断：");
        }
    }
}
