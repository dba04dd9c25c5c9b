/*
 * Runs the logger end to end. Logger.Write sends LogMessage objects to a local MSMQ queue named by
 * TestConfig. LoggerServer takes them from that queue and stores them in one of three places,
 * chosen by StorageType: JSON lines in a daily .txt file, Item elements in a daily .xml file, or
 * rows of t_log. Storing happens in the background, so tests poll the file or table with WaitFor
 * until the expected count appears. Each test tags its messages with its own Log_Info prefix and
 * matches them by CID, since the queue, folder and database are shared.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Messaging;
using System.Threading;
using System.Xml.Linq;
using CybeTia.Utility;
using Newtonsoft.Json;
using Xunit;

namespace CybeTia.Tests
{
    public class LoggingTests
    {
        /// <summary>
        /// xUnit builds a new instance for every test, so the client config is set again before
        /// each one.
        /// </summary>
        public LoggingTests()
        {
            TestConfig.Load();
            Logger.Config = new ClientConfig { MsmqIP = "127.0.0.1", MsmqName = TestConfig.QueueName };
        }

        private static string DayFile(string extension)
        {
            // Day files are named by today's local date in yyyy-MM-dd form plus the extension.
            return TestConfig.Dir + DateTime.Now.ToString("yyyy-MM-dd") + extension;
        }

        private static void StartServer(StorageTypes storage)
        {
            // A whole new ServerConfig is assigned before Start, so this test's storage type
            // applies. The other settings point at this run's folder, database and queue.
            LoggerServer.Config = new ServerConfig
            {
                Path = TestConfig.Dir,
                ConnectionString = TestConfig.Db,
                DbProviderType = FluentData.DbProviderTypes.Sqlite,
                QueueIp = "127.0.0.1",
                QueueName = TestConfig.QueueName,
                StorageType = storage
            };
            LoggerServer.Start();
        }

        private static List<LogMessage> WriteTwo(string info)
        {
            // The two messages set different fields, so user, type and SQL can be checked after
            // storing. The -1 and -2 suffixes mark the send order.
            var messages = new List<LogMessage>
            {
                new LogMessage { Log_Info = info + "-1", Log_User = "tester", Log_Type = LogType.Error },
                new LogMessage { Log_Info = info + "-2", SQL = "select 1" }
            };
            messages.ForEach(Logger.Write);
            return messages;
        }

        private static void WaitFor(Func<bool> condition)
        {
            // Polls every 200 ms for up to 20 seconds. On timeout the assertion fails the test
            // instead of looping forever.
            var until = DateTime.Now.AddSeconds(20);
            while (!condition())
            {
                Assert.True(DateTime.Now < until, "timed out");
                Thread.Sleep(200);
            }
        }

        private static List<LogMessage> TextLines(string info)
        {
            // Reads each line of today's text file as a JSON LogMessage and keeps only this test's
            // messages. A file that does not exist yet counts as no messages.
            return File.Exists(DayFile(".txt"))
                ? File.ReadAllLines(DayFile(".txt")).Select(JsonConvert.DeserializeObject<LogMessage>).Where(m => m.Log_Info.StartsWith(info)).ToList()
                : new List<LogMessage>();
        }

        [Fact]
        public void Server_started_from_config_xml_writes_the_messages_to_the_days_text_file()
        {
            // With Config null, Start is expected to take the config that ConfigManage loaded from
            // config.xml, which TestConfig pointed at this run.
            LoggerServer.Config = null;
            LoggerServer.Start();
            Assert.Same(ConfigManage.LogServerConfig, LoggerServer.Config);
            Assert.Equal(TestConfig.QueueName, LoggerServer.Config.QueueName);
            Assert.Equal(StorageTypes.Text, LoggerServer.Config.StorageType);

            var sent = WriteTwo("text");
            WaitFor(() => TextLines("text").Count == 2);
            var lines = TextLines("text");
            // Stored order must equal send order, compared by CID.
            Assert.Equal(sent.Select(m => m.CID), lines.Select(m => m.CID));
            Assert.Equal("tester", lines[0].Log_User);
            Assert.Equal(LogType.Error, lines[0].Log_Type);
        }

        [Fact]
        public void Server_writes_xml_items_and_adds_to_the_days_file()
        {
            StartServer(StorageTypes.Xml);
            var sent = WriteTwo("xml");
            // Reloads the file on every call, so items added later are seen.
            Func<List<XElement>> items = () => File.Exists(DayFile(".xml"))
                ? XDocument.Load(DayFile(".xml")).Root.Elements("Item").Where(i => i.Element("Log_Info").Value.StartsWith("xml")).ToList()
                : new List<XElement>();
            WaitFor(() => items().Count == 2);
            Assert.Equal(sent.Select(m => m.CID), items().Select(i => i.Element("CID").Value));
            // XML storage keeps the enum name, Error, whereas the database test expects its
            // number.
            Assert.Equal("Error", items()[0].Element("Log_Type").Value);

            // XmlLog is called directly, without the queue, and synchronously. It must add to the
            // existing day file rather than replace it, giving 3 items.
            new XmlLog().Write(new List<LogMessage> { new LogMessage { Log_Info = "xml-3" } });
            Assert.Equal(3, items().Count);
        }

        [Fact]
        public void Server_inserts_the_messages_into_t_log()
        {
            StartServer(StorageTypes.Database);
            var sent = WriteTwo("db");
            // SQLite returns COUNT as a long, hence the cast.
            Func<long> rows = () => (long)TestConfig.Scalar("select count(*) from t_log where Log_Info like 'db-%'");
            WaitFor(() => rows() == 2);
            // The row is expected to hold LogType.Error as the number 2.
            Assert.Equal(2L, Convert.ToInt64(TestConfig.Scalar(string.Format(
                "select Log_Type from t_log where CID='{0}'", sent[0].CID))));
        }

        [Fact]
        public void A_batch_that_fails_to_store_goes_back_on_the_queue()
        {
            StartServer(StorageTypes.Database);
            // This database file does not exist yet and will have no t_log table, so the server's
            // inserts fail at first.
            var late = TestConfig.Dir + "late.db";
            // Changed on the running server's config object, which the server is expected to read
            // for each batch.
            LoggerServer.Config.ConnectionString = "Data Source=" + late;
            try
            {
                WriteTwo("late");
                // SQLite makes the file on the first insert, which fails for want of t_log.
                WaitFor(() => File.Exists(late));
                // Waits so that at least one insert has failed before the schema is applied.
                Thread.Sleep(1000);
                // Once t_log exists, the batch is expected to come back off the queue and be
                // stored on a later try.
                TestConfig.Execute(File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "schema.sql")), LoggerServer.Config.ConnectionString);
                WaitFor(() => (long)TestConfig.Scalar("select count(*) from t_log where Log_Info like 'late-%'", LoggerServer.Config.ConnectionString) == 2);
            }
            finally
            {
                // LoggerServer.Config is static, so the shared database is restored for later
                // tests.
                LoggerServer.Config.ConnectionString = TestConfig.Db;
            }
        }

        [Fact]
        public void A_message_that_is_no_LogMessage_costs_only_itself()
        {
            // A queue of its own, so no other message can land between the three sent here.
            var name = "cybetia_test_" + Guid.NewGuid().ToString("N");
            var queue = new MSMQ("127.0.0.1", name);
            var first = new LogMessage { Log_Info = "first" };
            var last = new LogMessage { Log_Info = "last" };
            queue.Send(first);
            // Sent through a raw MessageQueue, so its body is a plain string that cannot be read
            // as a LogMessage.
            new MessageQueue("FormatName:DIRECT=TCP:127.0.0.1\\private$\\" + name).Send(new Message { Body = "no log message" });
            queue.Send(last);

            // Each Recive is expected to yield one good message. The unreadable one in the middle
            // is dropped without losing first or last.
            Assert.Equal(new[] { first.CID }, queue.Recive().Select(m => m.CID));
            Assert.Equal(new[] { last.CID }, queue.Recive().Select(m => m.CID));
        }

        [Fact]
        public void A_failing_insert_leaves_t_log_without_the_batch()
        {
            StartServer(StorageTypes.Database);
            var first = new LogMessage { Log_Info = "rollback-1" };
            // The third message reuses the first one's CID, and the test expects that insert to
            // throw.
            var batch = new List<LogMessage> { first, new LogMessage { Log_Info = "rollback-2" }, new LogMessage { CID = first.CID } };

            Assert.ThrowsAny<Exception>(() => new DbLog().Write(batch));
            // No row of the batch may remain, so the two inserts before the failure must be undone
            // as well.
            Assert.Equal(0L, TestConfig.Scalar("select count(*) from t_log where Log_Info like 'rollback-%'"));
        }

        [Fact]
        public void Write_without_a_queue_name_throws()
        {
            // A queue name of only whitespace counts as not configured.
            Logger.Config = new ClientConfig { MsmqIP = "127.0.0.1", MsmqName = " " };
            var ex = Assert.Throws<Exception>(() => Logger.Write(new LogMessage()));
            Assert.Equal("尚未配置消息队列", ex.Message);
        }
    }
}
