using System;
using System.Globalization;
using System.Windows.Data;
using Ixdalin.Ace.ManagedDialogs.Helpers;

namespace Ixdalin.Ace.ManagedDialogs.EventViewer.Views
{
    /// <summary>
    /// One-way converter that shows a DateTime in local time, formatted as the saved and printed
    /// lists write it.
    /// </summary>
    public class LocalDateTimeConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is DateTime dateTime ? ACELanguageInformation.GetFormattedFullDateTime(dateTime.ToLocalTime()) : null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
