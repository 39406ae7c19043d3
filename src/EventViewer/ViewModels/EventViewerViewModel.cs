/*
 * Backs an event viewer list. It loads event category and event type definitions through a dialog
 * manager client, and on each refresh it builds a query from the filter provider and pages through
 * results by cursor. Received events become AccessEventViewModel items in an observable collection
 * that is changed on the dispatcher thread, while a half-second timer re-announces the row count
 * during a fetch. IsRefreshing gates the refresh command and cancel signals the current token
 * source. The finally block sends every refresh through OnComplete. A refresh reads
 * FilterProvider, so it has to be set first.
 */
using Ixdalin.Ace.Dialog.Framework.Interfaces;
using Ixdalin.Ace.ManagedDialogs.Common;
using Ixdalin.Ace.ManagedDialogs.EventViewer.Interfaces;
using Ixdalin.Ace.ManagedDialogs.EventViewer.Models;
using Ixdalin.Ace.Services.Framework.Events;
using Ixdalin.Ace.Services.Framework.Events.Filters;
using Ixdalin.DialogManager.Client;
using Ixdalin.DialogManager.Client.Models;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Diagnostics;
using System.Windows.Input;
using System.Windows.Threading;

namespace Ixdalin.Ace.ManagedDialogs.EventViewer.ViewModels
{
    public sealed class EventViewerViewModel : BindableBase, IDisposable
    {
        #region Members fields
        /// <summary>
        /// Built with the view model, so it holds the constructing thread's dispatcher; OnEvent and
        /// the IsRefreshing resets marshal onto it.
        /// </summary>
        private readonly WpfContext _wpfContext = new WpfContext();
        private readonly RelayCommand<Dictionary<string, string>> _refreshCommand;
        private readonly RelayCommand _cancelCommand;
        private readonly IDmlHostDialog _hostDialog;
        private readonly ObservableCollection<AccessEventViewModel> _events;
        private IDialogManagerClient _client;
        private IEventFilterProvider _filterProvider;
        private Dictionary<string, EventCategory> _dictCategoryDefs;
        private Dictionary<string, EventType> _dictMessageDefs;
        /// <summary>
        /// Replaced on each refresh by the command parameter, and a null parameter becomes an empty
        /// dictionary.
        /// </summary>
        private Dictionary<string, string> _dictClients;
        private Stopwatch _sw = new Stopwatch();
        private CancellationTokenSource _cancellationTokenSource;
        private bool _isRefreshing;
        /// <summary>
        /// Limit of the last validated filter; it stays 0 until one passes validation, which keeps
        /// LimitReached false.
        /// </summary>
        private int _limit;
        private bool _limitReached;
        private DispatcherTimer _tmrNotifyCounterChanged;
        #endregion

        /// <summary>
        /// The access token provider reads this field each time it is asked.
        /// </summary>
        private string _curToken;
        private int _numEventsReceived;

        #region Properties
        public IEnumerable<AccessEventViewModel> Events => _events;

        /// <summary>
        /// Enumerates the whole collection on every read, so the timer raises it every 500 ms
        /// instead of once per added event.
        /// </summary>
        public string NumberFoundRows => Events == null ? "0" : Events.Count().ToString();

        public bool LimitReached
        {
            get => _limitReached;
            set => SetProperty(ref _limitReached, value);
        }

        public IEnumerable<EventCategory> Categories => _dictCategoryDefs?.Values;

        public IEnumerable<EventType> EventDefinitions => _dictMessageDefs?.Values;

        public bool IsRefreshing
        {
            get => _isRefreshing;
            // CanExecuteChanged is raised only on a real change, so bound controls re-query the
            // !_isRefreshing predicate.
            private set
            {
                if (SetProperty(ref _isRefreshing, value))
                {
                    _refreshCommand.RaiseCanExecuteChanged();
                }
            }
        }

        public ICommand RefreshCommand => _refreshCommand;

        public ICommand CancelCommand => _cancelCommand;

        public IEventFilterProvider FilterProvider
        {
            get => _filterProvider;
            set
            {
                if (value == null)
                {
                    throw new ArgumentNullException(nameof(FilterProvider));
                }
                _filterProvider = value;
            }
        }
        #endregion

        #region Constructors

        public Task InitializationTask { get; private set; }

