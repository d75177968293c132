/*
 * A single comparison of one client parameter against a configured value. The current value comes
 * from the ValidatorData singleton; both sides are turned into an int, then a Version, whenever
 * their text parses, and XPromoUtils.ComparaParam does the comparison.
 */
namespace CrossPromo
{
	using System;
	using System.Collections;
	using System.Collections.Generic;

	public class ConditionParam : IConditionValidator
	{
		public MHxPromo.Param name;
		public Operation op;
		/// <summary>
		/// Raw expected value as text; it is converted at evaluation time, not when it is stored.
		/// </summary>
		public string value;

		public ConditionParam()
		{}

		/// <summary>
		/// A missing name, or a parameter that was never set in ValidatorData, gives false before
		/// any comparison. Each side is converted on its own, so with value "3" and a current value
		/// of 5, both become ints 3 and 5. The version attempt runs after the int one and replaces
		/// the int whenever it succeeds.
		/// </summary>
		public bool IsValid()
		{
			if (name == null) {
				return false;
			}

			object currentValue = ValidatorData.GetInstance ().Get (name);
			if (currentValue == null) {
				return false;
			}

			object expectedValue = value;

			int intValue;
			if (int.TryParse (expectedValue.ToString (), out intValue)) {
				expectedValue = intValue;
			}
			if (int.TryParse (currentValue.ToString (), out intValue)) {
				currentValue = intValue;
			}

			Version versionValue;
			if (XPromoUtils.TryParseVersion (expectedValue.ToString (), out versionValue)) {
				expectedValue = versionValue;
			}
			if (XPromoUtils.TryParseVersion (currentValue.ToString (), out versionValue)) {
				currentValue = versionValue;
			}

			return XPromoUtils.ComparaParam (currentValue, op, expectedValue);
		}

		/// <summary>
		/// Used in the AND-failure log of Condition; a null name or op prints as "null".
		/// </summary>
		public override string ToString()
		{
			return string.Format ("[ConditionParam] param_name:\"{0}\" op:\"{1}\" value:\"{2}\"",
				name != null ? name.ToString () : "null",
				op != null ? op.ToString () : "null",
				value);
		}

		/// <summary>
		/// Comparison operators written as the symbols that appear in condition data; "c" and "nc"
		/// are the names of contains and not_contains.
		/// </summary>
		public sealed class Operation : EnumBase<Operation, int>
		{
			private Operation(int Value, string Name): base(Value, Name) { }

			public static readonly Operation eq = new Operation(1, "=");
			public static readonly Operation neq = new Operation(2, "<>");
			public static readonly Operation gt = new Operation(3, ">");
			public static readonly Operation lt = new Operation(4, "<");
			public static readonly Operation gte = new Operation(5, ">=");
			public static readonly Operation lte = new Operation(6, "<=");
			public static readonly Operation contains = new Operation(7, "c");
			public static readonly Operation not_contains = new Operation(8, "nc");

			public static IEnumerable<Operation> All { get { return EnumBase<Operation, int>.All; } }

			/// <summary>
			/// The string is matched as given, with no case change, unlike the other enum lookups
			/// in this code.
			/// </summary>
			public static Operation GetEnum(string str){
				foreach (Operation element in All){
					if(element == (Operation)str){
						return element;
					}
				}
				return null;
			}
			public static explicit operator Operation (string str){
				return Parse(str);
			}
		}
	}
}
