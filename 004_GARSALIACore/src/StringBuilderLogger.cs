using System;
using System.Text;

namespace GARSALIA.Core
{
	// Collects text in a StringBuilder and hands it to the logger when disposed, so it can bracket
	// some code with 'using'. Nothing is collected or logged while disabled.
	public class StringBuilderLogger : IDisposable
	{
		public StringBuilder SB { get; private set; }
		public StringBuilderLogger(Action<string> logger)
		{
			_logger = logger;
			SB = new StringBuilder();
		}

		private Action<string> _logger;

		public bool Enabled { get; set; } = true;

		public void Dispose()
		{
			if (Enabled)
				_logger.Invoke(SB.ToString());
		}

		public void Append(object obj)
		{
			if (!Enabled) return;
			SB.Append(obj);
		}
	}
}
