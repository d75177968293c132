/*
 * Keeps one named value as a string and parses it on every read with the invariant culture, so
 * "1.5" reads the same on any device locale. isDefaultValue starts true and changes only through
 * IsDefaultValue.
 */
using System;
using System.Globalization;
using UnityEngine;

namespace Jalbelio.SplitTests
{
	/// <summary>
	/// A named value that a split test may override: a module property or a value sent by the split test server.
	/// </summary>
	[Serializable]
	public class SplitTestResource
	{
		[SerializeField]
		protected string key;

		[SerializeField]
		protected string value;

		protected bool isDefaultValue = true;

		public SplitTestResource(string key, string value)
		{
			this.key = key;
			this.value = value;
		}

		public string Name
		{
			get { return key; }
		}

		public string Value
		{
			get { return value; }
			set { this.value = value; }
		}

		public bool IsDefaultValue
		{
			get { return isDefaultValue; }
			set { isDefaultValue = value; }
		}

		public string AsString
		{
			get { return value; }
		}

		public int AsInt
		{
			get
			{
				int result;
				// Text that is not an integer, such as "2.7", fails this parse and is truncated
				// through AsDouble to 2; null or unparsable text gives 0.
				return int.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out result) ? result : (int)AsDouble;
			}
		}

		public bool AsBool
		{
			// Only "true" in any letter case or "1", ignoring surrounding spaces, counts as true;
			// null and anything else is false.
			get { return value != null && (value.Trim().ToUpperInvariant() == "TRUE" || value.Trim() == "1"); }
		}

		public float AsFloat
		{
			get { return (float)AsDouble; }
		}

		public double AsDouble
		{
			get
			{
				double result;
				// Null or unparsable text reads as 0.
				return double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out result) ? result : 0;
			}
		}

		public bool IsNullOrEmpty()
		{
			return string.IsNullOrEmpty(value);
		}

		public override string ToString()
		{
			return key + "=" + value;
		}
	}
}
