/*
 * Event data carrying one exception, which must be non-null at construction, for handlers of an
 * error notification.
 */
using System;
using Ixdalin.Ace.ManagedDialogs.Common;

namespace Ixdalin.Ace.ManagedDialogs.Anomalies.Common
{
	public class ErrorNotificationEventArgs : EventArgs
	{
		public ErrorNotificationEventArgs(Exception exception)
		{
			Guard.NotNull(exception, nameof(exception));

			Exception = exception;
		}

		public Exception Exception { get; }
	}
}
