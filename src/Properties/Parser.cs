using System.Collections.Generic;
using UnityEngine;

namespace MELROREN.Properties
{
	/// <summary>
	/// Class for parsing values to complex structures which are used in property files.
	/// </summary>
	public class Parser
	{
		/// <summary>
		/// Parses a given text to a set of key-value pairs in an object.
		/// </summary>
		/// <param name="text">Raw text parsed from a property file.</param>
		/// <returns>Dictionary of key-value pairs parsed from the text.</returns>
		public static Dictionary<string, string> ParsePropertyFileFormat(string text)
		{
			var parsed = new Dictionary<string, string>();
			// Only '\n' is split on; a trailing '\r' from CRLF files is removed by the Trim calls
			// below.
			string[] lines = text.Split('\n');
			foreach (string line in lines)
			{
				// skip if comment
				if(line.StartsWith("#"))
				{
					continue;
				}

				// Only the first '=' splits the line, so values may contain '='. Lines without one
				// are ignored, and a repeated key keeps its last value.
				int equalsSignIndex = line.IndexOf('=');
				if(equalsSignIndex >= 0)
				{
					string key = line.Substring(0, equalsSignIndex).Trim();
					string value = line.Substring(equalsSignIndex + 1).Trim();
					parsed[key] = value;
				}
			}
			return parsed;
		}

		/// <summary>
		/// Parse a comma separated text items.
		/// </summary>
		/// <param name="text">The text to parse from.</param>
		/// <returns>A set of strings.</returns>
		public static HashSet<string> ParseSet(string text)
		{
			var parsed = new HashSet<string>();
			// Items are not trimmed, so "a, b" yields "a" and " b"; empty items are kept as an
			// empty string.
			string[] items = text.Split(',');
			foreach (string item in items)
			{
				parsed.Add(item);
			}

			return parsed;
		}

		/// <summary>
		/// Tries to parse a given value into an enum value of a given type.
		/// </summary>
		/// <typeparam name="TEnum">Type of the enum to parse.</typeparam>
		/// <param name="value">Value to convert to an enum.</param>
		/// <param name="result">Reference to an enum value.</param>
		/// <returns>True if parsing succeeded, false otherwise.</returns>
		public static bool EnumParse<TEnum>(string value, out TEnum result) where TEnum: struct, System.IConvertible
		{
			// IsDefined is case-sensitive while Parse below ignores case, so only exact-case names
			// succeed.
			bool succeeded = value == null ? false : System.Enum.IsDefined(typeof(TEnum), value);
			result = succeeded ?
				(TEnum)System.Enum.Parse(typeof(TEnum), value, true) :
				default(TEnum);
			return succeeded;
		}

		/// <summary>
		/// Tries to parse a string into an int array.
		/// </summary>
		/// <param name="text">The string to parse.</param>
		/// <param name="allowEmpty">True to allow parsing empty values to 0.</param>
		/// <returns>An int array from a valid string, nulls and allowed empty values to 0.</returns>
		public static int[,] ParseCSVMatrix (string text, bool allowEmpty = false)
		{
			bool numberParsingFailed = false;
			string[] rows = text.Split('\n');
			// The column count comes from the first row; a longer later row throws
			// IndexOutOfRangeException, and shorter ones leave trailing zeros.
			string[] values = rows[0].Split(',');
			int[,] output = new int[rows.Length, values.Length];

			// The increment sits at the end of the body so the next row's values are split only
			// while rows remain.
			for (int i = 0; i < rows.Length;)
			{
				int j = 0;
				foreach (string value in values)
				{
					if (allowEmpty && string.IsNullOrEmpty(value))
					{
						output[i, j] = 0;
					}
					else if (!int.TryParse(value, out output[i, j]) &&
						!numberParsingFailed)
					{
						Debug.LogError(string.Format("Failed to parse value in csv file; {0} is not a number", value));
						numberParsingFailed = true;
					}
					++j;
				}

				++i;
				if (i < rows.Length)
				{
					values = rows[i].Split(',');
				}
			}

			return output;
		}

		/// <summary>
		/// Tries to parse a string into a string array.
		/// </summary>
		/// <param name="csv">The string to parse.</param>
		/// <param name="allowEmpty">True to allow having empty values in the string array.</param>
		/// <returns>Returns a string array parsed from the string.</returns>
		public static string[] ParseCSV(string csv, bool allowEmpty)
		{
			// With allowEmpty false, ",a,,b," gives {"a","b"}; with true it gives
			// {"","a","","b",""}.
			return csv.Split(new[] { ',' }, allowEmpty ?
				System.StringSplitOptions.None : System.StringSplitOptions.RemoveEmptyEntries);
		}
	}
}
