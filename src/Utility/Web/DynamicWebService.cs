/*
 * Calls SOAP web service methods by URL at runtime. The first call for a URL downloads its WSDL,
 * generates a C# client proxy, compiles it to a DLL on disk and creates an instance of the
 * generated SoapHttpClientProtocol subclass; proxies are cached per URL and MethodInfo objects per
 * URL plus method name, so later calls skip the download and compile. One cached proxy is shared
 * by all threads calling the same URL.
 */
using System;
using System.Collections.Concurrent;
using System.CodeDom.Compiler;
using System.CodeDom;
using System.Linq;
using System.Net;
using System.Web.Services.Description;
using System.IO;
using System.Xml.Serialization;
using System.Reflection;
using CybeTia.Utility.Reflection;

namespace CybeTia.Utility.Web
{
    public static class DynamicWebService
    {
        static ConcurrentDictionary<string, object> proxyCache = new ConcurrentDictionary<string, object>();
        static ConcurrentDictionary<string, MethodInfo> methodCache = new ConcurrentDictionary<string, MethodInfo>();
        private static object CreateProxy(string url)
        {
            // The folder and generated file name are joined with no separator, so the setting must
            // end with one; every proxy build leaves a new GUID-named DLL there.
            string dllPath = System.Configuration.ConfigurationManager.AppSettings["DynamicWebService"] ?? "c:\\";

            //create dll file first
            WebClient client = new WebClient();
            // ?WSDL is appended as is, so the URL must not already carry a query string.
            url = url + "?WSDL";
            Stream stream = client.OpenRead(url);
            ServiceDescription description = ServiceDescription.Read(stream);
            stream.Close();
            client.Dispose();
            ServiceDescriptionImporter importer = new ServiceDescriptionImporter();
            importer.ProtocolName = "Soap";
            importer.Style = ServiceDescriptionImportStyle.Client;
            importer.CodeGenerationOptions = CodeGenerationOptions.GenerateProperties | CodeGenerationOptions.GenerateNewAsync;
            importer.AddServiceDescription(description, null, null);
            CodeNamespace codeNmp = new CodeNamespace();
            codeNmp.Name = "CybeTia.DynamicWebService";
            CodeCompileUnit unit = new CodeCompileUnit();
            unit.Namespaces.Add(codeNmp);
            importer.Import(codeNmp, unit);
            CodeDomProvider provider = CodeDomProvider.CreateProvider("CSharp");
            CompilerParameters parameter = new CompilerParameters();
            parameter.GenerateExecutable = false;
            parameter.OutputAssembly =
                dllPath +
                Guid.NewGuid().ToString()
                + ".dll";
            parameter.ReferencedAssemblies.Add("System.dll");
            parameter.ReferencedAssemblies.Add("System.Xml.dll");
            parameter.ReferencedAssemblies.Add("System.Web.Services.dll");
            parameter.ReferencedAssemblies.Add("System.Data.dll");

            CompilerResults result = provider.CompileAssemblyFromDom(parameter, unit);

            //load assembly and create instance
            Assembly assembly = result.CompiledAssembly;

            // The proxy is the first compiled type whose direct base type is named
            // SoapHttpClientProtocol; if none exists, First throws.
            Type clientProxyType = assembly.GetTypes().First(
                item => item.BaseType.Name == "SoapHttpClientProtocol");

            return Activator.CreateInstance(clientProxyType);

        }

        public static object Call(string url, string methodName, object[] param)
        {
            object proxy = null;
            MethodInfo methodInfo = null;
            if (!proxyCache.TryGetValue(url, out proxy))
            {
                proxy = CreateProxy(url);
                // Two threads may both build a proxy; GetOrAdd returns whichever was stored first,
                // so every caller shares one instance.
                proxy = proxyCache.GetOrAdd(url, proxy);
            }

            // The cache key joins URL and method name with no separator.
            if (!methodCache.TryGetValue(url + methodName, out methodInfo))
            {
                methodInfo = proxy.GetType().GetMethod(methodName);
                if (methodInfo == null)
                {
                    throw new MissingMethodException(proxy.GetType().FullName, methodName);
                }
                methodCache[url + methodName] = methodInfo;
            }

            return ReflectionHelper.FastInvoke(methodInfo, proxy, param);
        }
    }
}
