// Stand-in for the Confluent.Kafka 0.11 consumer, over a folder that stands in for the broker:
// bootstrap.servers names the folder, topic T is the file T in it, one message a line, the offset
// is the line index, one partition.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using Confluent.Kafka.Serialization;

namespace Confluent.Kafka
{
    public class Consumer<TKey, TValue> : IDisposable
    {
        private readonly string _folder;
        private readonly IDeserializer<TValue> _valueDeserializer;
        private string _topic;
        private bool _assignmentPending;
        private long _position;
        private bool _eofRaised;

        /// <summary>
        /// The key deserializer is ignored and no key is ever read. The client instead uses it to
        /// deserialize each message's key.
        /// </summary>
        public Consumer(IEnumerable<KeyValuePair<string, object>> config, IDeserializer<TKey> keyDeserializer, IDeserializer<TValue> valueDeserializer)
        {
            _folder = config.Where(entry => entry.Key == "bootstrap.servers").Select(entry => entry.Value as string).FirstOrDefault();
            _valueDeserializer = valueDeserializer;
        }

        public event EventHandler<List<TopicPartition>> OnPartitionsAssigned;
        public event EventHandler<Error> OnError;
        public event EventHandler<TopicPartitionOffset> OnPartitionEOF;

        public void Subscribe(string topic)
        {
            _topic = topic;
            _assignmentPending = true;
        }

        /// <summary>
        /// Only the offset of the last partition listed is kept, and each entry's topic is ignored.
        /// The client instead assigns every partition given.
        /// </summary>
        public void Assign(IEnumerable<TopicPartitionOffset> partitions)
        {
            foreach (var partition in partitions)
            {
                _position = partition.Offset.Value == Offset.Beginning.Value ? 0 : partition.Offset.Value;
                _eofRaised = false;
            }
        }

        public bool Consume(out Message<TKey, TValue> message, int millisecondsTimeout)
        {
            message = null;
            if (string.IsNullOrEmpty(_folder) || !Directory.Exists(_folder))
            {
                OnError?.Invoke(this, new Error(ErrorCode.Local_Transport, "Broker folder not found: " + _folder));
                return false;
            }

            if (_assignmentPending)
            {
                _assignmentPending = false;
                OnPartitionsAssigned?.Invoke(this, new List<TopicPartition> { new TopicPartition(_topic, 0) });
            }

            var clock = Stopwatch.StartNew();
            while (true)
            {
                var lines = ReadCompleteLines();
                if (_position < lines.Length)
                {
                    var value = _valueDeserializer.Deserialize(_topic, Encoding.UTF8.GetBytes(lines[_position]));
                    message = new Message<TKey, TValue>(value, 0, new Offset(_position), new Error(ErrorCode.NoError));
                    _position++;
                    _eofRaised = false;
                    return true;
                }

                if (!_eofRaised)
                {
                    _eofRaised = true;
                    OnPartitionEOF?.Invoke(this, new TopicPartitionOffset(new TopicPartition(_topic, 0), new Offset(_position)));
                }

                var remaining = millisecondsTimeout - (int)clock.ElapsedMilliseconds;
                if (remaining <= 0)
                {
                    return false;
                }

                Thread.Sleep(Math.Min(remaining, 20));
            }
        }

        /// <summary>
        /// Nothing is released here. The client's Dispose closes the consumer and its librdkafka
        /// handle.
        /// </summary>
        public void Dispose()
        {
        }

        /// <summary>The topic file's lines that end in a line break; a missing file is an empty topic.</summary>
        private string[] ReadCompleteLines()
        {
            var path = Path.Combine(_folder, _topic);
            if (!File.Exists(path))
            {
                return new string[0];
            }

            using (var stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete))
            using (var reader = new StreamReader(stream, Encoding.UTF8))
            {
                var parts = reader.ReadToEnd().Split('\n');
                // The last part follows the last line break: empty, or a line still being written.
                return parts.Take(parts.Length - 1).Select(line => line.TrimEnd('\r')).ToArray();
            }
        }
    }
}
