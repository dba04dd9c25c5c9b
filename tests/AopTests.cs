using System;
using System.IO;
using CybeTia.Aop;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CybeTia.Tests
{
    public class Calculator
    {
        public int Calls;

        [LogPre, Permission, LogPost]
        public virtual int Add(int a, int b)
        {
            Calls++;
            return a + b;
        }

        [Excepiton]
        public virtual string Query()
        {
            throw new EFException("失败", "select * from t_log");
        }

        public virtual string Plain()
        {
            return "plain";
        }
    }

    public class AopTests
    {
        private static string Capture(Action action)
        {
            var old = Console.Out;
            var writer = new StringWriter();
            Console.SetOut(writer);
            try { action(); }
            finally { Console.SetOut(old); }
            return writer.ToString();
        }

        [Fact]
        public void Proxy_runs_pre_aspects_then_the_method_then_the_post_aspect()
        {
            var calc = Proxy.Create<Calculator>();
            int result = 0;
            var output = Capture(() => result = calc.Add(2, 3));

            Assert.Equal(5, result);
            Assert.Equal(1, calc.Calls);
            var lines = output.Trim().Split('\n');
            Assert.Equal(new[] { "方法名：Add", "权限判断：", "方法名：Add,结果：5" }, Array.ConvertAll(lines, l => l.Trim()));
        }

        [Fact]
        public void Exception_aspect_prints_the_sql_and_the_call_returns_default()
        {
            var calc = Proxy.Create<Calculator>();
            string result = "unset";
            var output = Capture(() => result = calc.Query());

            Assert.Null(result);
            Assert.Contains("异常处理日志:", output);
            Assert.Contains("sql:select * from t_log", output);
        }

        [Fact]
        public void Method_without_aspects_is_inherited_and_the_type_is_cached()
        {
            var first = Proxy.Create<Calculator>();
            var second = Proxy.Create<Calculator>();

            Assert.Equal("plain", first.Plain());
            Assert.Equal(typeof(Calculator), first.GetType().GetMethod("Plain").DeclaringType);
            Assert.Same(first.GetType(), second.GetType());
            Assert.Same(Proxy.ProxyTypeCache[typeof(Calculator).FullName], second.GetType());
        }
    }
}
