/*
 * Defines the contract for exporting search results with a typed configuration. It also defines
 * the log event data exporters raise, carrying a severity, message text and optional debug
 * details.
 */
using System;
using System.Diagnostics;
using System.DirectoryServices;

namespace telsaTia.ADExtractor.Core.Exporters
{
	public interface ISearchResultExporter<T>
	{
		void Export(QueryInformation query, SearchResultCollection searchResults, T configuration);
	}

	public class LogEventArgs : EventArgs
	{
		public LogEventArgs(TraceEventType severity, string message)
		{
			this.Severity = severity;
			this.Message = message;
		}

		/// <summary>
		/// The message
		/// </summary>
		public string Message { get; set; }

		public string DebugInformation { get; set; }

		public TraceEventType Severity { get; set; }
	}
}
