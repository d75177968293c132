/*
 * Forwards Unity log messages to the ICrashReporter components on the same GameObject. While
 * enabled it hooks Application.logMessageReceived, and each message first triggers a send of any
 * pending CrashReport.lastReport. Messages at or above minNotifyLevel are then split into error
 * class and message and passed to SendError, which tries every reporter.
 */
namespace Jalbelio.Crash
{
	using UnityEngine;
	using System.Collections;
	using System.Collections.Generic;
	using System.Text.RegularExpressions;
	using Jalbelio.Base;

	[DisallowMultipleComponent]
	public class CrashReportManager : MHMonoBehaviour
	{
		/// <summary>
		/// The order matters: minNotifyLevel is compared with &gt;=. With the default Assert,
		/// Assert, Error and Exception pass, while Log and Warning are dropped.
		/// </summary>
		public enum LogSeverity
		{
			Log,
			Warning,
			Assert,
			Error,
			Exception
		}

		public bool workInEditor=false;
		public LogSeverity minNotifyLevel = LogSeverity.Assert;

		protected List<ICrashReporter> providers = new List<ICrashReporter>(1);
		
		private void Start()
		{
			base.Start ();

			// Only reporters on this GameObject are collected, and only once, at Start.
			ICrashReporter[] crashReprts = GetComponents<ICrashReporter>();
			foreach (ICrashReporter crp in crashReprts)
			{
				providers.Add(crp);
			}
		}
		
		private void OnEnable()
		{
			// In the editor without workInEditor, the whole GameObject is deactivated and no
			// handler is attached.
			if(Application.isEditor && !workInEditor)
			{
				gameObject.SetActive(false);
				return;
			}
			
			Application.logMessageReceived += HandleLog;
		}
		
		private void OnDisable()
		{
			Application.logMessageReceived -= HandleLog;
		}

		private void HandleLog (string logString, string stackTrace, LogType type)
		{
			CheckForLastReport();

			LogSeverity severity = LogSeverity.Exception;
			// Assert, Error and Exception all keep the string "error"; only Log and Warning change
			// it.
			string severityString = "error";
			
			switch (type)
			{
			case LogType.Assert:
				severity = LogSeverity.Assert;
				break;
				
			case LogType.Error:
				severity = LogSeverity.Error;
				break;
				
			case LogType.Exception:
				severity = LogSeverity.Exception;
				break;
				
			case LogType.Log:
				severity = LogSeverity.Log;
				severityString = "info";
				break;
				
			case LogType.Warning:
				severity = LogSeverity.Warning;
				severityString = "warning";
				break;
			}
			
			if(severity >= minNotifyLevel)
			{
				string errorClass;
				string message = string.Empty;
				// For example, "NullReferenceException: Object reference not set" gives the class
				// "NullReferenceException" and the rest as message. "hello world" has no colon
				// after its first token, so the whole string becomes the class and the message
				// stays empty.
				Regex rx = new Regex(@"^(?<errorClass>\S+):\s*(?<message>.*)");
				Match m = rx.Match(logString);
				
				if(m.Success)
				{
					errorClass = m.Groups["errorClass"].Value;
					message = m.Groups["message"].Value.Trim();
				}
				else
				{
					errorClass = logString;
				}
				
				if (stackTrace == null || stackTrace == string.Empty)
				{
					// Skipping one frame makes the trace start at the caller of HandleLog, with
					// file information where available.
					System.Diagnostics.StackTrace ensureTrace = new System.Diagnostics.StackTrace(1, true);
					stackTrace = ensureTrace.ToString();
				}
				
				SendError(errorClass, message, severityString, stackTrace);
			}
		}

		protected void CheckForLastReport()
		{
			// Runs on every handled log before the severity filter, so a stored crash is reported
			// at the first log message of any level.
			CrashReport lastReport = CrashReport.lastReport;

			if (lastReport == null)
				return;

			bool messageSent = SendError("CrashReport_lastReport", lastReport.text, LogSeverity.Error.ToString(),string.Empty);
			
			// The stored reports are cleared only when at least one reporter accepted the report;
			// otherwise it is tried again on later logs.
			if (messageSent)
			{
				CrashReport.RemoveAll();
				Debug.Log("Found crash lastReport" + lastReport.text);
			}
			else
			{
				Debug.Log ("No providers to send crash");
			}
		}

		/// <summary>
		/// Sends a crash report with the defined severity.
		/// </summary>
		/// <returns><c>true</c>, if error was sent,<c>false</c> if not any reporter can send the exception.</returns>
		/// <param name="errorClass">Name of the exception type.</param>
		/// <param name="message">Exception message.</param>
		/// <param name="severity">Exception severity.</param>
		/// <param name="stackTrace">Stack trace of the exception.</param>
		public bool SendError(string errorClass, string message, string severity, string stackTrace)
		{
			if(message == null)
			{
				message = string.Empty;
			}

			// A reporter counts as sent when Report returns without throwing, even if it returned
			// early because it was disabled. One reporter throwing does not stop the others.
			bool isAtLeastOneSend = false;

			foreach (ICrashReporter repo in providers)
			{
				try
				{
					repo.Report(errorClass, message, severity, stackTrace);
					isAtLeastOneSend = true;
				}
				catch (System.Exception e)
				{
					Debug.Log("Error sending the error " + e.Message + " to " + repo.GetName());
				}
			}

			return isAtLeastOneSend;
		}
	}
}
