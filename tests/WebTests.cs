/*
 * Exercises the example web app over HTTP. It calls service.ashx with sc naming a class and op a
 * method, and calls Calculator.asmx through DynamicWebService. The site address comes from the
 * AppConfig passed to the constructor. Get turns an HTTP error reply into its status code, so
 * tests can assert on refusals.
 */
using System;
using System.Linq;
using System.Messaging;
using System.Net;
using CybeTia.Utility;
using CybeTia.Utility.Web;
using Newtonsoft.Json.Linq;
using Xunit;

namespace CybeTia.Tests
{
    /// <summary>
    /// Against the example web app (examples/Web), which the README's test command starts.
    /// </summary>
    [Collection("App.config")]
    public class WebTests
    {
        private readonly string Site;

        public WebTests(AppConfig config)
        {
            Site = config.WebExampleUrl;
        }

        /// <summary>
        /// On an HTTP error response, body is set to null and the status code is returned. Other
        /// WebExceptions, such as a refused connection, are not caught and fail the test.
        /// </summary>
        private HttpStatusCode Get(string query, out string body)
        {
            try
            {
                // UTF-8 so that Chinese text in replies is decoded correctly.
                using (var client = new WebClient { Encoding = System.Text.Encoding.UTF8 })
                {
                    body = client.DownloadString(Site + "service.ashx?" + query);
                    return HttpStatusCode.OK;
                }
            }
            catch (WebException ex) when (ex.Response is HttpWebResponse)
            {
                body = null;
                return ((HttpWebResponse)ex.Response).StatusCode;
            }
        }

        [Fact]
        public void ServiceHandle_runs_the_named_service_method()
        {
            string body;
            Assert.Equal(HttpStatusCode.OK, Get("sc=CybeTia.Example.ExampleService&op=Menu", out body));
            // Menu is expected to answer with the menu tree as a JSON array; Add answers with
            // plain 3.
            Assert.Equal("日志", (string)JArray.Parse(body)[0]["Children"][0]["Name"]);

            Assert.Equal(HttpStatusCode.OK, Get("sc=CybeTia.Example.ExampleService&op=Add", out body));
            Assert.Equal("3", body);
        }

        [Fact]
        public void ServiceHandle_refuses_unmarked_methods_and_unknown_classes()
        {
            string body;
            // Both a method not marked for the handler and an unknown class end in status 500.
            Assert.Equal(HttpStatusCode.InternalServerError, Get("sc=CybeTia.Example.ExampleService&op=Hidden", out body));
            Assert.Equal(HttpStatusCode.InternalServerError, Get("sc=CybeTia.Example.NoSuchService&op=Menu", out body));
        }

        [Fact]
        public void Log_method_puts_the_message_on_the_log_servers_queue()
        {
            string cid;
            // The reply body of Log is the CID of the queued message.
            Assert.Equal(HttpStatusCode.OK, Get("sc=CybeTia.Example.ExampleService&op=Log&info=web-test", out cid));

            // Reads the fixed local queue cybetia_log. The formatter lists LogMessage so the
            // bodies can be read back, and GetAllMessages reads them without removing them.
            var queue = new MessageQueue("FormatName:DIRECT=TCP:127.0.0.1\\private$\\cybetia_log")
            {
                Formatter = new XmlMessageFormatter(new[] { typeof(LogMessage) })
            };
            var message = queue.GetAllMessages().Select(m => (LogMessage)m.Body).Single(m => m.CID == cid);
            Assert.Equal("web-test", message.Log_Info);
        }

        private static int Clients()
        {
            // Counts loaded assemblies that define the generated client type; each client
            // DynamicWebService builds adds one.
            return AppDomain.CurrentDomain.GetAssemblies().Count(a => a.GetType("CybeTia.DynamicWebService.Calculator") != null);
        }

        [Fact]
        public void DynamicWebService_calls_the_soap_service_and_keeps_the_client()
        {
            var url = Site + "Calculator.asmx";

            Assert.Equal(5, DynamicWebService.Call(url, "Add", new object[] { 2, 3 }));
            var clients = Clients();
            Assert.Equal("你好", DynamicWebService.Call(url, "Echo", new object[] { "你好" }));
            // A second call to the same url must reuse the client, so no new assembly appears.
            Assert.Equal(clients, Clients());

            // Another url of the same service gets a client of its own, whose type has the same name.
            Assert.Equal(7, DynamicWebService.Call(Site + "./Calculator.asmx", "Add", new object[] { 3, 4 }));
            Assert.Equal(clients + 1, Clients());
        }
    }
}
