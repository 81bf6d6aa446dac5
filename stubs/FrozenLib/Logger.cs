// Part of the stand-in for FrozenLib, the maker's library: written from its callers in this repository.
using System;
using System.Diagnostics;

namespace FrozenLib
{
	/// <summary>
	/// Library-wide log of errors that are caught and not shown; writes to the trace listeners.
	/// </summary>
	public static class Logger
	{
		public static void Error(Exception exception)
		{
			Trace.TraceError("{0}", exception);
		}

		public static void Warning(Exception exception)
		{
			Trace.TraceWarning("{0}", exception);
		}
	}
}
