/*
 * One-way WPF binding converter that shows a collection as its items' ToString values joined by a
 * comma and a space, so items A and B become "A, B"; converting back is not supported.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Windows.Data;

namespace Ixdalin.Ace.ManagedDialogs.Anomalies.Common
{
	public class CommaJoinedListConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			if (value == null)
			{
				return null;
			}

			if (targetType != typeof(string))
			{
				throw new NotSupportedException("Converter supports only conversion to string.");
			}

			if (parameter != null)
			{
				throw new NotSupportedException("Converter does not support parameters.");
			}

			if (!(value is ICollection collection))
			{
				throw new NotSupportedException("Unsupported input type, expected collection.");
			}

			// An empty collection gives null, the same result as a null input, rather than an
			// empty string.
			if (collection.Count == 0)
			{
				return null;
			}

			var items = new List<string>();
			foreach (object item in collection)
			{
				items.Add(item.ToString());
			}

			return String.Join(", ", items);
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			throw new NotSupportedException();
		}
	}
}
