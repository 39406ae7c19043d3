using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Ixdalin.Ace.ManagedDialogs.Common
{
    /// <summary>MVVM 1 way binding helper class for View properties.</summary>
    public abstract class BindableBase : INotifyPropertyChanged
    {
        /// <summary>Property Changed event handler, see <see href="https://docs.microsoft.com/en-us/dotnet/desktop/wpf/data/how-to-implement-property-change-notif?view=netframeworkdesktop-4.8#inotifypropertychanged-interface"/></summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>Sets property and raises events.</summary>
        protected bool SetProperty<T>(ref T storage, T value, [CallerMemberName] string propertyName = null)
        {
            // Equal values raise no event and return false, so callers can act only on real
            // changes, as IsRefreshing does.
            if (object.Equals(storage, value))
            {
                return false;
            }
            // The field is stored before the event is raised so handlers read the new value.
            storage = value;
            OnPropertyChanged(propertyName);
            return true;
        }

        /// <summary>Sends property name to registered property changed handler.<br/>
        /// <seealso cref="PropertyChanged"/></summary>
        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
