namespace CrossPromo
{
	using System;
	using System.Globalization;
	using System.Security.Cryptography;
	using System.Text;

	public static class XPromoUtils
	{
		/// <summary>
		/// The slot label of a cross-promo of this type on this placement: "xpromo_[type]_[placement]", lower case.
		/// The banner views of a slot are attached with its label.
		/// </summary>
		public static string GetDefaultLabel(MHxPromo.Type type, MHxPromo.PlacementZone placementZone)
		{
			// A null type or placement gives "any" in its place, e.g. "xpromo_any_any".
			return BuildLabel(type != null ? type.Name : null, placementZone != null ? placementZone.Name : null);
		}

		public static string GetDefaultLabel(XPromoSlot slot)
		{
			if (slot == null)
			{
				return BuildLabel(null, null);
			}
			MHxPromo.Type type = string.IsNullOrEmpty(slot.typeString) ? null : MHxPromo.Type.GetEnum(slot.typeString);
			MHxPromo.PlacementZone zone = string.IsNullOrEmpty(slot.placementZoneString) ? null : MHxPromo.PlacementZone.GetEnum(slot.placementZoneString);
			// When GetEnum gives null for a text, the raw text is used as that part of the label.
			return BuildLabel(type != null ? type.Name : slot.typeString, zone != null ? zone.Name : slot.placementZoneString);
		}

		private static string BuildLabel(string type, string zone)
		{
			// Null or empty parts become "any", and each part is trimmed and the whole label
			// lower-cased: " Popup" and "Lobby" give "xpromo_popup_lobby".
			return ("xpromo_" + (string.IsNullOrEmpty(type) ? "any" : type.Trim()) + "_" + (string.IsNullOrEmpty(zone) ? "any" : zone.Trim())).ToLower();
		}

		/// <summary>
		/// Reads "major.minor[.build[.revision]]"; a plain number is not a version.
		/// </summary>
		public static bool TryParseVersion(string value, out Version version)
		{
			version = null;
			// A value with no dot, such as "10", is rejected before parsing.
			if (string.IsNullOrEmpty(value) || value.IndexOf('.') < 0)
			{
				return false;
			}
			return Version.TryParse(value.Trim(), out version);
		}

		/// <summary>
		/// Compares a targeting parameter with the value a banner condition expects. Numbers and versions compare by
		/// value, anything else as text; "c" / "nc" test whether the text contains the expected one.
		/// </summary>
		public static bool ComparaParam(object currentValue, ConditionParam.Operation op, object expectedValue)
		{
			// Any null operand or operation gives false, even for neq and not_contains.
			if (op == null || currentValue == null || expectedValue == null)
			{
				return false;
			}

			if (op == ConditionParam.Operation.contains || op == ConditionParam.Operation.not_contains)
			{
				// The match ignores case, so "iPhone" contains "PHONE".
				bool contains = currentValue.ToString().IndexOf(expectedValue.ToString(), StringComparison.OrdinalIgnoreCase) >= 0;
				return op == ConditionParam.Operation.contains ? contains : !contains;
			}

			int comparison;
			double currentNumber, expectedNumber;
			// Two values of one comparable type, such as two ints or two Versions, use that type's
			// own CompareTo.
			if (currentValue.GetType() == expectedValue.GetType() && currentValue is IComparable)
			{
				comparison = ((IComparable)currentValue).CompareTo(expectedValue);
			}
			else if (double.TryParse(Convert.ToString(currentValue, CultureInfo.InvariantCulture), NumberStyles.Float, CultureInfo.InvariantCulture, out currentNumber) && double.TryParse(Convert.ToString(expectedValue, CultureInfo.InvariantCulture), NumberStyles.Float, CultureInfo.InvariantCulture, out expectedNumber))
			{
				comparison = currentNumber.CompareTo(expectedNumber);
			}
			else
			{
				// The last resort is an ordinal text comparison that ignores case.
				comparison = string.Compare(currentValue.ToString(), expectedValue.ToString(), StringComparison.OrdinalIgnoreCase);
			}

			if (op == ConditionParam.Operation.eq) return comparison == 0;
			if (op == ConditionParam.Operation.neq) return comparison != 0;
			if (op == ConditionParam.Operation.gt) return comparison > 0;
			if (op == ConditionParam.Operation.lt) return comparison < 0;
			if (op == ConditionParam.Operation.gte) return comparison >= 0;
			if (op == ConditionParam.Operation.lte) return comparison <= 0;
			// An operation not listed above never matches.
			return false;
		}

		/// <summary>
		/// The MD5 of the text as lower-case hex (names the downloaded banner images).
		/// </summary>
		public static string Md5(string value)
		{
			using (var md5 = MD5.Create())
			{
				// A null text hashes as the empty string.
				byte[] hash = md5.ComputeHash(Encoding.UTF8.GetBytes(value ?? string.Empty));
				var sb = new StringBuilder(hash.Length * 2);
				foreach (byte b in hash)
				{
					// The 16 hash bytes become 32 hex characters.
					sb.Append(b.ToString("x2"));
				}
				return sb.ToString();
			}
		}
	}
}
