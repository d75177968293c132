using System;
using System.Text;

namespace MHExtensions
{
    public static class StringExtension
    {
		/// <summary>
		/// Converts this string to base64 format.
		/// </summary>
		/// <param name="str">String to convert.</param>
		/// <returns> The base64 modified string.</returns>
		public static string ToBase64(this string str)
		{
			// Encodes the UTF-8 bytes, so "hi" gives "aGk=". A null string throws.
			var plainTextBytes = Encoding.UTF8.GetBytes(str);
			return Convert.ToBase64String(plainTextBytes);
		}
    }
}
