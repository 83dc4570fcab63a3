using ClrLib.Logging.Intf;
using System;

namespace Archiver
{
	/// <summary>
	/// Simple helper class to write logs in an identical format.
	/// </summary>
	/// <typeparam name="C">The class</typeparam>
	internal class LogHelper<C> where C : class
	{
		private LoggerInterface m_logger;
		private string mClassName;

		/// <summary>
		/// Constructor of LogHelper.
		/// </summary>
		/// <param name="log">The logger to write to</param>
		internal LogHelper(LoggerInterface log)
		{
			if (log == null)
			{
				throw new ArgumentNullException("log");
			}
			m_logger = log;
			// The type name is captured once, so every entry reads "Class.method: message".
			mClassName = typeof(C).Name;
		}

		/// <summary>
		/// Write a LogEntry.
		/// </summary>
		/// <param name="method">The method to write into log</param>
		/// <param name="message">The message to write into log</param>
		internal void log(string method, string message)
		{
			// A blank method or message counts as missing and throws instead of writing an empty
			// entry.
			if (string.IsNullOrWhiteSpace(method))
			{
				throw new ArgumentNullException("method");
			}
			if (string.IsNullOrWhiteSpace(message))
			{
				throw new ArgumentNullException("message");
			}
			m_logger.Info(string.Format("{0}.{1}: {2}", mClassName, method, message));
		}
	}
}