        public EventViewerViewModel(IDmlHostDialog hostDialog)
        {
            if (hostDialog == null)
            {
                throw new ArgumentNullException(nameof(hostDialog));
            }

            _hostDialog = hostDialog;
            _events = new ObservableCollection<AccessEventViewModel>();
            _dictClients = new Dictionary<string, string>();
            // The refresh command receives the client dictionary as its parameter and is disabled
            // while running; cancel is always enabled.
            _refreshCommand = new RelayCommand<Dictionary<string, string>>(RefreshEventList, () => !_isRefreshing);
            _cancelCommand = new RelayCommand(CancelFetch, () => true);
            _tmrNotifyCounterChanged = new DispatcherTimer();
            _tmrNotifyCounterChanged.Interval = new TimeSpan(0, 0, 0, 0, 500);
            _tmrNotifyCounterChanged.Tick += _tmrNotifyCounterChanged_Tick;
            _curToken = string.Empty;

            // Runs without being awaited here; callers that need the definitions loaded can await
            // InitializationTask.
            InitializationTask = InitializeAsync();
        }
        #endregion

        #region IDisposable
        public void Dispose()
        {
            _client?.Dispose();
        }
        #endregion

        #region Initialization
        private async Task InitializeAsync()
        {
            await CreateClientAsync();
            // Definitions are fetched through the client, so the client has to exist before they
            // are read.
            await ReadMessageDefsAndCategories();
        }

        private async Task CreateClientAsync()
        {
            // Each refresh creates a new client, so the one it replaces is released first.
            _client?.Dispose();
            _client = await _hostDialog.CreateClientAsync(ConfigureClientOptions);
        }

        private async Task ReadMessageDefsAndCategories()
        {
            try
            {
                IList<EventCategory> categoryDefs = await _client.EventCategories.GetAsync();
                _dictCategoryDefs = categoryDefs.ToDictionary(d => d.Id, d => d);
                OnPropertyChanged(nameof(Categories));
                IList<EventType> messageDefs = await _client.EventTypes.GetAsync();
                // Grouping by Id keeps the first entry of each id, e.g. ids A, B, A give two
                // entries. Categories have no such step, so a duplicate category id throws inside
                // ToDictionary.
                _dictMessageDefs = messageDefs.GroupBy(d => d.Id).Select(g => g.First()).ToDictionary(d => d.Id, d => d);
                OnPropertyChanged(nameof(EventDefinitions));
            }
            catch (Exception)
            {
                // Any failure ends in this message and leaves the previous dictionaries in place.
                MessageBox.Show("Backend connection lost", EventViewerResources.Msg_Title, MessageBoxButton.OK, MessageBoxImage.Error);
            }

        }
        #endregion

