/*
 * Strips phone numbers and postal codes down to their characters and returns an empty string when
 * the length is wrong.
 */
using System;
using System.Text.RegularExpressions;

namespace SyriVex.Web
{
	public class DataFormatter
	{
		public string FormatPhone(string phone)
		{
			string justNumbers = Regex.Replace(phone, @"[^\d]", "");

			if (justNumbers.Length != 10)
				return string.Empty;

			// For example "(416) 555-0199" becomes "4165550199", then "416.555.0199".
			return Regex.Replace(justNumbers, "^(?<area>\\d{3})(?<first>\\d{3})(?<second>\\d{4})$", "${area}.${first}.${second}");
		}

		public string FormatPostalCode(string postal)
		{
			string justAscii = Regex.Replace(postal, @"[^\w]", "");

			if(justAscii.Length != 6)
				return string.Empty;

			return justAscii;
		}
	}
}
