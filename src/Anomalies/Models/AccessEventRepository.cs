/*
 * Fetches a single access event by log number from the logbook service. A client is built on first
 * use, configured from values read over a data-exchange connection, and then asked to notify about
 * that one log number. The message it returns is parsed into an event. Calls are serialized by a
 * one-slot semaphore because the client keeps per-request state in its fields. Null is returned
 * when no message arrives, the message does not parse, or it carries another log number.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Ixdalin.Ace.Events;
using Ixdalin.Ace.Loggifier.Client;
using Ixdalin.Ace.Loggifier.Client.Filters;
using Ixdalin.Ace.Loggifier.Native;
using Ixdalin.Ace.Services.Framework.Events;
using IxdalinST_ACE;

namespace Ixdalin.Ace.ManagedDialogs.Anomalies.Models
{
	public class AccessEventRepository : IAccessEventRepository, IDisposable
	{
		private const string GlobalSpcTopic = "Global";
		private const string MasterSpcKey = "PS_MASTER";
		private const string DbConnectionSpcKey = "DB_CONNECTION";
		private const string DbDriverSpcKey = "DB_DRIVER";

	    private readonly SemaphoreSlim _gate = new SemaphoreSlim(1);
	    private readonly LoggifierAdapter _loggifierAdapter = new LoggifierAdapter();
	    private readonly EventMessageParser _eventMessageParser = new EventMessageParser();
	    private SingleMessageLoggifierClient _loggifierClient;
	    private bool _disposed;

		public async Task<AceEvent> TryGetEventAsync(long logNo)
		{
			ThrowIfDisposed();

			await _gate.WaitAsync();
			try
			{
				await EnsureClientCreatedAsync();

				var message = await _loggifierClient.ReceiveAsync(logNo);
				if (String.IsNullOrEmpty(message))
				{
					return null;
				}

				if (!_eventMessageParser.TryParse(message, out var aceEvent))
				{
					return null;
				}

				// A parsed event for any other log number is treated as not found.
				if (aceEvent.LogNumber != logNo)
				{
					return null;
				}

				return aceEvent;
			}
			finally
			{
				// Released in finally, so a failing receive does not block later calls.
				_gate.Release();
			}
		}

		public void Dispose()
		{
			Dispose(disposing: true);
		}

		protected virtual void Dispose(bool disposing)
		{
			// The adapter is disposed once. Every path sets the disposed flag, after which
			// TryGetEventAsync throws ObjectDisposedException.
			if (disposing && !_disposed)
			{
				_loggifierAdapter.Dispose();
			}

			_disposed = true;
		}

		private void ThrowIfDisposed()
		{
			if (_disposed)
			{
				throw new ObjectDisposedException(GetType().FullName);
			}
		}
		private async Task EnsureClientCreatedAsync()
		{
			// Built only once, on the thread pool, because building it reads settings over a
			// data-exchange connection and initializes the adapter.
			if (_loggifierClient == null)
			{
				_loggifierClient = await Task.Run(() =>
				{
					return new SingleMessageLoggifierClient(GetLoggifierOptions(), _loggifierAdapter);
				});
			}
		}

		private LoggifierOptions GetLoggifierOptions()
		{
			// Short-lived connection used only to read the master address, database connection and
			// driver from the Global topic; it is disposed once the options are built.
			using (var dataExchange = new DataExchangeSpc())
			{
				dataExchange.Connect();

				string loggifierMaster = dataExchange.GetStringPar(GlobalSpcTopic, MasterSpcKey);
				string dbConnection = dataExchange.GetStringPar(GlobalSpcTopic, DbConnectionSpcKey);
				string dbDriver = dataExchange.GetStringPar(GlobalSpcTopic, DbDriverSpcKey);

				return new LoggifierOptions
				{
					ClientName = Environment.MachineName + ".AnomalyViewer",
					MasterAddress = loggifierMaster,
					DbConnection = dbConnection,
					DbDriver = dbDriver
				};
			}
		}

		/// <summary>
		/// Client that collects one notification per request. Each notification overwrites the
		/// stored message, and stop or terminate completes the pending task with the last message
		/// seen, or with null if none came.
		/// </summary>
		private class SingleMessageLoggifierClient : LoggifierClient
		{
			private readonly LoggifierOptions _options;
			private readonly LoggifierAdapter _adapter;
			private string _receivedMessage;
			private TaskCompletionSource<string> _receiveCompletionSource;

			public SingleMessageLoggifierClient(LoggifierOptions options, LoggifierAdapter adapter)
				: base(options.ClientName)
			{
				_options = options;
				_adapter = adapter;
				_adapter.Initialize(_options, this);
			}

			public override void OnNotification(string message)
			{
				_receivedMessage = message;
				base.OnNotification(message);
			}

			public override void OnStop()
			{
				_receiveCompletionSource.TrySetResult(_receivedMessage);
				base.OnStop();
			}

			public override void OnTerminate()
			{
				_receiveCompletionSource.TrySetResult(_receivedMessage);
				base.OnTerminate();
			}

			public Task<string> ReceiveAsync(long logNo)
			{
				// Initializes the adapter again whenever it reports not being initialized, before
				// starting a new notification.
				if (!_adapter.IsInitialized)
				{
					_adapter.Initialize(_options, this);
				}

				// Clears the previous request's message, so a run that delivers nothing completes
				// with null.
				_receivedMessage = null;
				_receiveCompletionSource = new TaskCompletionSource<string>();
				// Restricts the notification to access events for this log number, with a limit of
				// one message.
				var filter = new NotificationOptions()
				{
					LogbookType = LogbookType.AccessEvent,
					LogNo = logNo,
					Limit = 1
				};
				_adapter.StartNotification(filter, new LogbookFilter());

				return _receiveCompletionSource.Task;
			}
		}
	}
}
