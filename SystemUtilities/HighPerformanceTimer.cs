using System.Diagnostics;

namespace SystemUtilities
{
	/// <summary>
	/// Measures the time since the timer was made.
	/// </summary>
	public class HighPerformanceTimer
	{
		private Stopwatch m_stopwatch = Stopwatch.StartNew();

		/// <summary>
		/// Seconds since the timer was made.
		/// </summary>
		public double Elapsed
		{
			get { return m_stopwatch.Elapsed.TotalSeconds; }
		}
	}
}
