/*
 * Checks CybeTia.Utility helpers that need no database, queue or web site: comb GUIDs, code
 * numbering, enum parsing, the cache, LinqEx.ForEach, menu JSON and FastInvoke. Counter is the
 * target for FastInvoke, offering an instance method with a result, a void method and a static
 * method.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using CybeTia.Utility;
using CybeTia.Utility.Cache;
using CybeTia.Utility.Reflection;
using CybeTia.Utility.UI;
using Newtonsoft.Json.Linq;
using Xunit;

namespace CybeTia.Tests
{
    public class Counter
    {
        /// <summary>
        /// Public so tests can read the running total after calls made through FastInvoke.
        /// </summary>
        public int Total;

        public int Add(int a, int b) { Total += a + b; return Total; }

        public void Reset() { Total = 0; }

        public static string Join(string a, int b) { return a + b; }
    }

    public class UtilityTests
    {
        [Fact]
        public void CombGuid_carries_its_creation_time()
        {
            var before = DateTime.Now;
            var guid = StringDeal.NewCombGuid();
            var date = StringDeal.GetDateFromCombGuid(guid);

            // The time read back from the GUID must be within one second of the time before
            // creation.
            Assert.True(Math.Abs((date - before).TotalMilliseconds) < 1000, date.ToString("o"));
            Assert.NotEqual(guid, StringDeal.NewCombGuid());
        }

        [Fact]
        public void NewCode_takes_the_smallest_free_segment()
        {
            // With prefix 0001 and segments 0001 and 0003 taken, the free 0002 comes before 0004.
            // Segments default to four digits. With no prefix and length 3, 001 and 002 lead to
            // 003. An empty or null list starts at 0001 after the prefix.
            Assert.Equal("00010002", StringDeal.NewCode(new[] { "00010001", "00010003" }, "0001"));
            Assert.Equal("003", StringDeal.NewCode(new[] { "001", "002" }, null, 3));
            Assert.Equal("00050001", StringDeal.NewCode(new string[0], "0005"));
            Assert.Equal("0001", StringDeal.NewCode(null, null));
        }

        [Fact]
        public void ToEnum_parses_names_and_values()
        {
            // Names parse regardless of case. The int overload maps 1 to Xml and throws a plain
            // Exception for 7, which is no member's value.
            Assert.Equal(StorageTypes.Database, EnumEx.ToEnum<StorageTypes>("database"));
            Assert.Equal(StorageTypes.Xml, EnumEx.ToEnum<StorageTypes, int>(1));
            Assert.Throws<Exception>(() => EnumEx.ToEnum<StorageTypes, int>(7));
        }

        [Fact]
        public void Cache_and_ForEach()
        {
            var cache = new Cache<string, string>();
            // A missing key reads as null instead of throwing, and a second set replaces the first
            // value.
            Assert.Null(cache["a"]);
            cache["a"] = "1";
            cache["a"] = "2";
            Assert.Equal("2", cache["a"]);

            var seen = new List<int>();
            LinqEx.ForEach(new[] { 1, 2, 3 }, seen.Add);
            Assert.Equal(new[] { 1, 2, 3 }, seen);
        }

        [Fact]
        public void Menus_serialize_to_json()
        {
            var leaf = new MenuNode<string> { Name = "日志", IsLeaf = true, Metadata = "/log" };
            var root = new MenuNode<string> { Name = "系统", Children = new List<MenuNode<string>> { leaf } };

            var json = JObject.Parse(root.ToJson());
            // The child's Metadata is read back from inside the parent's Children array.
            Assert.Equal("/log", (string)json["Children"][0]["Metadata"]);

            var list = JArray.Parse(new List<MenuNode<string>> { root, leaf }.ToJson());
            Assert.Equal("日志", (string)list[1]["Name"]);

            // The non-generic MenuNode takes any Metadata, here an int. Children left unset are
            // written as JSON null.
            var array = JArray.Parse(new[] { new MenuNode { Name = "a", Metadata = 5 } }.ToJson());
            Assert.Equal(5, (int)array[0]["Metadata"]);
            Assert.Equal(JTokenType.Null, array[0]["Children"].Type);
        }

        [Fact]
        public void FastInvoke_calls_the_method_and_caches_the_invoker()
        {
            var counter = new Counter();
            var add = typeof(Counter).GetMethod("Add");

            // Add returns the new total: 0+2+3 gives 5, then 5+1+0 gives 6, which shows the same
            // counter is used both times.
            Assert.Equal(5, add.FastInvoke(counter, new object[] { 2, 3 }));
            // After the first call the invoker is cached under the method's token, and the second
            // call must reuse that same object.
            var cached = InvokeCache.Cache[add.MethodToken()];
            Assert.NotNull(cached);
            Assert.Equal(6, add.FastInvoke(counter, new object[] { 1, 0 }));
            Assert.Same(cached, InvokeCache.Cache[add.MethodToken()]);

            // A void method yields null. A static method takes null as its target: "a" joined with
            // 1 gives "a1".
            Assert.Null(typeof(Counter).GetMethod("Reset").FastInvoke(counter, new object[0]));
            Assert.Equal(0, counter.Total);
            Assert.Equal("a1", typeof(Counter).GetMethod("Join").FastInvoke(null, new object[] { "a", 1 }));
        }
    }
}