        #region Commands
        private async void RefreshEventList(Dictionary<string, string> dictClients)
        {
            try
            {
                // Set before the first await so a second refresh cannot start meanwhile.
                IsRefreshing = true;
                await CreateClientAsync();
                _events.Clear();
                LimitReached = false;
                _dictClients = dictClients ?? new Dictionary<string, string>();
                // An invalid filter returns early, but the finally block still runs OnComplete, so
                // IsRefreshing is reset.
                if (!_filterProvider.Validate())
                {
                    return;
                }

                // Criterion filters
                EventFilter eventFilter = _filterProvider.Filter;
                _limit = eventFilter.Limit;

                // Each refresh gets a new token source, and CancelFetch cancels whichever one is
                // current.
                _cancellationTokenSource = new CancellationTokenSource();
                IsRefreshing = true;
                _tmrNotifyCounterChanged.Start();
                OnPropertyChanged(nameof(NumberFoundRows));
                _sw.Restart();
                _numEventsReceived = 0;

                string divisionId = null;
                // Null when the filter contains no event type criteria.
                IList<string> eventTypeIds = GetEventTypeIDs(eventFilter.Criteria);
                DateTimeOffset? fromDateTime = eventFilter.StartDate;
                DateTimeOffset? untilDateTime = eventFilter.EndDate;
                // Each field takes the first TextCriteria whose name matches case-insensitively; a
                // field that is absent gives null.
                string firstname = GetCriteriaValue(eventFilter.Criteria, "persons.firstname");
                string lastname = GetCriteriaValue(eventFilter.Criteria, "persons.lastname");
                string personNumber = GetCriteriaValue(eventFilter.Criteria, "persons.persno");
                string cardNumber = GetCriteriaValue(eventFilter.Criteria, "cards.cardno");
                string userName = GetCriteriaValue(eventFilter.Criteria, "user");
                string deviceName = GetCriteriaValue(eventFilter.Criteria, "devices.displaytext");
                string areaName = GetCriteriaValue(eventFilter.Criteria, "areas.name");
                int? limit = eventFilter.Limit;
                bool? timeSlotMode = eventFilter.UseTimeWindow;
                // Cursor
                string cursor = null;

                do
                {
                    string apiVersion = null;
                    EventFilterRequest request = new EventFilterRequest(divisionId, eventTypeIds, fromDateTime.Value.UtcDateTime, untilDateTime.Value.UtcDateTime, firstname, lastname, personNumber, cardNumber, userName, deviceName, areaName, limit, timeSlotMode, cursor);
                    EventQueryResponse result = await _client.Events.QueryAsync(apiVersion, request, _cancellationTokenSource.Token);
                    foreach (EventModel aceEvent in result.Events)
                    {
                        OnEvent(aceEvent);
                    }
                    // The remaining limit shrinks per page: limit 1000 and a page of 400 leave 600
                    // for the next request. Paging stops when no cursor comes back or the limit
                    // reaches 0.
                    limit -= result.Events.Count();
                    cursor = result.Cursor;
                }
                while (cursor != null && limit > 0);
                return;
            }
            catch (Exception exc)
            {
                // Cancellation from CancelFetch surfaces as OperationCanceledException and is not
                // reported to the user.
                if (!(exc is OperationCanceledException))
                {
                    MessageBox.Show("Backend connection lost", EventViewerResources.Msg_Title, MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
            finally
            {
                // LimitReached is set only when the row count equals the last read limit exactly;
                // before the first valid filter there is no limit (0).
                if (_limit > 0 && Events.Count() == _limit)
                {
                    LimitReached = true;
                }
                OnComplete();
            }
        }

        internal void ResetResults()
        {
            _events.Clear();
        }

        private void CancelFetch()
        {
            _cancellationTokenSource?.Cancel();

            // IsRefreshing is cleared at once, so refresh is enabled again before the cancelled
            // query returns. The later reset in OnComplete raises nothing because the value is
            // unchanged.
            _wpfContext.Invoke(() => IsRefreshing = false);
            _tmrNotifyCounterChanged.Stop();
            OnPropertyChanged(nameof(NumberFoundRows));
        }

        private void OnEvent(EventModel aceEvent)
        {
            // Because this is a post-increment, only the first event of a refresh restarts the
            // stopwatch.
            if (_numEventsReceived++ == 0)
                _sw.Restart();

            if (LimitReached)
                return;

            // Off the dispatcher thread, the method re-enters itself there, so the collection is
            // only changed on that thread.
            if (!_wpfContext.HasAccess())
            {
                _wpfContext.Invoke(() => OnEvent(aceEvent));
                return;
            }

            _events.Add(new AccessEventViewModel(aceEvent, _dictCategoryDefs, _dictMessageDefs, _dictClients));
        }

        private void OnComplete()
        {
            _sw.Stop();

            // Invoke makes sure the setter and its command notification run on the dispatcher
            // thread wherever the refresh resumed.
            _wpfContext.Invoke(() => IsRefreshing = false);
            _tmrNotifyCounterChanged.Stop();
            OnPropertyChanged(nameof(NumberFoundRows));
        }

        private void _tmrNotifyCounterChanged_Tick(object sender, EventArgs e)
        {
            OnPropertyChanged(nameof(NumberFoundRows));
        }
        #endregion

        #region Helpers
        private static string GetCriteriaValue(IReadOnlyList<FilterCriteria> criteriaList, string key)
        {
            foreach (FilterCriteria criteria in criteriaList)
            {
                Type t = criteria.GetType();
                // TextCriteria and its subclasses are matched, and every other kind of criterion
                // is skipped.
                if (IsSameOrSubclass(typeof(TextCriteria), t))
                {
                    TextCriteria textCriteria = (TextCriteria)criteria;
                    if (String.Compare(textCriteria.FieldName, key, StringComparison.OrdinalIgnoreCase) == 0)
                    {
                        return textCriteria.FieldValue;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Collects the string form of every EventTypeCriteria value in list order, and returns
        /// null rather than an empty list when there are none.
        /// </summary>
        private IList<string> GetEventTypeIDs(IReadOnlyList<FilterCriteria> criteriaList)
        {
            List<string> values = null;

            foreach (FilterCriteria criteria in criteriaList)
            {
                Type t = criteria.GetType();

                if (IsSameOrSubclass(typeof(EventTypeCriteria), t))
                {
                    EventTypeCriteria typeCriteria = (EventTypeCriteria)criteria;
                    if (values == null)
                    {
                        values = new List<string>();
                    }
                    values.Add(typeCriteria.FieldValue.ToString());
                }
            }

            return values;
        }

        private static bool IsSameOrSubclass(Type baseType, Type derivedType)
        {
            // IsSubclassOf is false for the type itself, hence the extra equality check.
            return derivedType.IsSubclassOf(baseType) || derivedType == baseType;
        }
        #endregion

        // optional usage for token
        private void ConfigureClientOptions(DialogManagerClientOptions configure)
        {
            configure.AccessTokenProvider = () =>
            {
                return Task.FromResult(_curToken);
            };
        }

    }
}
