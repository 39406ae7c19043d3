using System.Collections.Generic;
using System.Windows.Controls;
using Ixdalin.Ace.ManagedDialogs.EventViewer.Filters;
using Ixdalin.DialogManager.Client.Models;

namespace Ixdalin.Ace.ManagedDialogs.EventViewer.Views
{
    // SHELL
    public partial class EventTypeControl : UserControl
    {
        public EventTypeControl()
        {
            InitializeComponent();
        }

        public List<SelectableListViewItem<EventType>> ListItemsEventTypes { get; set; }

        public List<SelectableListViewItem<EventCategory>> ListItemsCategories { get; set; }
    }
}
