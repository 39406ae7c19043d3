using System.Windows.Controls;

namespace Ixdalin.Ace.ManagedDialogs.EventViewer.Views
{
    /// <summary>
    /// The found events of the inherited EventViewerViewModel, with their count and whether the
    /// limit was reached.
    /// </summary>
    public partial class EventListControl : UserControl
    {
        public EventListControl()
        {
            this.InitializeComponent();
        }
    }
}
