using System;
using System.IO;
using System.Reflection;

namespace SystemUtilities
{
	/// <summary>
	/// Appends lines to the file Logs\&lt;name&gt;.log under the user's local application data.
	/// The export worker thread and the UI thread may write at once, so every write holds one
	/// lock shared by all loggers.
	/// </summary>
	public class Logger
	{
		private static object m_writeLock = new object();
		private string m_logFilePath;

		public Logger(string name)
		{
			string logFolder = Path.Combine(
				Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Logs");
			Directory.CreateDirectory(logFolder);
			m_logFilePath = Path.Combine(logFolder, name + ".log");
		}

		public void WriteToLog(LogLevel level, string message)
		{
			string line = string.Format("{0:yyyy-MM-dd HH:mm:ss.fff} [{1}] {2}", DateTime.Now, level, message);
			lock (m_writeLock)
			{
				File.AppendAllText(m_logFilePath, line + Environment.NewLine);
			}
		}

		public void WriteToLog(LogLevel level, string message, Exception exception)
		{
			WriteToLog(level, message + exception.Message + Environment.NewLine + exception.StackTrace);
		}

		/// <summary>
		/// Logs the name, version and location of the program's assembly.
		/// </summary>
		public void DumpAssemblyInformation()
		{
			Assembly assembly = Assembly.GetEntryAssembly();
			AssemblyName assemblyName = assembly.GetName();
			WriteToLog(LogLevel.INFO, string.Format("Assembly: {0}, version {1}, location '{2}'",
				assemblyName.Name, assemblyName.Version, assembly.Location));
		}
	}
}
