/*
 * Builds an event query from the user's choices of time range, person, card, operator, device and
 * area texts, event categories and types, and a result limit. The Categories and EventDefinitions
 * properties drive FillEventTypes, which fills two selectable lists. Those same list objects are
 * handed to the drop-down view when it opens, and closing it refreshes the button caption and the
 * criteria count. Validate is meant to run before Filter is read, because Filter throws when the
 * time range cannot be resolved. Input handlers keep NumFilterCriteriaText current, and Matches
 * accepts every event.
 */
using Ixdalin.Ace.ManagedDialogs.EventViewer.Filters;
using Ixdalin.Ace.ManagedDialogs.EventViewer.Interfaces;
using Ixdalin.Ace.Services.Framework.Events;
using Ixdalin.Ace.Services.Framework.Events.Filters;
using Ixdalin.DialogManager.Client.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace Ixdalin.Ace.ManagedDialogs.EventViewer.Views
{
    /// <summary>
    /// Interaction logic for SimpleFilterControl.xaml
    /// </summary>
    public partial class SimpleFilterControl : UserControl, IEventFilterProvider
    {
        #region Private fields

        /// <summary>
        /// Category entries. FillEventTypes refills this same list instance, and the drop-down view
        /// receives it by reference, so its selection changes land here.
        /// </summary>
        private List<SelectableListViewItem<EventCategory>> _listItemsCategories;

        /// <summary>
        /// Event type entries, kept in the same way as the category list. With no category
        /// selected, Filter uses every entry regardless of its own selection.
        /// </summary>
        private List<SelectableListViewItem<EventType>> _listItemsEventTypes;

        #endregion

        #region Bindable properties

        /// <summary>
        /// Categories and EventDefinitions share one change callback. The lists are rebuilt only
        /// once both properties are non-null.
        /// </summary>
        public static readonly DependencyProperty CategoriesProperty = DependencyProperty.Register("Categories", typeof(IEnumerable<EventCategory>), typeof(SimpleFilterControl), new FrameworkPropertyMetadata(CategoriesOrEventDefsChanged));

        public static readonly DependencyProperty EventDefinitionsProperty = DependencyProperty.Register("EventDefinitions", typeof(IEnumerable<EventType>), typeof(SimpleFilterControl), new FrameworkPropertyMetadata(CategoriesOrEventDefsChanged));

        /// <summary>
        /// Holds "(n)" when n criteria are active, otherwise an empty string. It is written only by
        /// UpdateNumFilterCriteriaText.
        /// </summary>
        public static readonly DependencyProperty NumFilterCriteriaTextProperty = DependencyProperty.Register("NumFilterCriteriaText", typeof(string), typeof(SimpleFilterControl), new PropertyMetadata(""));

        /// <summary>
        /// Gets the text showing the number of filter criteria.
        /// </summary>
        /// <value>
        /// The number of filter criteria.
        /// </value>
        public string NumFilterCriteriaText
        {
            get { return (string)GetValue(NumFilterCriteriaTextProperty); }
            private set { SetValue(NumFilterCriteriaTextProperty, value); }
        }

        /// <summary>
        /// Gets or sets the categories which are configured in the System Set Up Activation Point.
        /// </summary>
        /// <value>
        /// The categories.
        /// </value>
        public IEnumerable<EventCategory> Categories
        {
            get { return (IEnumerable<EventCategory>)GetValue(CategoriesProperty); }
            set { SetValue(CategoriesProperty, value); }
        }

        /// <summary>
        /// Gets or sets the event definitions which are configured in the System Set Up Activation Point.
        /// </summary>
        /// <value>
        /// The event definitions.
        /// </value>
        public IEnumerable<EventType> EventDefinitions
        {
            get { return (IEnumerable<EventType>)GetValue(EventDefinitionsProperty); }
            set { SetValue(EventDefinitionsProperty, value); }
        }

        #endregion

        #region Construction / Destruction

        /// <summary>
        /// Initializes a new instance of the <see cref="SimpleFilterControl"/> class.
        /// </summary>
        public SimpleFilterControl()
        {
            InitializeComponent();
            _listItemsCategories = new List<SelectableListViewItem<EventCategory>>();
            _listItemsEventTypes = new List<SelectableListViewItem<EventType>>();
            // The lists are created before ResetInputs runs, so its selection reset and criteria
            // count work on empty lists instead of being skipped.
            ResetInputs();

            // The current culture's general date/time pattern is probed. If it shows an AM or PM
            // designator, for example a time written as "3:04:05 PM", both time pickers switch to
            // 12-hour mode.
            string timeFormat = DateTime.Now.ToString("G");
            bool showAmPm = timeFormat.Contains("AM") || timeFormat.Contains("PM");
            _timeFrom.Is24Hours = !showAmPm;
            _timeUntil.Is24Hours = !showAmPm;
        }

        #endregion

        #region Methods - IEventFilterProvider

        public void ResetInputs()
        {
            // The default interval runs from one hour ago until now. DateTime.Now is read
            // separately for each value, so the two ends can differ by a few ticks beyond the
            // hour.
            var current = DateTime.Now - new TimeSpan(1, 0, 0);
            _dateFrom.DisplayDate = current;
            _dateFrom.SelectedDate = current;
            _timeFrom.SelectedTime = current;

            _dateUntil.DisplayDate = DateTime.Now;
            _dateUntil.SelectedDate = DateTime.Now;
            _timeUntil.SelectedTime = DateTime.Now;

            _tbLastName.Text = string.Empty;
            _tbFirstName.Text = string.Empty;
            _tbPersNo.Text = string.Empty;
            _tbCardNo.Text = string.Empty;
            _tbOperator.Text = string.Empty;
            _tbDeviceName.Text = string.Empty;
            _tbArea.Text = string.Empty;

            // Relative mode is the default time mode, and the limit box starts at index 2.
            _rbRelative.IsChecked = true;
            _cbTimeWindow.IsChecked = false;
            _cmbLimit.SelectedIndex = 2;

            if (_listItemsCategories != null)
            {
                // Clearing every category means all categories, and every event type is
                // reselected.
                _listItemsCategories.ForEach(x => { x.IsSelected = false; });
                _listItemsEventTypes.ForEach(x => { x.IsSelected = true; });
                UpdateEventTypesButtonText();
            }

            UpdateNumFilterCriteriaText();
        }

        /// <summary>
        /// Validates this instance.
        /// </summary>
        /// <returns></returns>
        bool IEventFilterProvider.Validate()
        {
            // input control loss focus
            TextBox tb = new TextBox() { Width = 1, Height = 1 };
            // A 1x1 text box is added and focused so the input that had focus loses it before the
            // values are read. It is then removed again.
            _grid.Children.Add(tb);
            tb.Visibility = Visibility.Visible;
            tb.Focus();
            _grid.Children.Remove(tb);

            // Returns false without a message here. In relative mode a count that cannot be parsed
            // moves focus back to the count box.
            if (!GetFromUntil(out DateTime dtFrom, out DateTime dtUntil))
            {
                return false;
            }

            // Equal start and end times are rejected as well as a reversed range.
            if (dtFrom >= dtUntil)
            {
                MessageBox.Show(EventViewerResources.Msg_InvalidTimeRange, EventViewerResources.Msg_Title);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Gets the Event Filter.
        /// </summary>
        /// <value>
        /// The filter.
        /// </value>
        EventFilter IEventFilterProvider.Filter
        {
            get
            {
                // Each non-blank text box becomes one TextCriteria for its field name. Blank ones
                // add nothing.
                List<FilterCriteria> filterCriteria = new List<FilterCriteria>();

                AddFilterCriteria("persons.lastname", _tbLastName, filterCriteria);
                AddFilterCriteria("persons.firstname", _tbFirstName, filterCriteria);
                AddFilterCriteria("persons.persno", _tbPersNo, filterCriteria);
                AddFilterCriteria("cards.cardno", _tbCardNo, filterCriteria);
                AddFilterCriteria("devices.displaytext", _tbDeviceName, filterCriteria);
                AddFilterCriteria("areas.name", _tbArea, filterCriteria);
                AddFilterCriteria("user", _tbOperator, filterCriteria);

                // With categories selected, only event types that are selected and belong to at
                // least one selected category are sent. For example, with category A selected,
                // type X (in A, selected) is sent, type Y (in A, deselected) is not, and type Z
                // (only in B) is not.
                var selectedCategories = _listItemsCategories.Where(x => x.IsSelected);
                if (selectedCategories.Any())
                {
                    var hsCatIDs = new HashSet<string>(selectedCategories.Select(c => c.Tag.Id));
                    foreach (var item in _listItemsEventTypes.Where(x => x.Tag.Categories.Any(c => hsCatIDs.Contains(c)) && x.IsSelected))
                    {
                        filterCriteria.Add(new EventTypeCriteria(item.Tag.Id));
                    }
                }
                // no category selected - add all event types
                else
                {
                    // No category selected: every event type is added, including ones deselected
                    // in the drop-down.
                    foreach (var item in _listItemsEventTypes)
                    {
                        filterCriteria.Add(new EventTypeCriteria(item.Tag.Id));
                    }
                }

                // The limit is the integer text stored in the selected limit item's Tag.
                int limit = int.Parse(((ComboBoxItem)_cmbLimit.SelectedItem).Tag.ToString());
                // The time-window flag counts only in interval mode. In relative and total modes
                // it is always false.
                bool isTimeWindow = _rbInterval.IsChecked.HasValue && _rbInterval.IsChecked.Value ? _cbTimeWindow.IsChecked.GetValueOrDefault() : false;

                if (!GetFromUntil(out DateTime dtFrom, out DateTime dtUntil))
                {
                    throw new InvalidOperationException("Dates not validated");
                }

                // The name "SimpleFilterControl" and the value 1 are passed unchanged into every
                // filter.
                return new EventFilter("SimpleFilterControl", 1, dtFrom, dtUntil, isTimeWindow, filterCriteria, limit);
            }
        }

        /// <summary>
        /// Determines whether the specified ACE event matches against current filter criteria
        /// and therefore should be displayed.
        /// </summary>
        /// <param name="aceEvent">
        /// The event to test.
        /// </param>
        /// <returns>
        /// Returns a value indicating whether the specified <paramref name="aceEvent"/> matches the current filter criteria
        /// and therefore should be displayed.
        /// </returns>
        bool IEventFilterProvider.Matches(AceEvent aceEvent)
        {
            // Every event is accepted, so no filtering on the client side happens here.
            return true;
        }

        #endregion

        #region Methods - Private

        /// <summary>
        /// An empty, null or whitespace-only text adds no criterion, as it is not counted in the
        /// criteria total.
        /// </summary>
        private void AddFilterCriteria(string fieldName, TextBox tb, List<FilterCriteria> list)
        {
            // Whitespace-only text is treated like empty text. This matches GetNumFilterCriteria,
            // which also ignores it.
            if (string.IsNullOrWhiteSpace(tb.Text))
            {
                return;
            }

            list.Add(new TextCriteria(fieldName, tb.Text));
        }

        /// <summary>
        /// A checked box adds the value 1 and an unchecked box adds 0. An indeterminate box (null)
        /// adds no criterion.
        /// </summary>
        private void AddFilterCriteria(string fieldName, CheckBox cb, List<FilterCriteria> list)
        {
            if (!cb.IsChecked.HasValue)
            {
                return;
            }

            list.Add(new IntegerCriteria(fieldName, cb.IsChecked.Value ? 1 : 0));
        }

        #endregion

        #region Methods - Private - Event Types

        private void UpdateEventTypesButtonText()
        {
            // Selected category names are joined with ", ", for example "Alarms, Doors". With none
            // selected, the button shows the all-categories resource text.
            StringBuilder sb = new StringBuilder();
            foreach (var item in _listItemsCategories.Where(x => x.IsSelected))
            {
                if (sb.Length > 0)
                {
                    sb.Append(", ");
                }

                sb.Append(item.Name);
            }

            _dropDownButton.Content = sb.Length > 0 ? sb.ToString() : EventViewerResources.SimpleFilter_AllCategories;
        }

        #endregion

        #region Methods - Private - UI State

        internal void FillEventTypes()
        {
            // The callback fires for each property separately, so nothing happens until both have
            // been set.
            if (Categories == null || EventDefinitions == null)
            {
                return;
            }

            string preselectID = string.Empty;

            // Clear and AddRange keep the same list instances that the drop-down view already
            // references. Both lists are sorted by name.
            _listItemsCategories.Clear();
            _listItemsCategories.AddRange(Categories.OrderBy(x => x.Name).Select(x => new SelectableListViewItem<EventCategory>(x, x.Name, x.Id == preselectID, true)));

            _listItemsEventTypes.Clear();
            _listItemsEventTypes.AddRange(EventDefinitions.OrderBy(x => x.Name).Select(x => new SelectableListViewItem<EventType>(x, x.Name, true, false)));

            UpdateEventTypesButtonText();
        }

        /// <summary>
        /// Parses the relative number from the relative count box.
        /// </summary>
        /// <returns>The relative count; otherwise -1 on failure.</returns>
        private int GetRelativeCount()
        {
            // Empty text gives -1. Text that is not an integer or overflows Int32, such as "abc",
            // also gives -1 and moves focus to the box. Zero and negative numbers parse normally
            // and are rejected later by GetFromUntil.
            if (string.IsNullOrEmpty(_cmbRelativeCount.Text))
            {
                return -1;
            }

            try
            {
                return Convert.ToInt32(_cmbRelativeCount.Text);
            }
            catch (Exception)
            {
                _cmbRelativeCount.Focus();
                return -1;
            }
        }

        /// <summary>
        /// Chosen from the radio buttons through the TimeSelectionMode property.
        /// </summary>
        private enum TimeSelectionModeEnum
        {
            Relative,
            Interval,
            Total
        }


        private bool GetFromUntil(out DateTime dtFrom, out DateTime dtUntil)
        {
            // Both out values start as now so they are assigned on every return path, including
            // failures.
            dtFrom = DateTime.Now;
            dtUntil = DateTime.Now;

            switch (TimeSelectionMode)
            {
                case TimeSelectionModeEnum.Interval:
                    // If any of the four pickers is empty, the interval cannot be built.
                    if (!_dateFrom.SelectedDate.HasValue || !_timeFrom.SelectedTime.HasValue || !_dateUntil.SelectedDate.HasValue || !_timeUntil.SelectedTime.HasValue)
                    {
                        return false;
                    }

                    DateTime from = _dateFrom.SelectedDate.Value;
                    DateTime fromTime = _timeFrom.SelectedTime.Value;
                    DateTime until = _dateUntil.SelectedDate.Value;
                    DateTime untilTime = _timeUntil.SelectedTime.Value;

                    // The date comes from the date picker and the time of day from the time
                    // picker, with milliseconds dropped. For example, a selected day with time
                    // 14:30:15 gives that day at 14:30:15 local time.
                    dtFrom = new DateTime(from.Year, from.Month, from.Day, fromTime.Hour, fromTime.Minute, fromTime.Second, DateTimeKind.Local);
                    dtUntil = new DateTime(until.Year, until.Month, until.Day, untilTime.Hour, untilTime.Minute, untilTime.Second, DateTimeKind.Local);
                    return true;

                case TimeSelectionModeEnum.Relative:
                    // The count is parsed here for the check and parsed again below. A count of 0
                    // or less, or no unit selected, fails.
                    if (GetRelativeCount() <= 0 || _cmbRelativeUnit.SelectedItem == null)
                    {
                        return false;
                    }

                    int relativeValue = GetRelativeCount();
                    ComboBoxItem cbItem = (ComboBoxItem)_cmbRelativeUnit.SelectedItem;
                    int secondsToAdd = 0;
                    int minutesToAdd = 0;
                    int hoursToAdd = 0;
                    int daysToAdd = 0;
                    switch (cbItem.Tag.ToString())
                    {
                        case "second":
                            secondsToAdd = relativeValue;
                            break;
                        case "minute":
                            minutesToAdd = relativeValue;
                            break;
                        case "hour":
                            hoursToAdd = relativeValue;
                            break;
                        case "day":
                            daysToAdd = relativeValue;
                            break;
                        case "week":
                            daysToAdd = relativeValue * 7;
                            break;
                        case "month":
                            // Months are turned into days by stepping back whole calendar months
                            // from now, so one month is 28 to 31 days depending on the current
                            // date.
                            daysToAdd = (DateTime.Now - DateTime.Now.AddMonths(-relativeValue)).Days;
                            break;
                        default:
                            // An unknown unit tag throws instead of returning false.
                            throw new NotSupportedException(cbItem.Tag.ToString());
                    }
                    // Only one component is nonzero. For example, 3 weeks gives daysToAdd = 21 and
                    // a span of 21 days.
                    TimeSpan timeSpan = new TimeSpan(daysToAdd, hoursToAdd, minutesToAdd, secondsToAdd);

                    // The range ends now and starts the span before now, with each end reading the
                    // clock separately.
                    dtUntil = DateTime.Now;
                    dtFrom = DateTime.Now - timeSpan;
                    return true;

                case TimeSelectionModeEnum.Total:
                    // Total mode ends at now and starts at a fixed date.
                    dtFrom = new DateTime(2000, 1, 1);
                    dtUntil = DateTime.Now;
                    return true;
            }

            // Fallback for a mode value that no case handles.
            return false;
        }
        #endregion

        #region Methods - Private - Num Filter Criteria

        private TimeSelectionModeEnum TimeSelectionMode
        {
            get
            {
                // Interval wins over Relative. If neither radio button is checked, or their state
                // is null, the mode is Total.
                if (_rbInterval.IsChecked.HasValue)
                {
                    if (_rbInterval.IsChecked.Value)
                    {
                        return TimeSelectionModeEnum.Interval;
                    }
                }

                if (_rbRelative.IsChecked.HasValue)
                {
                    if (_rbRelative.IsChecked.Value)
                    {
                        return TimeSelectionModeEnum.Relative;
                    }
                }

                return TimeSelectionModeEnum.Total;
            }
        }

        private void UpdateNumFilterCriteriaText()
        {
            var num = GetNumFilterCriteria();
            // For example, 3 active criteria show "(3)", and 0 shows nothing.
            NumFilterCriteriaText = num > 0 ? $"({num})" : string.Empty;
        }

        private int GetNumFilterCriteria()
        {
            int iNum = 0;

            // Returns zero if called before the constructor has created the lists.
            if (_listItemsCategories == null)
            {
                return iNum;
            }

            // time
            if (!_rbTotal.IsChecked.HasValue || !_rbTotal.IsChecked.Value)
            {
                iNum++;
            }

            // categories
            if (_listItemsCategories.Any(x => x.IsSelected))
            {
                iNum++;
            }

            // person
            if (!string.IsNullOrWhiteSpace(_tbLastName.Text))
            {
                iNum++;
            }

            if(!string.IsNullOrWhiteSpace(_tbFirstName.Text))
            {
                iNum++;
            }

            if (!string.IsNullOrWhiteSpace(_tbPersNo.Text))
            {
                iNum++;
            }

            // credential
            if (!string.IsNullOrWhiteSpace(_tbCardNo.Text))
            {
                iNum++;
            }

            if (!string.IsNullOrWhiteSpace(_tbOperator.Text))
            {
                iNum++;
            }

            //others
            if (!string.IsNullOrWhiteSpace(_tbDeviceName.Text))
            {
                iNum++;
            }

            if (!string.IsNullOrWhiteSpace(_tbArea.Text))
            {
                iNum++;
            }

            // 'Limit' is always selected
            if (_cmbLimit.SelectedIndex != (_cmbLimit.Items.Count - 1))
            {
                iNum++;
            }

            return iNum;
        }

        #endregion

        #region Event handler - UI

        private void _dropDownButton_Opened(object sender, RoutedEventArgs e)
        {
            // The drop-down's Tag must hold an EventTypeControl. It receives the same list
            // objects, so selections it makes are visible to Filter directly.
            if (!(_dropDownButton.Tag is EventTypeControl dropView))
            {
                return;
            }

            if (Categories == null)
            {
                return;
            }

            dropView.ListItemsEventTypes = _listItemsEventTypes;
            dropView.ListItemsCategories = _listItemsCategories;
        }

        /// <summary>
        /// Selections may have changed in the drop-down, so the caption and the count are rebuilt.
        /// </summary>
        private void _dropDownButton_Closed(object sender, RoutedEventArgs e)
        {
            UpdateEventTypesButtonText();
            UpdateNumFilterCriteriaText();
        }

        /// <summary>
        /// The static property callback forwards to the instance that owns the changed property.
        /// </summary>
        private static void CategoriesOrEventDefsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // checks for the properties are done in called function
            ((SimpleFilterControl)d).FillEventTypes();
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // The relative count choices are 1 through 100, and the first entry (1) is
            // preselected. Loaded comes again each time the control is shown, and the list is
            // filled only the first time.
            if (_cmbRelativeCount.Items.Count > 0)
            {
                return;
            }

            for (int i = 1; i <= 100; i++)
            {
                _cmbRelativeCount.Items.Add(i);
            }

            _cmbRelativeCount.SelectedIndex = 0;
        }

        /// <summary>
        /// Any text change the control receives recounts the active criteria.
        /// </summary>
        private void UserControl_TextChanged(object sender, TextChangedEventArgs e)
        {
            UpdateNumFilterCriteriaText();
        }

        private void _rbRelative_Checked(object sender, RoutedEventArgs e)
        {
            UpdateNumFilterCriteriaText();
        }

        private void _rbInterval_Checked(object sender, RoutedEventArgs e)
        {
            UpdateNumFilterCriteriaText();
        }

        private void _rbTotal_Checked(object sender, RoutedEventArgs e)
        {
            UpdateNumFilterCriteriaText();
        }

        private void _cmbLimit_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            UpdateNumFilterCriteriaText();
        }

        #endregion
    }
}
