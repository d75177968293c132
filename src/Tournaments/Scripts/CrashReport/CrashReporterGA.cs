/*
 * Sends a reported error to Google Analytics as a non-fatal exception hit, described by the
 * message or, when that is empty, by the error class; severity and stack trace are not sent.
 */
namespace Jalbelio.Crash
{
	using UnityEngine;
	using Jalbelio.Base;

	[DisallowMultipleComponent]
	public class CrashReporterGA : MHMonoBehaviour, ICrashReporter
	{		
		public void Report (string errorClass, string message, string severity, string stackTrace)
		{
			if(this == null || !enabled) return;
			
			GoogleAnalyticsV4 instance = GoogleAnalyticsV4.getInstance();
			
			if(instance == null) return;

			ExceptionHitBuilder builder = new ExceptionHitBuilder();
			builder.SetExceptionDescription(string.IsNullOrEmpty(message) ? errorClass : message);
			builder.SetFatal(false);
			instance.LogException(builder);
		}

		public string GetName()
		{
			return "GA";
		}
	}
}
