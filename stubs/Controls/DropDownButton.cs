// Stand-in for the Xceed WPF toolkit's DropDownButton (not served by NuGet): a toggle button that
// shows DropDownContent in a popup below it and raises Opened and Closed.
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://schemas.xceed.com/wpf/xaml/toolkit", "Xceed.Wpf.Toolkit")]

namespace Xceed.Wpf.Toolkit
{
    public class DropDownButton : ToggleButton
    {
        private readonly Popup _popup;

        public DropDownButton()
        {
            _popup = new Popup { PlacementTarget = this, Placement = PlacementMode.Bottom, StaysOpen = false };
            _popup.Closed += (s, e) =>
            {
                IsChecked = false;
                Closed?.Invoke(this, new RoutedEventArgs());
            };
        }

        public object DropDownContent
        {
            get => _popup.Child;
            set => _popup.Child = (UIElement)value;
        }

        public event RoutedEventHandler Opened;

        public event RoutedEventHandler Closed;

        protected override void OnChecked(RoutedEventArgs e)
        {
            base.OnChecked(e);
            Opened?.Invoke(this, new RoutedEventArgs());
            _popup.IsOpen = true;
        }

        protected override void OnUnchecked(RoutedEventArgs e)
        {
            base.OnUnchecked(e);
            _popup.IsOpen = false;
        }
    }
}
