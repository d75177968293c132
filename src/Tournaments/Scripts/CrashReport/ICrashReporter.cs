namespace Jalbelio.Crash
{
	/// <summary>
	/// A crash-report service (a component beside CrashReportManager): gets every log message the manager reports.
	/// </summary>
	public interface ICrashReporter
	{
		void Report(string errorClass, string message, string severity, string stackTrace);

		/// <summary>
		/// GetName tells reporters apart. Report gets all four fields as plain strings.
		/// </summary>
		string GetName();
	}
}
