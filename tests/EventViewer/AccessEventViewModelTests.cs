/*
 * Checks how an event row is built from an event model and three lookup dictionaries. The type id
 * and the client id are looked up to get display names, and device and entrance are joined into
 * one text. Both tests share the same static dictionaries: one known category, one type in that
 * category and one host. The second test covers ids with no entry, null dictionaries and an empty
 * device name.
 */
using System;
using System.Collections.Generic;
using Ixdalin.Ace.ManagedDialogs.EventViewer.Models;
using Ixdalin.DialogManager.Client.Models;
using Xunit;

namespace Ixdalin.Ace.ManagedDialogs.Tests.EventViewer
{
    public class AccessEventViewModelTests
    {
        /// <summary>
        /// Shared by both tests and never changed, so their order does not matter.
        /// </summary>
        private static readonly Dictionary<string, EventCategory> Categories = new Dictionary<string, EventCategory>
        {
            ["c1"] = new EventCategory { Id = "c1", Name = "Access" },
        };

        private static readonly Dictionary<string, EventType> Types = new Dictionary<string, EventType>
        {
            ["t1"] = new EventType { Id = "t1", Name = "Access granted", Categories = { "c1" } },
        };

        private static readonly Dictionary<string, string> Clients = new Dictionary<string, string>
        {
            ["h1"] = "Gatehouse",
        };

        [Fact]
        public void TakesTheEventWithTypeAndHostNamesLookedUp()
        {
            var creation = new DateTime(2026, 3, 1, 8, 15, 0, DateTimeKind.Utc);
            // Two seconds apart, so swapping creation and log time would fail the assertions.
            var log = creation.AddSeconds(2);
            var model = new EventModel
            {
                EventTypeId = "t1",
                CreationTime = creation,
                LogTime = log,
                ClientId = "h1",
                Application = "Access engine",
                Message = "Door opened",
                LastName = "Meier",
                PersNo = "4711",
                CardNo = "0815",
                DeviceName = "Reader 1",
                EntranceName = "Main gate",
            };

            var row = new AccessEventViewModel(model, Categories, Types, Clients);

            // Type shows the type's Name found through Types, not the id t1.
            Assert.Equal("Access granted", row.Type);
            Assert.Equal(creation, row.CreationTime);
            Assert.Equal(log, row.LogTime);
            Assert.Equal("Gatehouse", row.Host);
            Assert.Equal("Access engine", row.Application);
            Assert.Equal("Door opened", row.Message);
            Assert.Equal("Meier", row.LastName);
            Assert.Equal("4711", row.PersNo);
            Assert.Equal("0815", row.CardNo);
            // Device name and entrance name go on separate lines, joined by the platform's
            // newline.
            Assert.Equal("Reader 1" + Environment.NewLine + "Main gate", row.TriggeringDevice);
        }

        [Fact]
        public void ShowsIdsForUnknownOrMissingDefinitionsAndADashForAnEmptyDevice()
        {
            // Neither t9 nor h9 has an entry in the dictionaries, and the device name is empty
            // rather than null.
            var model = new EventModel { EventTypeId = "t9", ClientId = "h9", DeviceName = "", EntranceName = "Main gate" };

            var unknown = new AccessEventViewModel(model, Categories, Types, Clients);
            // Passing null for all three dictionaries must not throw; the row still gets built.
            var withoutDictionaries = new AccessEventViewModel(model, null, null, null);

            // With no matching entry, the raw id is shown instead of a name.
            Assert.Equal("t9", unknown.Type);
            Assert.Equal("h9", unknown.Host);
            Assert.Equal("t9", withoutDictionaries.Type);
            Assert.Equal("h9", withoutDictionaries.Host);
            // An empty device name is shown as an em dash, while the entrance still follows on the
            // next line.
            Assert.Equal("—" + Environment.NewLine + "Main gate", unknown.TriggeringDevice);
        }
    }
}
