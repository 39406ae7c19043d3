/*
 * Runs the anomaly viewer. Connect subscribes to the repository's live anomaly stream, and each
 * anomaly that arrives is added to a list kept with the newest first; selecting an anomaly loads
 * its access events for the details pane. Connect only runs while disconnected. When the stream
 * completes or fails, that state flips back so the command can run again, and failures are also
 * raised through ErrorOccurred. One cancellation token ties both the connecting-state subscription
 * and the anomaly subscription to the lifetime of this object, so Dispose ends both.
 */
using Ixdalin.Ace.ManagedDialogs.Anomalies.Common;
using Ixdalin.Ace.ManagedDialogs.Anomalies.Models;
using Ixdalin.Ace.ManagedDialogs.Common;
using Ixdalin.Ace.Services.Framework.Events;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Input;

namespace Ixdalin.Ace.ManagedDialogs.Anomalies.ViewModels
{
    public class AnomaliesViewModel : BindableBase, IDisposable
    {
        private readonly IAnomalyRepository _anomalyRepository;
        private readonly IAccessEventRepository _eventRepository;
        private readonly ObservableCollection<Anomaly> _anomalies;
        private readonly ObservableCollection<AccessEvent> _events;
        private readonly RelayCommand _connectCommand;
        /// <summary>
        /// Only Dispose cancels this token; both subscriptions made here pass it.
        /// </summary>
        private readonly CancellationTokenSource _cancellationSource;
        private readonly AnomalyEqualityComparer _anomalyEqualityComparer;
        private readonly SortedObservableCollectionAccessor<Anomaly> _anomaliesAccessor;

        private bool _disposed;
        private bool _isConnecting;
        /// <summary>
        /// Starts as true so that the first Connect is allowed; it also serves as the connect
        /// command's CanExecute.
        /// </summary>
        private bool _isDisconnected = true;
        private Anomaly _selectedAnomaly;

        public AnomaliesViewModel(IAnomalyRepository anomalyRepository, IAccessEventRepository eventRepository)
        {
            Guard.NotNull(anomalyRepository, nameof(anomalyRepository));
            Guard.NotNull(eventRepository, nameof(eventRepository));

            _anomalyRepository = anomalyRepository;
            _eventRepository = eventRepository;
            _anomalies = new ObservableCollection<Anomaly>();
            _events = new ObservableCollection<AccessEvent>();
            _anomalyEqualityComparer = new AnomalyEqualityComparer();
            // The list is ordered by start date with the newest first, and the same equality
            // comparer decides in OnNextAnomaly whether an arriving anomaly matches the selection.
            _anomaliesAccessor = new SortedObservableCollectionAccessor<Anomaly>(
                _anomalies,
                _anomalyEqualityComparer,
                Comparer<Anomaly>.Create((x, y) => -Comparer<DateTime>.Default.Compare(x.StartDate, y.StartDate))); // Reverse compare: Sort anomalies by date - latest first
            _connectCommand = new RelayCommand(Connect, () => _isDisconnected);
            _cancellationSource = new CancellationTokenSource();

            Anomalies = new ReadOnlyObservableCollection<Anomaly>(_anomalies);
            Events = new ReadOnlyObservableCollection<AccessEvent>(_events);

            // Copies the repository's connecting flag into a bindable property until disposal.
            _anomalyRepository.IsConnecting
                .Subscribe((v) => IsConnecting = v, _cancellationSource.Token);
        }

        public ReadOnlyObservableCollection<Anomaly> Anomalies { get; }

        public ReadOnlyObservableCollection<AccessEvent> Events { get; }

        public bool IsConnecting
        {
            get => _isConnecting;
            private set => SetProperty(ref _isConnecting, value);
        }

        public ICommand ConnectCommand => _connectCommand;

        public Anomaly SelectedAnomaly
        {
            get => _selectedAnomaly;
            set
            {
                // The pane flag is refreshed and events are reloaded only when SetProperty reports
                // a change.
                bool changed = SetProperty(ref _selectedAnomaly, value);
                if (changed)
                {
                    OnPropertyChanged(nameof(IsDetailsPaneVisible));
                    UpdateEventsDetailSection();
                }
            }
        }

        public bool IsDetailsPaneVisible => this.SelectedAnomaly != null;

        public event EventHandler<ErrorNotificationEventArgs> ErrorOccurred;

        public void Dispose()
        {
            Dispose(true);
        }

        /// <summary>
        /// Only cancels the shared token; the _disposed flag makes a second call do nothing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing && !_disposed)
            {
                _cancellationSource.Cancel();
                _disposed = true;
            }
        }

        private void Connect()
        {
            if (_isDisconnected)
            {
                // The flag is flipped and announced before subscribing, so the command, and with
                // it the host's Refresh button, stays disabled until the stream ends.
                _isDisconnected = false;
                _connectCommand.RaiseCanExecuteChanged();

                // Clear the existing anomalies list
                _anomalies.Clear();

                // Subscribe to live-updates from Kafka
                _anomalyRepository.Anomalies.Subscribe(
                    OnNextAnomaly,
                    OnAnomalyStreamFailed,
                    OnAnomalyStreamCompleted,
                    _cancellationSource.Token);
            }
        }

