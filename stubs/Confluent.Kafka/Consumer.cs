// Stand-in for the Confluent.Kafka 0.11 consumer, over a folder that stands in for the broker:
// bootstrap.servers names the folder, topic T is the file T in it, one message a line, the offset
// is the line index, one partition.
using System;
using System.Collections.Generic;
using Confluent.Kafka.Serialization;

namespace Confluent.Kafka
{
    public class Consumer<TKey, TValue> : IDisposable
    {
        public Consumer(IEnumerable<KeyValuePair<string, object>> config, IDeserializer<TKey> keyDeserializer, IDeserializer<TValue> valueDeserializer)
        {
            throw new NotImplementedException();
        }

        public event EventHandler<List<TopicPartition>> OnPartitionsAssigned;
        public event EventHandler<Error> OnError;
        public event EventHandler<TopicPartitionOffset> OnPartitionEOF;

        public void Subscribe(string topic)
        {
            throw new NotImplementedException();
        }

        public void Assign(IEnumerable<TopicPartitionOffset> partitions)
        {
            throw new NotImplementedException();
        }

        public bool Consume(out Message<TKey, TValue> message, int millisecondsTimeout)
        {
            throw new NotImplementedException();
        }

        public void Dispose()
        {
        }
    }
}
