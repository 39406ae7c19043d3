/*
 * Streams anomalies from a Kafka topic as an observable. Each subscription runs a long-running
 * task that consumes JSON messages, deserializes them and pushes them to the observer until it is
 * cancelled or Kafka reports an error. The next offset of each partition is kept across
 * subscriptions, so a later subscription resumes where the previous one stopped. IsConnecting
 * turns true when a run starts and false when a partition reaches its end or the run ends.
 */
using System;

using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;

using System.Reactive.Linq;
using System.Reactive.Subjects;

using System.Text;
using System.Threading;
using System.Threading.Tasks;

using Ixdalin.Ace.ManagedDialogs.Common;
using Ixdalin.Ace.ManagedDialogs.Anomalies.Configuration;

using Confluent.Kafka;
using Confluent.Kafka.Serialization;

using Newtonsoft.Json;

namespace Ixdalin.Ace.ManagedDialogs.Anomalies.Models
{
	public class AnomalySource : IAnomalySource
	{
		private const string KAFKA_CLIENT_ID_FORMAT = "AnomalyDetection.AnomalyViewer.{0}";

		private const string ANOMALIES_TOPIC = "AnomalyDetection.Anomalies";

		private readonly KafkaBrokerOptions _kafkaBrokerOptions;
		private readonly string _kafkaClientId;

		public AnomalySource(KafkaBrokerOptions kafkaBrokerOptions)
		{
			Guard.NotNull(kafkaBrokerOptions, nameof(kafkaBrokerOptions));

			_kafkaBrokerOptions = kafkaBrokerOptions;

			// The machine name is used as both client id and group id, so each machine forms its
			// own consumer group.
			_kafkaClientId = String.Format(KAFKA_CLIENT_ID_FORMAT, Environment.MachineName);

			// Disposing the subscription cancels the token, which ends the consume loop; an
			// exception thrown by ReceiveAnomalies faults the task and reaches the observer as
			// OnError.
			Anomalies = Observable.Create<Contracts.Anomaly>((observer, cancellationToken) =>
				Task.Factory.StartNew(
					() => ReceiveAnomalies(observer, cancellationToken),
					cancellationToken,
					TaskCreationOptions.DenyChildAttach | TaskCreationOptions.LongRunning,
					TaskScheduler.Default));

			_isConnecting = new BehaviorSubject<bool>(false);
		}
		public IObservable<Contracts.Anomaly> Anomalies { get; }

		public IObservable<bool> IsConnecting
		{
			get { return _isConnecting; }
		}

		/// <summary>
		/// Shared across subscriptions, one entry per partition. A resubscribe resumes each partition
		/// right after its last delivered message instead of replaying from the beginning.
		/// </summary>
		private readonly ConcurrentDictionary<int, Offset> _offsets = new ConcurrentDictionary<int, Offset>();

		private readonly BehaviorSubject<bool> _isConnecting;

		private void ReceiveAnomalies(IObserver<Contracts.Anomaly> observer, CancellationToken cancellationToken)
		{
			try
			{
				_isConnecting.OnNext(true);
				using (var consumer = CreateConsumer())
				{
					// Offsets are assigned manually from _offsets because auto commit is off, so no
					// committed position exists for the group.
					consumer.OnPartitionsAssigned += (sender, e) => consumer.Assign(e.Select(topicPartition => new TopicPartitionOffset(topicPartition, _offsets.TryGetValue(topicPartition.Partition, out var offset) ? offset : Offset.Beginning)));

					// Keeps only the first error reported. An Error converts to true when its code
					// is not NoError.
					var kafkaError = new Error(ErrorCode.NoError);
					consumer.OnError += (sender, e) =>
					{
						if (!kafkaError)
						{
							kafkaError = e;
						}
					};

					// Reaching a partition's end means the backlog has been read, so the
					// connecting flag drops while consumption goes on.
					consumer.OnPartitionEOF += (sender, e) =>
					{
						_isConnecting.OnNext(false);
					};

					consumer.Subscribe(ANOMALIES_TOPIC);
					while (true)
					{
						cancellationToken.ThrowIfCancellationRequested();

						Message<Null, string> message = null;
						// Polls in 100 ms steps until a message arrives, cancellation is requested
						// or an error is recorded; after cancellation, the outer loop's check
						// throws OperationCanceledException.
						while (!cancellationToken.IsCancellationRequested && !consumer.Consume(out message, 100) && !kafkaError)
							;

						if (kafkaError)
						{
							throw new KafkaException(kafkaError);
						}

						if (message != null)
						{
							if (message.Error)
							{
								throw new KafkaException(message.Error);
							}

							var anomaly = DeserializeMessage(message);

							observer.OnNext(anomaly);

							// Stores the offset after this message, so a message at offset 41
							// stores 42, and a later assignment starts at the first message not
							// yet delivered.
							_offsets[message.Partition] = message.Offset + 1;
						}
					}
				}
			}
			finally
			{
				// Clears the flag however the run ends, including on cancellation and errors.
				_isConnecting.OnNext(false);
			}
		}

		private Contracts.Anomaly DeserializeMessage(Message<Null, string> message)
		{
			return JsonConvert.DeserializeObject<Contracts.Anomaly>(message.Value);
		}

		private Consumer<Null, string> CreateConsumer()
		{
			// Auto commit is off and auto.offset.reset is earliest, so a partition with no stored
			// offset is read from its beginning.
			return new Consumer<Null, string>(
				new Dictionary<string, object>
				{
					["bootstrap.servers"] = _kafkaBrokerOptions.BootstrapServers,
					["client.id"] = _kafkaClientId,
					["group.id"] = _kafkaClientId,
					["socket.timeout.ms"] = 10000,
					["enable.auto.commit"] = false,
					["log.connection.close"] = false,
					["default.topic.config"] = new Dictionary<string, object>
					{
						["auto.offset.reset"] = "earliest"
					}
				}, null, new StringDeserializer(Encoding.UTF8));
		}
	}
}
