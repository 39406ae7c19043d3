// Stand-in for the Confluent.Kafka 0.11 client (NuGet serves only 1.5 and later, whose API
// differs): the value types that AnomalySource uses.
using System;
using System.Text;

namespace Confluent.Kafka
{
    public enum ErrorCode
    {
        NoError = 0,
        Local_Transport = -195
    }

    public class Error
    {
        /// <summary>
        /// Here Reason is the enum name. The client fills it with librdkafka's description of the
        /// code.
        /// </summary>
        public Error(ErrorCode code) : this(code, code.ToString())
        {
        }

        public Error(ErrorCode code, string reason)
        {
            Code = code;
            Reason = reason;
        }

        public ErrorCode Code { get; }
        public string Reason { get; }

        /// <summary>True when this is an error.</summary>
        public static implicit operator bool(Error error) => error != null && error.Code != ErrorCode.NoError;

    }

    public class KafkaException : Exception
    {
        public KafkaException(Error error) : base(error.Reason)
        {
            Error = error;
        }

        public Error Error { get; }
    }

    public struct Offset
    {
        public static readonly Offset Beginning = new Offset(-2);

        public Offset(long value)
        {
            Value = value;
        }

        public long Value { get; }

        public static Offset operator +(Offset offset, int count) => new Offset(offset.Value + count);
    }

    public class TopicPartition
    {
        public TopicPartition(string topic, int partition)
        {
            Topic = topic;
            Partition = partition;
        }

        public string Topic { get; }
        public int Partition { get; }
    }

    public class TopicPartitionOffset
    {
        public TopicPartitionOffset(TopicPartition topicPartition, Offset offset)
        {
            TopicPartition = topicPartition;
            Offset = offset;
        }

        public TopicPartition TopicPartition { get; }
        public Offset Offset { get; }
    }

    public sealed class Null
    {
    }

    /// <summary>
    /// This stub has no Topic, Key or Timestamp. The client's Message exposes all three.
    /// </summary>
    public class Message<TKey, TValue>
    {
        public Message(TValue value, int partition, Offset offset, Error error)
        {
            Value = value;
            Partition = partition;
            Offset = offset;
            Error = error;
        }

        public TValue Value { get; }
        public int Partition { get; }
        public Offset Offset { get; }
        public Error Error { get; }
    }
}

namespace Confluent.Kafka.Serialization
{
    public interface IDeserializer<T>
    {
        T Deserialize(string topic, byte[] data);
    }

    public class StringDeserializer : IDeserializer<string>
    {
        private readonly Encoding _encoding;

        public StringDeserializer(Encoding encoding)
        {
            _encoding = encoding;
        }

        public string Deserialize(string topic, byte[] data) => data == null ? null : _encoding.GetString(data);
    }
}
