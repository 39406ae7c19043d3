using Ixdalin.Ace.ManagedDialogs.Common;

namespace Ixdalin.Ace.ManagedDialogs.EventViewer.Filters
{
    /// <summary>
    /// An entry of a check-box list: the object it stands for, its name and whether it is ticked.
    /// </summary>
    public class SelectableListViewItem<T> : BindableBase
    {
        private bool _isSelected;

        public SelectableListViewItem(T tag, string name, bool isSelected, bool isCategory)
        {
            Tag = tag;
            Name = name;
            _isSelected = isSelected;
            IsCategory = isCategory;
        }

        public T Tag { get; }

        public string Name { get; }

        /// <summary>True for an event category, false for an event type.</summary>
        public bool IsCategory { get; }

        public bool IsSelected
        {
            get => _isSelected;
            set => SetProperty(ref _isSelected, value);
        }
    }
}
