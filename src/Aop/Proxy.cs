/*
 * Builds at run time a sealed subclass of T that overrides each aspect-marked virtual method. Each
 * override records the call in a new InvokeContext, runs the pre aspects, calls the base method,
 * records its result or exception, then runs the exception or post aspects and returns the result.
 * Create<T> emits the type once per T, keyed by full name in ProxyTypeCache, and later calls only
 * instantiate the cached type. GetAspect reads the attributes and defines one readonly field per
 * distinct aspect type; the emitted constructor fills these fields and the emitted methods read
 * them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;
using System.Runtime.CompilerServices;

namespace CybeTia.Aop
{
    /// <summary>
    /// 代理类
    /// </summary>
    public class Proxy
    {
        /// <summary>
        /// 缓存
        /// </summary>
        public static Dictionary<string, Type> ProxyTypeCache { get; set; }

        /// <summary>
        /// 代理类生成程序集
        /// </summary>
        public static string Name { get; set; }
        /// <summary>
        /// 初始化代理类
        /// </summary>
        static Proxy()
        {
            // Name serves as both the dynamic assembly name and the module name.
            Name = "CybeTia.Aop";
            ProxyTypeCache = new Dictionary<string, Type>();
        }
        /// <summary>
        /// 创造代理对象
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <returns></returns>
        // Synchronized: one thread at a time reads and fills ProxyTypeCache.
        [MethodImpl(MethodImplOptions.Synchronized)]
        public static T Create<T>()
        {
            var type = typeof(T);
            Type proxyType = null;
           
            // A hit skips all emitting, but each call still returns a new instance built with the
            // proxy's parameterless constructor.
            if (ProxyTypeCache.TryGetValue(type.FullName, out proxyType))
            {
                return (T)Activator.CreateInstance(proxyType);
            }
            //如果类对象没有在缓存中，就创建对象，然后放置在缓存中
            Aspect classAspect=null;

            // A new dynamic assembly is defined on every cache miss, so each proxied type lives in
            // its own collectible assembly, all sharing the same name.
            var aName = new AssemblyName(Name);
            //程序集
            AssemblyBuilder ab = AppDomain.CurrentDomain.DefineDynamicAssembly(aName, AssemblyBuilderAccess.RunAndCollect);

            // A collectible assembly takes only a transient module, one without a file name.
            ModuleBuilder mb = ab.DefineDynamicModule(Name);
            //类对象
            TypeBuilder tb = mb.DefineType(type.Name + "_Proxy", TypeAttributes.Public | TypeAttributes.Sealed, type);

            //构造函数
            ConstructorBuilder ctorBuilder = tb.DefineConstructor(MethodAttributes.Public, CallingConventions.HasThis,
                Type.EmptyTypes);

            //获取类对象的切面
            classAspect = GetAspect(type, tb);

            // The emitted constructor first runs T's public parameterless constructor on this,
            // then fills the aspect fields.
            ILGenerator ilCtor = ctorBuilder.GetILGenerator();
            ilCtor.Emit(OpCodes.Ldarg_0);
            //调用原构造函数
            ilCtor.Emit(OpCodes.Call, typeof(T).GetConstructor(Type.EmptyTypes));
            // Each field gets a fresh object from its type's public parameterless constructor, not
            // the attribute instance read by reflection, so values given where the attribute is
            // applied are not present.
            foreach (var field in classAspect.AspectFieldCollection)
            {
                ilCtor.Emit(OpCodes.Ldarg_0);
                ilCtor.Emit(OpCodes.Newobj, field.FieldType.GetConstructor(Type.EmptyTypes));
                ilCtor.Emit(OpCodes.Stfld, field);
            }
            ilCtor.Emit(OpCodes.Ret);

            // Only methods carrying at least one aspect are listed (see GetAspect); every other
            // method is inherited unchanged.
            foreach (var miAspect in classAspect.MIAspectCollection)
            {
                // A non-virtual method cannot be overridden: calls through T would never reach
                // the aspects.
                if (!miAspect.MI.IsVirtual || miAspect.MI.IsFinal)
                {
                    // Throwing here ends Create before CreateType, so nothing is cached and the
                    // next Create<T> starts over.
                    throw new NotSupportedException(type.FullName + "." + miAspect.MI.Name + " is not virtual");
                }
                //定义类对象方法
                var mi = tb.DefineMethod(miAspect.MI.Name, MethodAttributes.Virtual | MethodAttributes.Final | MethodAttributes.Public, miAspect.MI.ReturnType,
                    miAspect.MI.GetParameters().Select(p => p.ParameterType).ToArray());

                //生成IL代码
                ILGenerator ilMethod = mi.GetILGenerator();

                //定义本地变量InvokeContext ic;
                var ic = ilMethod.DeclareLocal(typeof(InvokeContext));
                // res stays null for void methods; every later use of it is guarded by the same
                // ReturnType check.
                LocalBuilder res=null;
                //构造InvokeContext上下文对象ic，并记录方法信息
                ilMethod.Emit(OpCodes.Newobj, typeof(InvokeContext).GetConstructor(Type.EmptyTypes));
                // ic was the first local declared, so it is local 0 and the short forms
                // Stloc_0/Ldloc_0 address it; declaring any local before it would make them point
                // elsewhere.
                ilMethod.Emit(OpCodes.Stloc_0);
                ilMethod.Emit(OpCodes.Ldloc_0);
                ilMethod.Emit(OpCodes.Ldstr, miAspect.MI.Name);
                ilMethod.Emit(OpCodes.Callvirt, typeof(InvokeContext).GetMethod("SetMethod"));

                var pars = miAspect.MI.GetParameters();
                // Argument 0 is this, so zero-based parameter k is argument k+1. For Add(int a,
                // string b), a is boxed and recorded first, then b, so Parameters keeps
                // declaration order.
                for (int i = 1; i <= pars.Length; i++)
                {
                    //记录参数信息到ic
                    ilMethod.Emit(OpCodes.Ldloc, ic);
                    ilMethod.Emit(OpCodes.Ldarg, i);
                    //如果是值类型，就装箱
                    if (pars[i - 1].ParameterType.IsValueType)
                    {
                        ilMethod.Emit(OpCodes.Box, pars[i - 1].ParameterType);
                    }
                    ilMethod.Emit(OpCodes.Call, typeof(InvokeContext).GetMethod("SetParameter", BindingFlags.Public | BindingFlags.Instance));
                }
                // Pre aspects are emitted before the try block, so an exception thrown by a pre
                // aspect does not reach the exception aspect.
                foreach (var fb in miAspect.PreAspectFieldCollection)
                {
                    ilMethod.Emit(OpCodes.Ldarg_0);
                    ilMethod.Emit(OpCodes.Ldfld, fb);
                    ilMethod.Emit(OpCodes.Ldloc_0);
                    ilMethod.Emit(OpCodes.Callvirt, fb.FieldType.GetMethod("Action"));
                }

                //如果方法返回值不是空
                if (miAspect.MI.ReturnType != typeof(void))
                {
                    //定义返回值变量，并赋值
                    res = ilMethod.DeclareLocal(miAspect.MI.ReturnType);   
                }
                //如果有异常处理
                if (miAspect.ExAspectField !=null)
                {
                    // The protected region covers only the base call and SetResult.
                    var tryPos = ilMethod.BeginExceptionBlock();
                    //调用方法
                    ilMethod.Emit(OpCodes.Ldarg_0);
                    for (int i = 1; i <= miAspect.MI.GetParameters().Length; i++)
                    {
                        ilMethod.Emit(OpCodes.Ldarg, i);
                    }
                    // OpCodes.Call makes a non-virtual call to T's own implementation; a virtual
                    // call here would dispatch back into this override and recurse.
                    ilMethod.Emit(OpCodes.Call, miAspect.MI);
                    if (miAspect.MI.ReturnType != typeof(void))
                    {
                        // The result goes into res so it can be recorded in the context now and
                        // returned after the post aspects.
                        ilMethod.Emit(OpCodes.Stloc, res);
                        ilMethod.Emit(OpCodes.Ldloc, ic);
                        ilMethod.Emit(OpCodes.Ldloc, res);
                        if (miAspect.MI.ReturnType.IsValueType)
                        {
                            // SetResult takes object, so a value-type result must be boxed first.
                            ilMethod.Emit(OpCodes.Box, miAspect.MI.ReturnType);
                        }
                        ilMethod.Emit(OpCodes.Callvirt, typeof(InvokeContext).GetMethod("SetResult"));
                    }
                   
                    // Catches any Exception from the base call, records it in the context, runs the
                    // exception aspect, then rethrows it to the caller.
                    ilMethod.BeginCatchBlock(typeof(Exception));
                                      
                    // ex is addressed through its LocalBuilder, so its local index does not
                    // matter.
                    var ex=ilMethod.DeclareLocal(typeof (Exception));
                    //异常异常上下文信息
                    ilMethod.Emit(OpCodes.Stloc,ex);
                    ilMethod.Emit(OpCodes.Ldloc, ic);
                    ilMethod.Emit(OpCodes.Ldloc, ex);
                    ilMethod.Emit(OpCodes.Callvirt, typeof (InvokeContext).GetMethod("SetError"));

                    //执行异常切面
                    ilMethod.Emit(OpCodes.Ldarg_0);
                    ilMethod.Emit(OpCodes.Ldfld, miAspect.ExAspectField);
                    ilMethod.Emit(OpCodes.Ldloc, ic);
                    ilMethod.Emit(OpCodes.Callvirt, miAspect.ExAspectField.FieldType.GetMethod("Action"));
                    // Rethrow, unlike throw, keeps the original exception object and its stack
                    // trace.
                    ilMethod.Emit(OpCodes.Rethrow);
                    
                    // Closing the block emits the leave target, so a try that completes continues
                    // with the post aspects below.
                    ilMethod.EndExceptionBlock();

                }else
                {
                    // Without an exception aspect there is no catch, so an exception from the base
                    // call reaches the caller with no SetError and no later aspects.
                    ilMethod.Emit(OpCodes.Ldarg_0);
                    for (int i = 1; i <= miAspect.MI.GetParameters().Length; i++)
                    {
                        ilMethod.Emit(OpCodes.Ldarg, i);
                    }
                    ilMethod.Emit(OpCodes.Call, miAspect.MI);
                    if (miAspect.MI.ReturnType != typeof(void))
                    {
                        ilMethod.Emit(OpCodes.Stloc, res);
                        ilMethod.Emit(OpCodes.Ldloc, ic);
                        ilMethod.Emit(OpCodes.Ldloc, res);
                        if (miAspect.MI.ReturnType.IsValueType)
                        {
                            // SetResult takes object, so a value-type result must be boxed first.
                            ilMethod.Emit(OpCodes.Box, miAspect.MI.ReturnType);
                        }
                        ilMethod.Emit(OpCodes.Callvirt, typeof(InvokeContext).GetMethod("SetResult"));
                    }
                }
               
               
                // Post aspects run after SetResult, so Result is filled for non-void methods. After
                // an exception they do not run, as it is rethrown above.
                foreach (var fb in miAspect.PostAspectFieldCollection)
                {
                    ilMethod.Emit(OpCodes.Ldarg_0);
                    ilMethod.Emit(OpCodes.Ldfld, fb);
                    ilMethod.Emit(OpCodes.Ldloc_0);
                    ilMethod.Emit(OpCodes.Callvirt, fb.FieldType.GetMethod("Action"));
                }

                if (miAspect.MI.ReturnType != typeof(void))
                {
                    // res is pushed last so it is the value on the stack at ret; a void method
                    // returns with an empty stack.
                    ilMethod.Emit(OpCodes.Ldloc, res);
                }
                ilMethod.Emit(OpCodes.Ret);




            }
            

            // The type is cached only after CreateType succeeds, so a failed build leaves no
            // entry.
            var newType = tb.CreateType();

            //缓存已经生成的类型
            ProxyTypeCache.Add(type.FullName,newType);

            return (T)Activator.CreateInstance(newType);
        }

        /// <summary>
        /// 获取方法的切面信息
        /// </summary>
        /// <param name="type"></param>
        /// <param name="typeBuilder"></param>
        /// <returns></returns>
        private static Aspect GetAspect(Type type, TypeBuilder typeBuilder)
        {
            var aspect = new Aspect();
            // Public instance methods include inherited ones, such as those of object; each is
            // kept only if it carries an aspect attribute.
            var publicMIs = type.GetMethods(BindingFlags.Public | BindingFlags.Instance);
            foreach (var mi in publicMIs)
            {
                // With inherit set to false, only attributes written on this declaration count,
                // not those on a base method it overrides.
                var attrs = mi.GetCustomAttributes(false);
                var miAspect = new MIAspect() { MI = mi };
                foreach (var attr in attrs)
                {
                    //如果是切面
                    if(attr is PreAspectAttribute ||attr is PostAspectAttribute||attr is ExceptionAspectAttribute)
                    {
                        //将切面类型构造成属性，赋值在构造函数中
                        if(!aspect.AspectFieldCollection.Any(a=>a.FieldType.FullName==attr.GetType().FullName))
                        { aspect.AspectFieldCollection.Add(typeBuilder.DefineField("aspect" + aspect.AspectFieldCollection.Count, attr.GetType(),
                            FieldAttributes.Private | FieldAttributes.InitOnly));
                        }

                        //判断类型
                        if(attr is PreAspectAttribute)
                        {
                            // Fields are matched by type full name, so all methods using one
                            // aspect type share a field. If LogPre is met first on A, and
                            // Permission later on B, they become aspect0 and aspect1, and B also
                            // reads aspect0 if it uses LogPre.
                            miAspect.PreAspectFieldCollection.Add(
                                aspect.AspectFieldCollection.First(a => a.FieldType.FullName == attr.GetType().FullName));
                        }else if(attr is PostAspectAttribute)
                        {
                            miAspect.PostAspectFieldCollection.Add(
                                aspect.AspectFieldCollection.First(a => a.FieldType.FullName == attr.GetType().FullName));
                        }else if(attr is ExceptionAspectAttribute)
                        {
                            // Only one exception aspect is kept per method; a later exception
                            // attribute read for the same method replaces an earlier one.
                            miAspect.ExAspectField =
                                aspect.AspectFieldCollection.First(a => a.FieldType.FullName == attr.GetType().FullName);
                        }
                    }
                }
                //如果有一个切面，就缓存
                if (miAspect.PreAspectFieldCollection.Any() ||
                    miAspect.PostAspectFieldCollection.Any() || miAspect.ExAspectField != null)
                {
                    // A method with no aspect attribute is left out, so Create neither checks it
                    // for being virtual nor overrides it.
                    aspect.MIAspectCollection.Add(miAspect);
                }
            }
            return aspect;
        }
    }
}
