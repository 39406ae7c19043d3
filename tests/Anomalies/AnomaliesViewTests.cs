/*
 * Tests the anomaly page end to end without a real broker. Each test clears the persons, devices
 * and accessevents tables, seeds rows through TestEnvironment, and appends anomaly messages as
 * JSON lines to a topic file in a temporary broker folder. It then builds an AnomalyPage, which
 * points the parameter store at that folder, wires the repositories to the view model and runs its
 * connect command. Anomalies and event lookups arrive on other threads, so assertions poll with
 * Until instead of checking at once.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Confluent.Kafka;
using Ixdalin.Ace.ManagedDialogs.Anomalies.Configuration;
using Ixdalin.Ace.ManagedDialogs.Anomalies.Models;
using Ixdalin.Ace.ManagedDialogs.Anomalies.ViewModels;
using IxdalinST_ACE;
using Newtonsoft.Json;
using Xunit;

namespace Ixdalin.Ace.ManagedDialogs.Tests.Anomalies
{
    /// <summary>The anomaly page's classes joined as AnomaliesView.Initialize and Activate join them, over a folder broker.</summary>
    public class AnomaliesViewTests : IDisposable
    {
        /// <summary>
        /// xunit builds a new instance for each test, so every test gets its own folder name. The
        /// folder is only created by Publish, and the missing-folder test depends on that.
        /// </summary>
        private readonly string _brokerFolder = Path.Combine(Path.GetTempPath(), "ace-broker-" + Guid.NewGuid().ToString("N"));

        public AnomaliesViewTests()
        {
            // This runs before every test, so persons, devices or events left by an earlier test
            // cannot turn up as names or event texts.
            TestEnvironment.Execute("DELETE FROM persons; DELETE FROM devices; DELETE FROM accessevents");
        }

        public void Dispose()
        {
            // A test that never publishes never creates the folder, so the folder has to be
            // checked before it is deleted.
            if (Directory.Exists(_brokerFolder))
            {
                Directory.Delete(_brokerFolder, true);
            }
        }

        [Fact]
        public async Task ListsAnomaliesNewestFirstWithNamesAndLoadsTheSelectedOnesEvents()
        {
            AddPerson("P1", "Smith", "Ann");
            AddPerson("P2", "Jones", "Bob");
            TestEnvironment.Execute("INSERT INTO devices VALUES ('D1', 'Main door', 'Front entrance')");
            AddEvent(101, "Reader 7", "{\"fmt\": \"Door <door> opened by <sndr> (<site>)\", \"door\": \"3\"}",
                "[{\"Key\": \"site\", \"Value\": \"North\"}]");
            Publish(1, "Tailgating", 1, new[] { "P1" }, new[] { "D1" }, new[] { "101" });
            Publish(2, "Odd hours", 3, new[] { "P1", "P2" }, new[] { "D1" }, null);
            Publish(3, "Repeated denials", 2, new[] { "P2" }, null, null);

            using (var page = new AnomalyPage(_brokerFolder))
            {
                var viewModel = page.ViewModel;
                await Until(() => viewModel.Anomalies.ToArray().Length == 3);
                var rows = viewModel.Anomalies.ToArray();
                // The messages were published with days 1, 3 and 2. The expected order follows
                // StartDate descending (day 3, day 2, day 1), not the order of publishing.
                Assert.Equal(new[] { "Odd hours", "Repeated denials", "Tailgating" }, rows.Select(a => a.Description));
                // rows[0] is "Odd hours" with ids P1 and P2. Both resolve through the persons
                // table to first name then last name, in id order.
                Assert.Equal("Ann Smith, Bob Jones", string.Join(", ", rows[0].Persons));
                Assert.Equal("Main door", rows[0].AccessPoints.Single().Name);
                // StartDate is published in UTC, and the row is expected to hold it in local time.
                Assert.Equal(new DateTime(2026, 1, 3, 0, 0, 0, DateTimeKind.Utc).ToLocalTime(), rows[0].StartDate);

                // Republishing id 3 replaces the existing row instead of adding one. Its day (2)
                // is unchanged, so it stays at index 1 and the count stays 3.
                Publish(3, "Repeated denials, again", 2, new[] { "P2" }, null, null);
                await Until(() => viewModel.Anomalies.ToArray()[1].Description == "Repeated denials, again");
                Assert.Equal(3, viewModel.Anomalies.Count);

                // Index 2 is "Tailgating", the only anomaly here with event ids ("101").
                viewModel.SelectedAnomaly = viewModel.Anomalies[2];
                Assert.True(viewModel.IsDetailsPaneVisible);
                await Until(() => viewModel.Events.ToArray().Single().EventText != null);
                var accessEvent = viewModel.Events.Single();
                Assert.Equal(101L, accessEvent.LogNo);
                // In the fmt template, <door> comes from Items ("3"), <sndr> from the event's
                // sender ("Reader 7") and <site> from OptionalItems ("North").
                Assert.Equal("Door 3 opened by Reader 7 (North)", accessEvent.EventText);
                // The event's creationtime is 08:30 UTC, and EventDate is expected in local time.
                Assert.Equal(new DateTimeOffset(2026, 1, 1, 8, 30, 0, TimeSpan.Zero).LocalDateTime, accessEvent.EventDate);
                Assert.Empty(page.Errors);
            }
        }

        [Fact]
        public async Task MissingBrokerFolderIsReportedAndConnectCanRunAgain()
        {
            using (var page = new AnomalyPage(_brokerFolder))
            {
                // No message is published, so the folder never exists and connecting fails.
                await Until(() => page.Errors.Count > 0);
                var error = Assert.IsType<KafkaException>(page.Errors.Single());
                Assert.Equal(ErrorCode.Local_Transport, error.Error.Code);
                Assert.Contains(_brokerFolder, error.Message);
                // After the failure the connect command can still run, so the user can try again.
                Assert.True(page.ViewModel.ConnectCommand.CanExecute(null));
            }
        }

        [Fact]
        public async Task UnknownIdsKeepTheirIdAndBadEventIdsAreReported()
        {
            AddPerson("P1", "Smith", "Ann");
            AddEvent(101, "Reader 7", "{\"msgtext\": \"Door forced\"}", "[]");
            // P9, D9 and event 999 have no rows in the tables, while P1 and event 101 do.
            Publish(1, "Unknown ids", 2, new[] { "P1", "P9" }, new[] { "D9" }, new[] { "999", "101" });
            // "abc" cannot be parsed as an event number.
            Publish(2, "Bad event id", 1, null, null, new[] { "abc" });

            using (var page = new AnomalyPage(_brokerFolder))
            {
                var viewModel = page.ViewModel;
                await Until(() => viewModel.Anomalies.ToArray().Length == 2);
                var unknown = viewModel.Anomalies[0];
                Assert.Equal(new[] { "P1", "P9" }, unknown.Persons.Select(p => p.Id));
                // An unknown person keeps its id and has null names instead of being dropped. The
                // access point at 832 behaves the same way.
                Assert.Null(unknown.Persons.Last().LastName);
                Assert.Equal("D9", unknown.AccessPoints.Single().Id);
                Assert.Null(unknown.AccessPoints.Single().Name);

                // A person added after the first load is fetched alone when the anomaly comes again.
                AddPerson("P9", "O'Neil", "Cy");
                Publish(1, "Unknown ids", 2, new[] { "P1", "P9" }, new[] { "D9" }, new[] { "999", "101" });
                await Until(() => viewModel.Anomalies.ToArray()[0].Persons.Last().LastName == "O'Neil");

                // Lookups run in order, so the second event's text means the first lookup is done.
                viewModel.SelectedAnomaly = viewModel.Anomalies[0];
                await Until(() => viewModel.Events.ToArray().Last().EventText != null);
                Assert.Equal("Door forced", viewModel.Events[1].EventText);
                // Events follow the order of EventIds (999, then 101). Event 999 has no row, so
                // its text and date stay null.
                Assert.Null(viewModel.Events[0].EventText);
                Assert.Null(viewModel.Events[0].EventDate);

                viewModel.SelectedAnomaly = viewModel.Anomalies[1];
                // This assertion runs without waiting, so the FormatException is reported during
                // the selection itself. The events loaded for the previous anomaly are cleared as
                // well.
                Assert.IsType<FormatException>(page.Errors.Single());
                Assert.Empty(viewModel.Events);
            }
        }

        private static void AddPerson(string id, string lastName, string firstName)
        {
            // The values go in by column position: id, last name, first name.
            TestEnvironment.Execute("INSERT INTO persons VALUES (@p0, @p1, @p2)", id, lastName, firstName);
        }

        private static void AddEvent(long logNo, string sender, string items, string optionalItems)
        {
            // Both times are fixed at 08:30 UTC on 1 January 2026. The items and optionalitems
            // text is cast to jsonb.
            TestEnvironment.Execute(
                "INSERT INTO accessevents (logno, sender, creationtime, logtime, items, optionalitems) " +
                "VALUES (@p0, @p1, '2026-01-01T08:30:00Z', '2026-01-01T08:30:00Z', @p2::jsonb, @p3::jsonb)",
                logNo, sender, items, optionalItems);
        }

        /// <summary>Appends one anomaly message to the topic file; its id is the single byte given.</summary>
        private void Publish(byte id, string description, int day, string[] personIds, string[] accessPointIds, string[] eventIds)
        {
            // Creating the folder here is what makes the broker folder exist for the page.
            Directory.CreateDirectory(_brokerFolder);
            var anomaly = new Ixdalin.Ace.ManagedDialogs.Anomalies.Models.Contracts.Anomaly
            {
                Id = new[] { id },
                Description = description,
                SourceDetector = "Detector",
                StartDate = new DateTime(2026, 1, day, 0, 0, 0, DateTimeKind.Utc),
                PersonIds = personIds,
                AccessPointIds = accessPointIds,
                EventIds = eventIds
            };
            // Each message is one JSON object on its own line. Appending keeps the earlier lines,
            // so a republished id arrives after its first version.
            File.AppendAllText(Path.Combine(_brokerFolder, "AnomalyDetection.Anomalies"), JsonConvert.SerializeObject(anomaly) + "\n");
        }

        private static async Task Until(Func<bool> condition)
        {
            // Checks every 20 ms and fails the test once 5 seconds have passed without the
            // condition holding.
            var deadline = DateTime.UtcNow.AddSeconds(5);
            while (!condition())
            {
                Assert.True(DateTime.UtcNow < deadline, "Timed out waiting.");
                await Task.Delay(20);
            }
        }

        private sealed class AnomalyPage : IDisposable
        {
            private readonly MasterDataRepository _masterData;
            private readonly AccessEventRepository _eventRepository;

            public AnomalyPage(string brokerFolder)
            {
                // The parameter store gets an [AnomalyDetection] section whose
                // KafkaBootstrapServers value is the test's broker folder. DataExchangeSpc reads
                // it back below.
                TestEnvironment.WriteParameterStore("[AnomalyDetection]", "KafkaBootstrapServers=" + brokerFolder);

                // As AnomaliesView.GetKafkaBrokerOptions.
                KafkaBrokerOptions options;
                using (var dex = new DataExchangeSpc())
                {
                    dex.Connect();
                    options = new KafkaBrokerOptions { BootstrapServers = dex.GetStringPar("AnomalyDetection", "KafkaBootstrapServers") };
                }

                // As AnomaliesView.Initialize, then Activate. AnomalyRepository posts each anomaly to the
                // context it is built on; xunit's runs posts on several threads at once, unlike the UI
                // thread, so it is built on none and delivers in order on the consumer's thread.
                _masterData = new MasterDataRepository();
                _eventRepository = new AccessEventRepository();
                // The test's own context is saved so it can be restored in finally, even if
                // building the view model throws.
                var testContext = SynchronizationContext.Current;
                SynchronizationContext.SetSynchronizationContext(null);
                try
                {
                    ViewModel = new AnomaliesViewModel(new AnomalyRepository(new AnomalySource(options), _masterData), _eventRepository);
                }
                finally
                {
                    SynchronizationContext.SetSynchronizationContext(testContext);
                }

                // The handler is attached before connecting, so a failure raised by the connect
                // command is still recorded.
                ViewModel.ErrorOccurred += (sender, e) => Errors.Enqueue(e.Exception);
                ViewModel.ConnectCommand.Execute(null);
            }

            public AnomaliesViewModel ViewModel { get; }
            public ConcurrentQueue<Exception> Errors { get; } = new ConcurrentQueue<Exception>();

            public void Dispose()
            {
                // The view model is disposed before the repositories it uses.
                ViewModel.Dispose();
                _eventRepository.Dispose();
                _masterData.Dispose();
            }
        }
    }
}
