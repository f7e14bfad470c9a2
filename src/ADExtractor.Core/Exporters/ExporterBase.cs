using System;
using System.Collections.Concurrent;
using System.DirectoryServices;
using telsaTia.ADExtractor.Core.Exporters;

namespace telsaTia.ADExtractor.Core.Exporters
{
	/// <summary>
	/// Base class for exporters
	/// </summary>
	/// <typeparam name="T">configuration of the exporter type</typeparam>
	public abstract class ExporterBase<T> : ISearchResultExporter<T>
	{
		/// <summary>
		/// Performs the export
		/// </summary>
		/// <param name="query">The used query (needed for property info)</param>
		/// <param name="searchResults">Results of the search</param>
		/// <param name="configuration">strongly typed configuration</param>
		public abstract void Export(QueryInformation query, SearchResultCollection searchResults, T configuration);

		/// <summary>
		/// Carries warnings, errors and informational messages from exporters to the host.
		/// </summary>
		public event EventHandler<LogEventArgs> LogMessage;

		protected virtual void RaiseLogMessage(System.Diagnostics.TraceEventType eventType, string message, params object[] args)
		{
			// With no subscriber, formatting is skipped entirely.
			if (LogMessage == null)
				return;

			// The message is used as a composite format string. Null args are replaced by an empty
			// array.
			var formattedMessage = String.Format(message, args ?? new object[] { });

			RaiseLogMessage(new LogEventArgs(eventType, formattedMessage));
		}

		protected virtual void RaiseLogMessage(LogEventArgs logEventArgs)
		{
			LogMessage?.Invoke(this, logEventArgs);
		}
	}
}
