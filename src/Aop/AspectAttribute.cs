/*
 * Proxy sorts a method's attributes into pre, post and exception aspects by these three bases, and
 * calls Action with the call's InvokeContext; the default Action does nothing.
 */
using System;

namespace CybeTia.Aop
{
    public abstract class AspectAttribute:Attribute
    {
        public virtual void Action(InvokeContext context){}
    }

    [AttributeUsage(AttributeTargets.Method)]
    public abstract class PreAspectAttribute : AspectAttribute
    {
        
    }


    [AttributeUsage(AttributeTargets.Method)]
    public abstract class PostAspectAttribute : AspectAttribute
    {
    }

    [AttributeUsage(AttributeTargets.Method)]
    public abstract class ExceptionAspectAttribute : AspectAttribute
    {
    }

}
