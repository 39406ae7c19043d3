using System.Collections.Generic;
using System.Windows.Controls;
using Ixdalin.Ace.ManagedDialogs.EventViewer.Filters;
using Ixdalin.DialogManager.Client.Models;

namespace Ixdalin.Ace.ManagedDialogs.EventViewer.Views
{
    /// <summary>
    /// The check-box lists of the categories and event types, shown in the filter's drop-down.
    /// </summary>
    public partial class EventTypeControl : UserControl
    {
        public EventTypeControl()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// The filter assigns the same list each time the drop-down opens, possibly rebuilt in
        /// between, so the view is refreshed on every assignment.
        /// </summary>
        public List<SelectableListViewItem<EventType>> ListItemsEventTypes
        {
            get { return this._lbEventTypes.ItemsSource as List<SelectableListViewItem<EventType>>; }
            set
            {
                this._lbEventTypes.ItemsSource = value;
                this._lbEventTypes.Items.Refresh();
            }
        }

        /// <summary>
        /// Assigned and refreshed like <see cref="ListItemsEventTypes"/>.
        /// </summary>
        public List<SelectableListViewItem<EventCategory>> ListItemsCategories
        {
            get { return this._lbCategories.ItemsSource as List<SelectableListViewItem<EventCategory>>; }
            set
            {
                this._lbCategories.ItemsSource = value;
                this._lbCategories.Items.Refresh();
            }
        }
    }
}
