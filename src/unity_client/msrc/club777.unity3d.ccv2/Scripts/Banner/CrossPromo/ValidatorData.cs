/*
 * Lazily created shared store of the current client values, keyed by MHxPromo.Param. Code sets the
 * values before conditions are evaluated, and ConditionParam reads them during evaluation.
 */
namespace CrossPromo
{
	using System.Collections.Generic;
	using System.Text;

	using UnityEngine;

	public class ValidatorData
	{
		/// <summary>
		/// Public and static, so any code can read or replace the shared instance directly.
		/// </summary>
		public static ValidatorData _instance = null;
		Dictionary<MHxPromo.Param, object> data = new Dictionary<MHxPromo.Param, object>();

		/// <summary>
		/// Creates the instance on first call and returns the same one afterwards.
		/// </summary>
		public static ValidatorData GetInstance()
		{
			if (_instance == null)
			{
				_instance = new ValidatorData ();
			}

			return _instance;
		}

		/// <summary>
		/// Inserts or overwrites, so setting the same parameter twice keeps only the last value.
		/// </summary>
		public void Set(MHxPromo.Param name, object value)
		{
			if (this.data.ContainsKey (name)) {
					this.data [name] = value;
			} else {
				this.data.Add (name, value);
			}
		}

		/// <summary>
		/// Returns null both for a missing key and for a stored null, so callers cannot tell them
		/// apart; Has can. ConditionParam treats null as a failed condition.
		/// </summary>
		public object Get(MHxPromo.Param name)
		{
			if (this.data.ContainsKey (name)) {
				return this.data [name];
			} else {
				return null;
			}
		}

		public bool Has(MHxPromo.Param name)
		{
			return this.data.ContainsKey (name);
		}

		/// <summary>
		/// Writes nothing outside debug builds; a null value is printed as "null".
		/// </summary>
		public void Log()
		{
			if (Debug.isDebugBuild) {
				StringBuilder stringBuilder = new StringBuilder ();
				stringBuilder.AppendLine ("xpromo params : ");
				foreach (var item in this.data) {
					stringBuilder.Append (item.Key.ToString ());
					stringBuilder.Append (" : ");
					if (item.Value != null) {
						stringBuilder.AppendLine (item.Value.ToString ());
					} else {
						stringBuilder.AppendLine ("null");
					}
				}
				Logger.Info(stringBuilder.ToString ());
			}
		}
	}
}
