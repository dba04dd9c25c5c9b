/*
 * Checks LangInstance's text lookup against rows inserted once into T_Language and T_KEY_VALUE of
 * the per-run database that TestConfig builds. Each test starts the lookup itself. The static
 * field current is read through the GetLanguage delegate and picks the language a lookup answers
 * in. Tests that change rows put them back in a finally block, because later tests read the same
 * rows.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Web;
using System.Web.SessionState;
using CybeTia.Utility;
using Xunit;

namespace CybeTia.Tests
{
    /// <summary>
    /// xUnit runs the classes of the App.config collection one after another, not in parallel. This
    /// matters here because these tests change shared static state such as LangInstance,
    /// ConfigManage and HttpContext.Current.
    /// </summary>
    [Collection("App.config")]
    public class LanguageTests
    {
        /// <summary>
        /// Lower-case on purpose: the stored codes are upper-case (EN, ZH), and the assertions
        /// expect "en" to find the EN rows.
        /// </summary>
        private static string current = "en";

        static LanguageTests()
        {
            TestConfig.Load();
            // JA is inactive (status '0'), ZH has no 'bye', and 'order' exists only for system
            // ERP. The lookup test relies on each of these for its empty and missing cases.
            TestConfig.Execute(@"
                insert into T_Language(name, value, status) values('English', 'EN', '1'), ('中文', 'ZH', '1'), ('日本語', 'JA', '0');
                insert into T_KEY_VALUE(SYSTEM_NAME, [KEY], LANGUAGE_VALUE, VALUE) values
                    ('CRM', 'hello', 'EN', 'Hello'), ('CRM', 'hello', 'ZH', '你好'), ('CRM', 'hello', 'JA', 'こんにちは'),
                    ('CRM', 'bye', 'EN', 'Bye'), ('ERP', 'order', 'EN', 'Order');");
        }

        private static void Start()
        {
            // The delegate reads current on every call, so later changes to the field switch the
            // language without another Start.
            ConfigManage.LanguageConfig.GetLanguage = () => current;
            LangInstance.Start(new LanguageConfig { SystemName = "CRM", ConnectionString = "ignored" });
        }

        [Fact]
        public void Lang_answers_in_the_current_language()
        {
            Start();
            // Conifg has to be the very ConfigManage.LanguageConfig object. That is why the
            // delegate set on the latter is seen by lookups.
            Assert.Same(ConfigManage.LanguageConfig, LangInstance.Conifg);
            Assert.Equal("CRM", LangInstance.Conifg.SystemName);

            current = "en";
            Assert.Equal("Hello", LangInstance.Lang["hello"]);
            current = "zh";
            Assert.Equal("你好", LangInstance.Lang["hello"]);
            // For ZH the test expects an empty string for a key this system has only in other
            // languages. It expects KeyNotFoundException for a key of another system and for any
            // key in the inactive JA.
            Assert.Equal("", LangInstance.Lang["bye"]);
            Assert.Throws<KeyNotFoundException>(() => LangInstance.Lang["order"]);
            current = "ja";
            Assert.Throws<KeyNotFoundException>(() => LangInstance.Lang["hello"]);
        }

        [Fact]
        public void GetLanguageList_names_only_active_languages()
        {
            Start();
            var list = LangInstance.Lang.GetLanguageList();
            // Only active languages are listed, so JA is left out. Sorting keeps the check
            // independent of the order the list comes back in.
            Assert.Equal(new[] { "EN", "ZH" }, list.Select(l => l.Value).OrderBy(v => v).ToArray());
            Assert.Equal("English", list.Single(l => l.Value == "EN").Name);

            TestConfig.Execute("update T_Language set status='0'");
            try
            {
                // With no active language at all, the list is expected to be null rather than
                // empty.
                Assert.Null(LangInstance.Lang.GetLanguageList());
            }
            finally
            {
                // Reactivates only EN and ZH, since JA was inserted inactive.
                TestConfig.Execute("update T_Language set status='1' where value<>'JA'");
            }
        }

        [Fact]
        public void ReStart_picks_up_changed_texts()
        {
            Start();
            current = "en";
            TestConfig.Execute("update T_KEY_VALUE set VALUE='Hi' where [KEY]='hello' and LANGUAGE_VALUE='EN'");
            try
            {
                // Texts are expected to be loaded at Start and held. The changed row is therefore
                // not seen until ReStart reloads them.
                Assert.Equal("Hello", LangInstance.Lang["hello"]);
                LangInstance.ReStart();
                Assert.Equal("Hi", LangInstance.Lang["hello"]);
            }
            finally
            {
                TestConfig.Execute("update T_KEY_VALUE set VALUE='Hello' where [KEY]='hello' and LANGUAGE_VALUE='EN'");
            }
        }

        [Fact]
        public void Start_without_a_system_name_throws()
        {
            // A config without SystemName must make Start throw a plain Exception with exactly
            // this message.
            var ex = Assert.Throws<Exception>(() => LangInstance.Start(new LanguageConfig()));
            Assert.Equal("系统名称不能为空", ex.Message);
        }

        [Fact]
        public void Default_language_comes_from_the_session_else_the_ui_culture()
        {
            // With no GetLanguage delegate the language must come from the web request. So a fake
            // HttpContext with an in-process session is built and made current.
            ConfigManage.LanguageConfig.GetLanguage = null;
            LangInstance.Start(new LanguageConfig { SystemName = "CRM" });
            var request = new HttpRequest("", "http://localhost/", "");
            var context = new HttpContext(request, new HttpResponse(new StringWriter()));
            SessionStateUtility.AddHttpSessionStateToContext(context, new HttpSessionStateContainer("s", new SessionStateItemCollection(),
                new HttpStaticObjectsCollection(), 20, true, HttpCookieMode.UseCookies, SessionStateMode.InProc, false));
            HttpContext.Current = context;
            var culture = Thread.CurrentThread.CurrentUICulture;
            try
            {
                // No Accept-Language header and no session value.
                Thread.CurrentThread.CurrentUICulture = new CultureInfo("zh");
                // No session value yet, so the zh UI culture decides.
                Assert.Equal("你好", LangInstance.Lang["hello"]);
                context.Session["Language"] = "zh";
                Assert.Equal("你好", LangInstance.Lang["hello"]);
                // The session value is expected to take priority: en wins even though the UI
                // culture is still zh.
                context.Session["Language"] = "en";
                Assert.Equal("Hello", LangInstance.Lang["hello"]);
            }
            finally
            {
                // Both are restored so later tests on this thread do not see the fake request or
                // the changed culture.
                HttpContext.Current = null;
                Thread.CurrentThread.CurrentUICulture = culture;
            }
        }
    }
}
