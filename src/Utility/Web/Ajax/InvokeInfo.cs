using System;
using System.Reflection;

namespace CybeTia.Utility.Web.Ajax
{
    /// <summary>
    /// 记录了url类方法的详细信息
    /// </summary>
    class InvokeInfo
    {
        /// <summary>
        /// 类型信息
        /// </summary>
        public TypeAndAttrInfo ServiceTypeInfo { get; set; }
        /// <summary>
        /// 方法和参数详细信息
        /// </summary>
        public MethodAndAttrInfo MethodAttrInfo { get; set; }
        /// <summary>
        /// 类的实例
        /// </summary>
        public object ServiceInstance { get; set; }

    }

    /// <summary>
    /// 类型与对应特性
    /// </summary>
    class TypeAndAttrInfo
    {
        /// <summary>
        /// 类型
        /// </summary>
        public Type ServiceType { get; set; }
        /// <summary>
        /// 应用的特性
        /// </summary>
        public ServiceAttribute Attr { get; set; }
    }

    /// <summary>
    /// 提供了一个方法的所有静态信息
    /// </summary>
    class MethodAndAttrInfo
    {
        /// <summary>
        /// 方法信息
        /// </summary>
        public MethodInfo MethodInfo { get; set; }
        /// <summary>
        /// 方法所附加到该方法上的特性信息
        /// </summary>
        public ServiceMethodAttribute Attr { get; set; }
        /// <summary>
        /// 该方法的参数类型
        /// <para>指这个方法只接受一个参数，且该参数是一个类，例如 SomeService.SomeMethod( UserModel)</para>
        /// </summary>
        public Type ParamType { get; set; }
        /// <summary>
        /// <para>该方法的参数名,指这个方法只接受一个参数，且该参数是一个类，例如 SomeService.SomeMethod( UserModel userModel)</para>
        /// </summary>
        public string ParamName { get; set; }
    }
}
