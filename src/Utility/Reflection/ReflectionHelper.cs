using System.Reflection;
using System;

namespace CybeTia.Utility.Reflection
{
    public static class ReflectionHelper
    {
        /// <summary>
        /// 方法标识
        /// </summary>
        public static String MethodToken(this MethodInfo methodInfo)
        {
            // Assembly-qualified type name plus metadata token identifies a method even among
            // overloads with the same name, and among types of the same name in other assemblies.
            return methodInfo.DeclaringType.AssemblyQualifiedName + methodInfo.MetadataToken.ToString();
        }

        /// <summary>
        /// 快速调用
        /// </summary>
        public static object FastInvoke(this MethodInfo methodInfo, object target, object[] paramters)
        {
            // A cache miss builds the invoker through FastInvokeFactory, which stores it in
            // InvokeCache, so later calls of the same method take it from the cache.
            FastInvokeHandler invoke = InvokeCache.Cache[MethodToken(methodInfo)];
            if (invoke != null)
            {
                return invoke(target, paramters);
            }

            return FastInvokeFactory.GetMethodInvoker(methodInfo)(target, paramters);
        }
    }
}
