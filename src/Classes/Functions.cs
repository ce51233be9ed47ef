/*
 * Static helpers for random codes, list-to-DataTable conversion, padding, hex strings, month
 * abbreviations, number formatting and amounts in words. Both FormatNumber and AmountInWords group
 * the integer digits Indian-style: the last three digits, then pairs (lakh and crore positions).
 * The string overload of FormatNumber parses its input and passes it to the decimal overload.
 * AmountInWords calls itself for the crore part and uses the private ToWords to spell each one- or
 * two-digit chunk. No state is shared between calls.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows.Interop;
using System.Windows;
using MaterialDesignColors;
using System.Linq;
using System.ComponentModel;
using System.Data;
using System.Security.Cryptography;
using MaterialDesignThemes.Wpf;

namespace lorvonex.Classes {
	public class Functions {

		public enum ThemeColor {
			Brown, Green, LightGreen, Red, OrangeRed, Black, Khakhi, GainsBro, Gray, Orange
		}

		/// <summary>
		/// Each character takes four fresh bytes from the cryptographic generator, reads them as a
		/// UInt32 and takes the remainder modulo 36 to index chars. A length of zero gives an empty
		/// string.
		/// </summary>
		public static string RandomString(int length) {
			const string chars = "ABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789";
			using (RNGCryptoServiceProvider random = new RNGCryptoServiceProvider()) {
				byte[] buffer = new byte[4];
				// The lambda runs only when ToArray enumerates the sequence, which happens inside
				// the using block, so the provider is still alive for every draw.
				return new string(Enumerable.Repeat(chars, length).Select(s => {
					random.GetBytes(buffer);
					return s[(int)(BitConverter.ToUInt32(buffer, 0) % (uint)s.Length)];
				}).ToArray());
			}
		}

		/// <summary>
		/// Creates one column per property that TypeDescriptor reports for T and one row per item.
		/// An empty list gives a table with columns but no rows.
		/// </summary>
		public static DataTable ConvertToDataTable<T>(IList<T> data) {
			PropertyDescriptorCollection properties = TypeDescriptor.GetProperties(typeof(T));
			DataTable table = new DataTable();
			// A DataColumn cannot be of type Nullable<X>, so such properties get a column of X
			// instead.
			foreach (PropertyDescriptor prop in properties)
				table.Columns.Add(prop.Name, Nullable.GetUnderlyingType(prop.PropertyType) ?? prop.PropertyType);
			foreach (T item in data) {
				DataRow row = table.NewRow();
				foreach (PropertyDescriptor prop in properties)
					row[prop.Name] = prop.GetValue(item) ?? DBNull.Value;
				table.Rows.Add(row);
			}
			return table;

		}

		/// <summary>
		/// A null str is treated as empty, and a str longer than stringlength is returned
		/// unchanged. The whole prefix is prepended on each pass, so a multi-character prefix can
		/// overshoot: prefix "ab", str "x", length 4 gives "ababx".
		/// </summary>
		public static string AddPrefix(string prefix, string str, short stringlength) {
			if (str == null)
				str = "";
			if (str.Length > stringlength)
				return str;
			// pads str with prefix to set it at stringlength 
			while (str.Length < stringlength) { str = prefix + str; }
			return str;
		}

		/// <summary>
		/// Writes each byte as two lowercase hex digits, so {0x0A, 0xFF} becomes "0aff".
		/// </summary>
		public static string HashToString(byte[] bytes) {
			StringBuilder sb = new StringBuilder();
			for (int i = 0; i < bytes.Length; i++) {
				sb.Append(bytes[i].ToString("x2"));
			}
			return sb.ToString();
		}

		public static string GetMonthName(int monthNumber) {
			if (monthNumber < 1 || monthNumber > 12)
				return "Invalid";

			// The year and day are arbitrary and only the month matters. "MMM" gives the
			// abbreviated month name in the current culture.
			DateTime date = new DateTime(2000, monthNumber, 1);
			return date.ToString("MMM");
		}

		public static string FormatNumber(decimal input, short decimals = 2, bool reverse = false, bool dashIfZero = false, bool blankIfZero = false, bool commaSeparator = true) {
			string thouSep = commaSeparator ? "," : "";
			string retval;
			// Zero returns early. dashIfZero is checked before blankIfZero, and with neither set,
			// decimals=2 gives "0.00".
			if (input == decimal.Zero) {
				if (!dashIfZero && !blankIfZero) {
					if (decimals > 0) {
						string decs = "0.";
						for (short i = 1; i <= decimals; i++) {
							decs += "0";
						}
						return decs;
					}
					else {
						return "0";
					}
				}
				else if (dashIfZero) {
					return "-";
				}
				else if (blankIfZero) {
					return "";
				}
			}

			// The sign flips before the bracket test, so a positive input with reverse set ends up
			// in brackets.
			if (reverse) {
				input *= decimal.MinusOne;
			}

			bool brackets = (input < decimal.Zero ? true : false);

			try {
				string[] partsOfNum = Math.Abs(input).ToString().Split('.');
				string decPart;
				string digitPart;
				if (partsOfNum.Length > 1) {
					digitPart = partsOfNum[0];
					decPart = partsOfNum[1];
				}
				else {
					digitPart = partsOfNum[0];
					decPart = "";
				}
				if (string.IsNullOrEmpty(digitPart)) {
					digitPart = "0";
				}
				if (string.IsNullOrEmpty(decPart)) {
					decPart = "0";
				}
				// The fraction is truncated, not rounded: 1.239 with two decimals gives "1.23".
				if (decPart.Length > decimals) {
					decPart = decPart.Substring(0, decimals);
				}
				while (decPart.Length < decimals) {
					decPart += "0";
				}
				// A trace for 1234567: ",567" is taken first, leaving "1234". The pairs loop then
				// builds ",34,567" and ",12,34,567", and the leading separator is stripped, giving
				// "12,34,567". For 1234 a single digit is left over, giving "1,234".
				if (digitPart.Length > 3) {
					retval = thouSep + digitPart.Substring(digitPart.Length - 3, 3);
					digitPart = digitPart.Substring(0, digitPart.Length - 3);
					while (digitPart.Length >= 2) {
						retval = thouSep + digitPart.Substring(digitPart.Length - 2, 2) + retval;
						digitPart = digitPart.Substring(0, digitPart.Length - 2);
					}
					if (digitPart.Length > 0) {
						retval = digitPart + retval;
					}
					if (retval.Substring(0, 1) == ",") {
						retval = retval.Substring(1, retval.Length - 1);
					}
				}
				else {
					retval = digitPart;
				}
				if (decimals > 0) {
					retval = retval + "." + decPart;
				}
				if (brackets) {
					retval = "(" + retval + ")";
				}
			}
			catch (Exception) {
				// If the manual formatting fails, the fallback uses the standard format and shows
				// a minus sign instead of brackets.
				retval = input.ToString("#,##0.00");
			}

			return retval;
		}

		public static string FormatNumber(string input, short decimals = 2) {
			// Text that does not parse as a decimal is returned unchanged.
			if (!Decimal.TryParse(input, out decimal d)) {
				return input;
			}
			return FormatNumber(d, decimals, commaSeparator: true);
		}

		/// <summary>prefix : Rupees or INR</summary>
		public static string AmountInWords(decimal input, string prefix) {
			// The sign is handled first: a negative number adds "(-)" to the prefix and the rest
			// works on the magnitude. Zero returns at once.
			string thePart = "";
			string theDecPart = "";
			string finalValue = "";
			decimal number = input;
			if (number > decimal.Zero)
				finalValue = prefix;
			else if (number < decimal.Zero) {
				finalValue = prefix + " (-) ";
				number *= decimal.MinusOne;
			}
			else if (number == decimal.Zero)
				return prefix + " Zero Only";
			try {
				thePart = System.Math.Truncate(number).ToString();
				// Paise are the first two fraction digits, truncated: 0.567 gives 56, and 0.05
				// gives "5", which ToWords spells as "Five".
				theDecPart = System.Math.Truncate((number - System.Math.Truncate(number)) * 100).ToString();

				if (thePart.Length > 7) {
					// A trace for 123456789: the leading "12" is spelled by a recursive call whose
					// " Only" suffix is removed. That call becomes "Twelve Crore", leaving
					// "3456789". This then becomes "Thirty Four Lac", "Fifty Six Thousand", "Seven
					// Hundred" and "Eighty Nine".
					finalValue = finalValue + AmountInWords(System.Convert.ToDecimal(thePart.Substring(0, thePart.Length - 7)), "").Replace(" Only", "").TrimEnd() + " Crore ";
					thePart = thePart.Substring(thePart.Length - 7, 7);
				}
				if (thePart.Length > 5 && thePart.Length < 8) {
					// The Trim('0') check skips a unit whose digits are all zero, so the remainder
					// of 10000000 adds no Lac or Thousand words.
					if (thePart.Substring(0, thePart.Length - 5).Trim('0') != "")
						finalValue = finalValue + ToWords(thePart.Substring(0, thePart.Length - 5)) + " Lac ";
					thePart = thePart.Substring(thePart.Length - 5, 5);
				}
				if (thePart.Length > 3) {
					if (thePart.Substring(0, thePart.Length - 3).Trim('0') != "")
						finalValue = finalValue + ToWords(thePart.Substring(0, thePart.Length - 3)) + " Thousand ";
					thePart = thePart.Substring(thePart.Length - 3, 3);
				}
				if (thePart.Length > 2) {
					if (System.Convert.ToInt16(thePart.Substring(0, 1)) != 0)
						finalValue = finalValue + ToWords(thePart.Substring(0, 1)) + " Hundred ";
					thePart = thePart.Substring(1, 2);
				}
				finalValue += ToWords(thePart);
				if (theDecPart != "00" && theDecPart != "0" && theDecPart != "0.00") {
					finalValue = finalValue + " And Paise " + ToWords(theDecPart);
				}
				finalValue += " Only";
			}
			catch (Exception) { }
			// If an exception occurs, whatever has been built so far is returned, without " Only".
			return finalValue;
		}

		/// <summary>
		/// Spells a one- or two-digit string. A leading zero is dropped, so "07" becomes "7", and
		/// "0" or "00" gives "". An exception, such as one from empty input, leaves the result
		/// built so far.
		/// </summary>
		private static string ToWords(string input) {
			string returnvalue = "";
			try {
				if (input.Length > 1 && input.Substring(0, 1) == "0")
					input = input.Substring(1, 1);
				if (input.Length > 1 && input.Substring(0, 1) != "1") {
					switch (input.Substring(0, 1)) {
						case "2":
							returnvalue = "Twenty";
							break;
						case "3":
							returnvalue = "Thirty";
							break;
						case "4":
							returnvalue = "Forty";
							break;
						case "5":
							returnvalue = "Fifty";
							break;
						case "6":
							returnvalue = "Sixty";
							break;
						case "7":
							returnvalue = "Seventy";
							break;
						case "8":
							returnvalue = "Eighty";
							break;
						case "9":
							returnvalue = "Ninety";
							break;
					}
				}
				// The space goes between the tens word and the units word, so "45" becomes "Forty
				// Five". For teens this partial value is replaced by the switch below.
				if (input.Length > 1 && input.Substring(input.Length - 1, 1) != "0")
					returnvalue += " ";
				if (input.Length > 1 && input.Substring(0, 1) == "1") {
					switch (input) {
						case "10":
							returnvalue = "Ten";
							break;
						case "11":
							returnvalue = "Eleven";
							break;
						case "12":
							returnvalue = "Twelve";
							break;
						case "13":
							returnvalue = "Thirteen";
							break;
						case "14":
							returnvalue = "Fourteen";
							break;
						case "15":
							returnvalue = "Fifteen";
							break;
						case "16":
							returnvalue = "Sixteen";
							break;
						case "17":
							returnvalue = "Seventeen";
							break;
						case "18":
							returnvalue = "Eighteen";
							break;
						case "19":
							returnvalue = "Nineteen";
							break;
					}
				}
				// The units digit is skipped for teens, because the switch above already holds the
				// full word, for example "Fifteen".
				if (input.Substring(0, 1) != "1" || input.Length == 1) {
					switch (input.Substring(input.Length - 1, 1)) {
						case "1":
							returnvalue += "One";
							break;
						case "2":
							returnvalue += "Two";
							break;
						case "3":
							returnvalue += "Three";
							break;
						case "4":
							returnvalue += "Four";
							break;
						case "5":
							returnvalue += "Five";
							break;
						case "6":
							returnvalue += "Six";
							break;
						case "7":
							returnvalue += "Seven";
							break;
						case "8":
							returnvalue += "Eight";
							break;
						case "9":
							returnvalue += "Nine";
							break;
					}
				}
			}
			catch (Exception) {
			}
			return returnvalue;
		}

	}

}
