/*
 * Appends timestamped lines to a log file. Each line is preceded by the time elapsed since the
 * previous write. Any existing file is deleted at startup, and all I/O errors are swallowed so
 * logging never throws.
 */
using System;
using System.IO;
using System.Text;
using FrozenLib.IO;

namespace O2Handler
{
	public class Logger
	{
		private readonly string   logFilePath;
		/// <summary>
		/// MinValue marks that nothing has been written yet, so the first entry gets no interval
		/// line.
		/// </summary>
		private DateTime          prev       = DateTime.MinValue;
		private readonly object   lockObject = new object();

		public Logger(LocalPath logFilePath)
		{
			if (logFilePath == null) { throw new ArgumentNullException("logFilePath"); }
			this.logFilePath = logFilePath;

			try
			{
				if (logFilePath.IsFile)
				{
					logFilePath.Delete();
				}
				logFilePath.Parent.SetDirectoryExists();
			}
			catch { }
		}

		public void WriteLine(string message)
		{
			try
			{
				lock (lockObject)
				{
					// The file is reopened in append mode for each write, inside the lock.
					using (var writer = new StreamWriter(logFilePath, true, Encoding.UTF8))
					{
						var now = DateTime.Now;
						if (prev != DateTime.MinValue)
						{
							writer.WriteLine(now - prev);
						}
						prev = now;

						// The backtick is copied literally, giving e.g. 12:34:56`78 for seconds
						// and hundredths.
						writer.WriteLine(string.Format("{0:yyyy/MM/dd HH:mm:ss`ff} {1}", now, message));
					}
				}
			}
			catch { }
		}

		public static Logger Default = new Logger(LocalPath.UserDirectory["log.txt"]);
	}
}
