using System.Web.Services;

namespace CybeTia.Example
{
    /// <summary>
    /// A small SOAP service (Calculator.asmx) that ExampleService calls through DynamicWebService.
    /// </summary>
    [WebService(Namespace = "http://example.cybetia/")]
    public class Calculator : WebService
    {
        [WebMethod]
        public int Add(int a, int b)
        {
            return a + b;
        }

        [WebMethod]
        public string Echo(string text)
        {
            return text;
        }
    }
}
