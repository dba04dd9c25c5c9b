/*
 * Serves HTTP requests that name a service type and method in the sc and op request values. The
 * handler passes both to NamesPair.Execute, which searches the referenced application assemblies
 * for a public type with that full name carrying ServiceAttribute, creates an instance, and
 * invokes the named public method only if it carries ServiceMethodAttribute. The method's return
 * value is written to the response; exceptions propagate to ASP.NET.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Web;
using System.Web.Compilation;

namespace CybeTia.Utility.Web.Ajax
{
    /// <summary>
    /// 标记一个类为对外服务
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = false)]
    public class ServiceAttribute : Attribute
    {

    }

    /// <summary>
    /// 标记一个方法为对外暴露方法
    /// </summary>
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = false, Inherited = false)]
    public class ServiceMethodAttribute : Attribute
    {
    }


    /// <summary>
    /// 提供通过传入 类型名称与方法名称 调用已经暴露的处理接口
    /// </summary>
    public class ServiceHandle : IHttpHandler
    {
        /// <summary>
        /// Returning false stops ASP.NET from reusing this handler instance for another request.
        /// </summary>
        public bool IsReusable
        {
            get { return false; }
        }
        public void ProcessRequest(HttpContext context)
        {
            NamesPair pair = new NamesPair()
            {
                ServiceName = context.Request["sc"],
                MethodName = context.Request["op"]
            };
            // Response.Write with an object writes its string form, so a complex result is not
            // serialized.
            context.Response.Write(pair.Execute(context));
        }
    }

    /// <summary>
    /// 服务名称对
    /// </summary>
    public class NamesPair
    {
        /// <summary>
        /// 类型名
        /// </summary>
        public string ServiceName { get; set; }
        /// <summary>
        /// 方法名
        /// </summary>
        public string MethodName { get; set; }
        /// <summary>
        /// 通过反射运行指定方法
        /// </summary>
        /// <returns></returns>
        public object Execute(HttpContext content)
        {
            Type service = null;

            var assemblies = BuildManager.GetReferencedAssemblies();
            foreach (Assembly assembly in assemblies)
            {
                // Assemblies whose full name starts with System., in any case, are skipped.
                if (assembly.FullName.StartsWith("System.", StringComparison.OrdinalIgnoreCase))
                {
                    continue;
                }
                else
                {
                    try
                    {
                        // First throws when nothing matches, and the catch moves on to the next
                        // assembly. If no assembly has a marked type by that name, service stays
                        // null and TypeLoadException is thrown below.
                        service = assembly.GetExportedTypes().First(
                        type => type.FullName == this.ServiceName && type.GetCustomAttributes(typeof(ServiceAttribute), false).Length > 0
                        );
                        if (service != null) break;
                    }
                    catch { }
                }
            }

            if (service == null)
            {
                throw new TypeLoadException("未找到服务：" + this.ServiceName);
            }
            // Only public methods are found; several public overloads with this name make
            // GetMethod throw AmbiguousMatchException.
            MethodInfo method = service.GetMethod(this.MethodName);
            if (method == null || method.GetCustomAttributes(typeof(ServiceMethodAttribute), false).Length == 0)
            {
                throw new MissingMethodException(service.FullName, this.MethodName);
            }
            // A new instance is made on every call, so the type needs a public parameterless
            // constructor.
            var serviceInstance = Activator.CreateInstance(service);
            // No arguments are passed, so the exposed method must take none, or Invoke throws
            // TargetParameterCountException.
            var result = method.Invoke(serviceInstance, null);

            return result;
        }
    }
}
