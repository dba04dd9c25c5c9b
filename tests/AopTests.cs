/*
 * Tests Proxy.Create. Console output shows the order in which attribute aspects run around a
 * virtual method. The tests also check that an exception from the method still reaches the caller,
 * that a non-virtual method with an aspect is refused, and that proxy types are reused from
 * Proxy.ProxyTypeCache. Capture redirects Console.Out for one call, and parallel runs are turned
 * off for the assembly because the console is shared by the whole process.
 */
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

        [Excepiton, LogPost]
        public virtual string Query()
        {
            throw new EFException("失败", "select * from t_log");
        }

        [LogPost]
        public virtual void Reset()
        {
            Calls = 0;
        }

        public virtual string Plain()
        {
            return "plain";
        }
    }

    public class Ledger
    {
        [LogPre]
        public string Balance()
        {
            return "0";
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
            // Each line is trimmed to drop the carriage return that remains when the newline is
            // \r\n and the text is split on '\n' alone.
            var lines = output.Trim().Split('\n');
            Assert.Equal(new[] { "方法名：Add", "权限判断：", "方法名：Add,结果：5" }, Array.ConvertAll(lines, l => l.Trim()));
        }

        [Fact]
        public void Exception_aspect_prints_the_sql_and_the_exception_reaches_the_caller()
        {
            var calc = Proxy.Create<Calculator>();
            var output = Capture(() => Assert.Throws<EFException>(() => calc.Query()));

            Assert.Contains("异常处理日志:", output);
            Assert.Contains("sql:select * from t_log", output);
            // Query throws before it has a result, so the test expects no line containing 结果.
            Assert.DoesNotContain("结果", output);
        }

        [Fact]
        public void Post_aspect_on_a_void_method_logs_an_empty_result()
        {
            var calc = Proxy.Create<Calculator>();
            calc.Calls = 4;
            // The result of a void method is logged as empty. The call still reaches the base
            // Reset, which zeroes the counter that was set to 4.
            Assert.Equal("方法名：Reset,结果：", Capture(() => calc.Reset()).Trim());
            Assert.Equal(0, calc.Calls);
        }

        [Fact]
        public void Aspect_on_a_non_virtual_method_is_refused()
        {
            Assert.Throws<NotSupportedException>(() => Proxy.Create<Ledger>());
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
