using System;
using System.Collections.Generic;
using System.Linq;

namespace telsaTia.ADExtractor.Core.Formatters
{
	/// <summary>
	/// Factory (rather a Chain of Responsibility) for formatting AD values.
	/// </summary>
	public class FormatterFactory
	{
		private readonly List<IFormatter> _formatters = new List<IFormatter>(10);

		/// <summary>
		/// Adds formatter to the chain
		/// </summary>
		/// <param name="instance"></param>
		public void RegisterFormatter(IFormatter instance)
		{
			// At most one formatter per concrete type is kept. A second EnumFormatter<X> for
			// another attribute is ignored.
			if (_formatters.Any(f => f.GetType() == instance.GetType()))
				return;

			_formatters.Add(instance);
		}

		/// <summary>
		/// Tries to find any formatter matching the conditions
		/// </summary>
		/// <param name="attributeName"></param>
		/// <param name="value"></param>
		/// <param name="valueSeparator"></param>
		/// <returns></returns>
		public object TryFormat(string attributeName, object value, string valueSeparator)
		{
			// Null becomes an empty string before any formatter sees it.
			if (value == null)
				return String.Empty;

			// The first registered formatter that accepts the name wins, so registration order
			// matters.
			var formatter = _formatters.FirstOrDefault(f => f.CanFormat(attributeName));
			if (formatter == null)
				return value;

			return formatter.Format(attributeName, value, valueSeparator);
		}
	}
}
