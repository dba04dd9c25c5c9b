// Stand-in for System.Messaging (MSMQ), a Windows server that cannot be had here; Mono's own copy
// cannot read this code's queues. Only what MSMQ.cs calls: a queue kept on disk under the system
// temp folder, one XmlSerializer file per message, shared by every process on this machine.
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Xml;
using System.Xml.Serialization;

namespace System.Messaging
{
    public class Message
    {
        private object _body;

        /// <summary>
        /// Reads a received body on its first use, as MSMQ does, so a body that matches none of
        /// the formatter's types throws there and not where the message was taken.
        /// </summary>
        internal Func<object> Read { get; set; }

        public object Body
        {
            get
            {
                if (Read != null)
                {
                    _body = Read();
                    Read = null;
                }
                return _body;
            }
            set
            {
                _body = value;
            }
        }
    }

    public class XmlMessageFormatter
    {
        public Type[] TargetTypes { get; set; }

        public XmlMessageFormatter(Type[] targetTypes)
        {
            TargetTypes = targetTypes;
        }

        internal object Read(string xml)
        {
            using (var reader = XmlReader.Create(new StringReader(xml)))
            {
                foreach (var type in TargetTypes)
                {
                    var serializer = new XmlSerializer(type);
                    if (serializer.CanDeserialize(reader))
                    {
                        return serializer.Deserialize(reader);
                    }
                }
            }
            throw new InvalidOperationException("The message body matches none of the formatter's target types.");
        }
    }

    public class MessageQueue
    {
        private static long _sequence;

        private readonly string _folder;

        public XmlMessageFormatter Formatter { get; set; }

        /// <summary>
        /// The folder is derived from the whole path, so the same path names the same queue in
        /// every process.
        /// </summary>
        public MessageQueue(string path)
        {
            _folder = Path.Combine(Path.GetTempPath(), "msmq", Regex.Replace(path.ToLowerInvariant(), @"[^a-z0-9._-]+", "_"));
            Directory.CreateDirectory(_folder);
        }

        /// <summary>
        /// Written under a temporary name and then renamed, so a reader never sees half a message.
        /// File names sort in the order sent.
        /// </summary>
        public void Send(Message message)
        {
            var name = string.Format("{0:D19}-{1:D10}-{2:N}", DateTime.UtcNow.Ticks, Interlocked.Increment(ref _sequence), Guid.NewGuid());
            var temp = Path.Combine(_folder, name + ".tmp");
            using (var stream = File.Create(temp))
            {
                new XmlSerializer(message.Body.GetType()).Serialize(stream, message.Body);
            }
            File.Move(temp, Path.Combine(_folder, name + ".msg"));
        }

        private string[] Files()
        {
            return Directory.GetFiles(_folder, "*.msg").OrderBy(f => f, StringComparer.Ordinal).ToArray();
        }

        private Message Read(string file)
        {
            var xml = File.ReadAllText(file);
            var formatter = Formatter;
            return new Message { Read = () => formatter.Read(xml) };
        }

        /// <summary>
        /// Every message in the queue, oldest first, left in place.
        /// </summary>
        public Message[] GetAllMessages()
        {
            return Files().Select(Read).ToArray();
        }

        /// <summary>
        /// Removes and returns the oldest message, waiting until there is one.
        /// </summary>
        public Message Receive()
        {
            while (true)
            {
                foreach (var file in Files())
                {
                    Message message;
                    try
                    {
                        message = Read(file);
                        File.Delete(file);
                    }
                    catch (FileNotFoundException)
                    {
                        // Taken by another receiver in the meantime.
                        continue;
                    }
                    return message;
                }
                Thread.Sleep(100);
            }
        }
    }
}
