/*
 * Builds delegates that call a reflected method without MethodInfo.Invoke. GetMethodInvoker emits
 * a DynamicMethod that takes the target and an object array, then stores the delegate in
 * InvokeCache under the method's token before returning it. Each call emits the method again and
 * overwrites the cache entry.
 */
using System;
using System.Reflection;
using System.Reflection.Emit;

namespace CybeTia.Utility.Reflection
{
    /// <summary>
    /// 快速调用委托
    /// </summary>
    public delegate object FastInvokeHandler(object target, object[] paramters);

    public static class FastInvokeFactory
    {
        /// <summary>
        /// Emits a DynamicMethod that unpacks the argument array, calls the method and boxes its
        /// result (null for void), and stores it in InvokeCache under the method's token.
        /// </summary>
        public static FastInvokeHandler GetMethodInvoker(MethodInfo methodInfo)
        {
            // The final true skips JIT visibility checks, and attaching the method to the
            // declaring type's module lets the emitted code reach members that are not public.
            var dynamicMethod = new DynamicMethod(string.Empty, typeof(object),
                new Type[] { typeof(object), typeof(object[]) }, methodInfo.DeclaringType.Module, true);
            ILGenerator il = dynamicMethod.GetILGenerator();
            if (!methodInfo.IsStatic)
            {
                il.Emit(OpCodes.Ldarg_0);
                // A value-type target is unboxed to a managed pointer, which is the form of this
                // that a call on a value type needs.
                il.Emit(methodInfo.DeclaringType.IsValueType ? OpCodes.Unbox : OpCodes.Castclass, methodInfo.DeclaringType);
            }
            var pars = methodInfo.GetParameters();
            for (int i = 0; i < pars.Length; i++)
            {
                //取出参数并转换为参数类型（值类型拆箱）
                il.Emit(OpCodes.Ldarg_1);
                il.Emit(OpCodes.Ldc_I4, i);
                il.Emit(OpCodes.Ldelem_Ref);
                // Unbox_Any casts reference-type arguments and unboxes value-type ones, so each
                // array element must already have its parameter's exact type or be castable to it.
                il.Emit(OpCodes.Unbox_Any, pars[i].ParameterType);
            }
            il.Emit(methodInfo.IsStatic || methodInfo.DeclaringType.IsValueType ? OpCodes.Call : OpCodes.Callvirt, methodInfo);
            if (methodInfo.ReturnType == typeof(void))
            {
                il.Emit(OpCodes.Ldnull);
            }
            else if (methodInfo.ReturnType.IsValueType)
            {
                il.Emit(OpCodes.Box, methodInfo.ReturnType);
            }
            il.Emit(OpCodes.Ret);

            var invoker = (FastInvokeHandler)dynamicMethod.CreateDelegate(typeof(FastInvokeHandler));
            InvokeCache.Cache[methodInfo.MethodToken()] = invoker;
            return invoker;
        }
    }
}
