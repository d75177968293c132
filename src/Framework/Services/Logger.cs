/*
 * Wraps Unity's console logging behind static switches and measures the milliseconds between
 * paired TimingStart and TimingEnd calls, keyed by caller or by custom text.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using System.Reflection;
using System.Diagnostics;
using Jalbelio.Base;
using Debug = UnityEngine.Debug;


/// <summary>
/// A Debugging class that puts the logs in consoles.
/// </summary>
public class Logger: MHObject
{
	/// <summary>
	/// Info and Warn print only while this is true; Error and Exception always print.
	/// </summary>
	public static bool enabled = Debug.isDebugBuild;
	public static bool timingsEnabled = Debug.isDebugBuild;

	public static Dictionary<string, long> timings = new Dictionary<string, long>();

	public static void Info(string value)
	{
		if(enabled)	Debug.Log(value);
	}

	public static void Error (string value)
	{
		Debug.LogError(value);
	}

    public static void Warn (string value)
    {
		if(enabled) Debug.LogWarning(value);
    }
    
	public static void Exception(Exception value)
	{
		Debug.LogException(value);
	}

	#region timings
	
	public static void TimingStart(string customText = "")
	{
		if(timingsEnabled)
		{
			string key = String.Empty;

			if (customText == String.Empty)
			{
				// Frame 1 is the caller, so a call from Foo.Bar gets the key "Foo::Bar", and
				// TimingEnd must be called from that same method to match it.
				StackFrame stackFrame = new StackFrame(1);
				MethodBase method = stackFrame.GetMethod();
				key += method.DeclaringType.Name;
				key += "::" + stackFrame.GetMethod().Name;
			} else {
				key += customText;
			}

			try
			{
				// Dictionary.Add throws when the key is already being timed; the catch warns and
				// keeps the first start time.
				timings.Add(key, DateTimeUtil.GetUnixTimestampMillis());
			} catch (Exception)
			{
				Warn("Function: " + key + " Already exists");
			}
		}
	}
	
	public static void TimingEnd(string customText = "")
	{
		if(timingsEnabled)
		{
			string key = String.Empty;
			
			if (customText == String.Empty)
			{
				StackFrame stackFrame = new StackFrame(1);
				MethodBase method = stackFrame.GetMethod();
				key += method.DeclaringType.Name;
				key += "::" + stackFrame.GetMethod().Name;
			} else {
				key += customText;
			}

			if (!timings.ContainsKey(key))
			{
				Warn("Function: " + key + " doesn't exist");
				return;
			}
			
			// A start at 1000 ms and an end at 1250 ms gives 250; the key is then removed, so a
			// second TimingEnd only warns. The result goes through Info, so enabled must also be
			// true.
			long interval = DateTimeUtil.GetUnixTimestampMillis() - timings[key];
			
			timings.Remove(key);
			
			Info("Timings: Function: " + key + ": " + interval + " ms");
		}
	}
	
	#endregion
}