        private void OnNextAnomaly(Anomaly anomaly)
        {
            // This is checked before the add. If the arriving anomaly matches the current
            // selection, the selection moves to the new instance, which reloads the event details
            // when SetProperty treats it as a change.
            bool isSelected = this.SelectedAnomaly != null && _anomalyEqualityComparer.Equals(this.SelectedAnomaly, anomaly);

            _anomaliesAccessor.Add(anomaly);

            if (isSelected)
            {
                this.SelectedAnomaly = anomaly;
            }
        }

        private void OnAnomalyStreamFailed(Exception exception)
        {
            // Connect is re-enabled before the error is reported, so the command can already be
            // used while the handler shows its message.
            OnAnomalyStreamCompleted();

            ErrorOccurred?.Invoke(this, new ErrorNotificationEventArgs(exception));
        }

        private void OnAnomalyStreamCompleted()
        {
            // Both normal completion and failure end here and return to the disconnected state, so
            // Refresh can connect again.
            _isDisconnected = true;
            _connectCommand.RaiseCanExecuteChanged();
        }

        /// <summary>
        /// This is async void so the selection setter can start it without waiting. Every
        /// exception, including one from long.Parse on a non-numeric event id, is caught and raised
        /// through ErrorOccurred.
        /// </summary>
        private async void UpdateEventsDetailSection()
        {
            try
            {
                // The rows of the previous selection are removed first; a null selection or null
                // EventIds leaves the list empty.
                _events.Clear();

                if (_selectedAnomaly != null && _selectedAnomaly.EventIds != null)
                {
                    var eventIds = _selectedAnomaly.EventIds
                        .Select(str => long.Parse(str)) // Map the string events to long
                        .ToArray();

                    var events = eventIds
                        .Select(logNo => new AccessEvent() { LogNo = logNo })
                        .ToArray();

                    // Populate view model ->  UI binding
                    foreach (var evt in events)
                    {
                        // Rows appear at once with only their log number; text and date fill in as
                        // each lookup completes, one event at a time in id order.
                        _events.Add(evt);
                    }

                    // Set events details
                    foreach (var accessEvent in events)
                    {
                        var evt = await _eventRepository.TryGetEventAsync(accessEvent.LogNo);
                        // A null result leaves that row showing only its log number.
                        if (evt != null)
                        {
                            accessEvent.EventText = GetFormattedEventText(evt);
                            accessEvent.EventDate = evt.CreationTime.LocalDateTime;
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                ErrorOccurred?.Invoke(this, new ErrorNotificationEventArgs(exception));
            }
        }

        /// <summary>
        /// Uses the "fmt" template with its placeholders filled from the event's items, falls back
        /// to the raw "msgtext" item, and returns null when neither exists.
        /// </summary>
        private string GetFormattedEventText(AceEvent aceEvent)
        {
            if (TryGetValue(aceEvent, "fmt", out string formatted))
            {
                // Get map of metadata values of the input event as distinct dictionary with the event parameter name (key) and value.
                var metaData = aceEvent.Items.Concat(aceEvent.OptionalItems)
                    .Where(kvp => !string.IsNullOrEmpty(kvp.Key))
                                .GroupBy(kvp => kvp.Key)
                                .Select((group) => group.First()); // Pick up first entry if multiple entries found for the same key(event parameter name)

                // Replaces Placeholders with the actual metadata values, "$" doubled so that it
                // stays literal in the replacement
                var messageText = metaData.Aggregate(
                                formatted,
                                (str, kvp) => Regex.Replace(
                            str,
                            Regex.Escape('<' + kvp.Key + '>'),
                            kvp.Value?.Replace("$", "$$"),
                            RegexOptions.IgnoreCase));

                // Replace <sndr> by sender, as sender is not a metadata
                messageText = Regex.Replace(
                            messageText,
                            "<sndr>",
                            aceEvent.Sender?.Replace("$", "$$"),
                            RegexOptions.IgnoreCase);

                // For example, the template "Door <Door> opened by <sndr>" with the item Door=Main
                // and sender G1 gives "Door Main opened by G1". Keys match regardless of case, and
                // a placeholder with no matching item stays as written.
                return messageText;
            }

            if (TryGetValue(aceEvent, "msgtext", out string rawEventText))
            {
                return rawEventText;
            }

            return null;
        }

        /// <summary>
        /// Searches the required items and then the optional ones for the first key equal to key,
        /// ignoring case. A missing key yields the default pair, whose Value is null, so both a
        /// missing key and a null value return false.
        /// </summary>
        private bool TryGetValue(AceEvent aceEvent, string key, out string value)
        {
            var metaData = aceEvent.Items.Concat(aceEvent.OptionalItems);

            value = metaData
                .FirstOrDefault(kvp => string.Equals(kvp.Key, key, StringComparison.InvariantCultureIgnoreCase))
                .Value;

            return value != null;
        }
    }
}
