/*
 * Exposes three operations to the ServiceHandle dispatcher. Menu returns a JSON tree with one
 * parent entry holding two leaves, whose Metadata URLs point back at this service's Log and Add
 * operations. Add calls the site's own Calculator SOAP service with the fixed arguments 1 and 2.
 * Log queues a message built from the request. The static constructor sets Logger.Config from the
 * QueueIp and QueueName app settings before the class is first used, so Log writes to the
 * configured queue.
 */
using System.Collections.Generic;
using System.Configuration;
using System.Web;
using CybeTia.Utility;
using CybeTia.Utility.UI;
using CybeTia.Utility.Web;
using CybeTia.Utility.Web.Ajax;

namespace CybeTia.Example
{
    /// <summary>
    /// Served by ServiceHandle: service.ashx?sc=CybeTia.Example.ExampleService&amp;op=Menu
    /// </summary>
    [Service]
    public class ExampleService
    {
        static ExampleService()
        {
            Logger.Config = new ClientConfig
            {
                MsmqIP = ConfigurationManager.AppSettings["QueueIp"],
                MsmqName = ConfigurationManager.AppSettings["QueueName"]
            };
        }

        [ServiceMethod]
        public string Menu()
        {
            var log = new MenuNode<string> { Name = "日志", IsLeaf = true, Metadata = "service.ashx?sc=CybeTia.Example.ExampleService&op=Log" };
            var add = new MenuNode<string> { Name = "加法", IsLeaf = true, Metadata = "service.ashx?sc=CybeTia.Example.ExampleService&op=Add" };
            return new List<MenuNode<string>> { new MenuNode<string> { Name = "示例", Children = new List<MenuNode<string>> { log, add } } }.ToJson();
        }

        /// <summary>
        /// Calls this site's Calculator.asmx through DynamicWebService.
        /// </summary>
        [ServiceMethod]
        public object Add()
        {
            var url = HttpContext.Current.Request.Url.GetLeftPart(System.UriPartial.Authority) + VirtualPathUtility.ToAbsolute("~/Calculator.asmx");
            return DynamicWebService.Call(url, "Add", new object[] { 1, 2 });
        }

        /// <summary>
        /// Sends the request's "info" to the log server's queue.
        /// </summary>
        [ServiceMethod]
        public string Log()
        {
            var message = new LogMessage { Log_Option = "example", Log_Info = HttpContext.Current.Request["info"] };
            Logger.Write(message);
            return message.CID;
        }

        public string Hidden()
        {
            return "not a service method";
        }
    }
}
