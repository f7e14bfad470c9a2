// Stand-in for CommandLineArgumentsParser (NuGet), which is not served here: only what ADExtractor calls.
using System;

namespace CommandLineParser.Exceptions
{
	/// <summary>
	/// Thrown for a command line that does not fit the declared arguments
	/// </summary>
	public class CommandLineException : Exception
	{
		public CommandLineException(string message) : base(message)
		{
		}
	}
}
