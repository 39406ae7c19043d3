using System.Windows.Controls;

namespace Ixdalin.Ace.ManagedDialogs.EventViewer.Views
{
    public partial class EventListControl : UserControl
    {
        public EventListControl()
        {
            InitializeComponent();
        }
    }
}
