/*
 * Helpers for numbered names and CSV fields, plus a blocking sleep. IncrementName uses the first
 * DivideNumberedName to split off trailing digits. NumberedNameCompare uses the second
 * DivideNumberedName to find where the trailing number starts, compares the text before it with
 * Compare, and only then compares the numbers. ThreadSleeper blocks the caller until a one-shot
 * timer signals an event.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Text;
using System.Threading;
using System.Timers;
using GARSALIA.Core.Tolerance;
using GARSALIA.Core.Tolerance.Equality;
using RtfPipe.Tokens;
using Timer = System.Timers.Timer;

namespace GARSALIA.Core
{
	public static class StringHelper
	{
		/// <summary>
		/// Adds inc to the trailing number and pads the result to the old digit count, so "Part007"
		/// with inc 1 becomes "Part008" and "0099" becomes "0100". A name without trailing digits
		/// counts as 0, so "Part" becomes "Part1". Null or empty input returns false and leaves
		/// name unchanged.
		/// </summary>
		public static bool IncrementName(ref string name, int inc = 1)
		{
			if (inc == 0) return true;
			long num;
			int max_digit_length;
			string base_name;
			if (!DivideNumberedName(name, out base_name, out num, out max_digit_length)) return false;
			if (max_digit_length < 0)
				max_digit_length = 0;
			num += inc;
			bool overflow = false;
			// A result below zero is clamped to 0 and marked with ".1000", so "A3" with inc -5
			// becomes "A0.1000".
			if (num < 0)
			{
				overflow = true;
				num = 0;
			}
			name = base_name;
			string numStr = num.ToString().PadLeft(max_digit_length, '0');

			name += numStr;
			if (overflow)
			{
				name += ".1000";
			}
			return true;
		}


		/// <summary>
		/// Divides a string into digit and non digits.
		/// </summary>
		/// <param name="inputStr">The input string to parse.</param>
		/// <param name="namebase">The non numeric portion of the input string.</param>
		/// <param name="num">The final numeric portion of the input string.</param>
		/// <param name="digits">The number of digits found at the end of the input string.</param>
		/// <returns>Whether or not the name could be splitted into a non-numeric component and a
		/// dominating numeric component.</returns>
		public static bool DivideNumberedName(string inputStr, out string namebase, out long num, out int digits)
		{
			namebase = null;
			num = 0;
			digits = 0;
			if (String.IsNullOrEmpty(inputStr))
			{
				return false;
			}

			// where the nondigits stop.
			int nondigit_basenamelen = 0;
			int inputStrLen = inputStr.Length;

			// If every character is a digit the loop never breaks, so the whole string is parsed
			// as the number and the base is empty.
			digits = inputStrLen;
			for (int i = 0; i < inputStrLen; i++)
			{
				char c = inputStr[inputStrLen - i - 1];
				if (!Char.IsDigit(c))
				{
					digits = i;
					nondigit_basenamelen = inputStrLen - i;
					break;
				}
			}
			int numStrLen = inputStr.Length - nondigit_basenamelen;
			if (numStrLen > 0)
			{
				string numStr = inputStr.Substring(nondigit_basenamelen, numStrLen);
				num = Int64.Parse(numStr);
			}
			namebase = inputStr.Substring(0, nondigit_basenamelen);
			return true;
		}
		/// <summary>
		/// Finds the trailing number of the string. nonDigitLocation receives the index of the last character
		/// before it (-1 if there is none) and endNumber its value.
		/// </summary>
		public static bool DivideNumberedName(string inputString, out int nonDigitLocation, out double endNumber)
		{
			bool ret = false;
			nonDigitLocation = -1;
			endNumber = 0;

			// Drops one leading character at a time until the rest passes IsValidNumString,
			// counting the drops in nonDigitLocation. A leading '-' or '.' is also dropped and
			// counted, so "Pt-12" gives 2 and 12, and "A.5" gives 1 and 5. Without a trailing
			// number endNumber stays 0.
			if (!String.IsNullOrWhiteSpace(inputString))
			{
				string workStr = inputString;
				while (!String.IsNullOrWhiteSpace(workStr))
				{
					if (IsValidNumString(workStr))
					{
						if (workStr.IndexOf("-") == 0)
						{
							nonDigitLocation++;
							if (workStr.Length > 1)
							{
								workStr = workStr.Substring(1);
							}
							else
							{
								break;
							}
						}

						if (workStr.IndexOf(".") == 0)
						{
							nonDigitLocation++;
							if (workStr.Length > 1)
							{
								workStr = workStr.Substring(1);
							}
							else
							{
								break;
							}
						}

						endNumber = Double.Parse(workStr);
						break;
					}
					else
					{
						nonDigitLocation++;
					}
					workStr = workStr.Substring(1);
				}
				ret = true;
			}
			return ret;
		}
		/// <summary>
		/// Allows digits, at most one '.', and '-' only at index 0, so "-1.5" passes but "1-5"
		/// fails; an empty string passes.
		/// </summary>
		public static bool IsValidNumString(string s)
		{
			bool decmark = false;
			for (int i = 0; i < s.Length; i++)
			{

				char c = s[i];
				if (Char.IsDigit(c))
				{

				}
				else if (c == '.')
				{
					if (decmark == true)
					{
						return false;
					}
					decmark = true;
				}
				else if (c == '-')
				{
					if (i != 0)
					{
						return false;
					}
				}
				else
				{
					return false;
				}
			}
			return true;
		}
		/// <summary>
		/// Compares a[0..aoffset] with b[0..boffset], both bounds inclusive, skipping spaces; the
		/// first differing lowercased character decides -100 or 100. A side that still has
		/// non-space characters when the other runs out is greater.
		/// </summary>
		public static int Compare(string a, int aoffset, string b, int boffset)
		{
			bool a_stop = true, b_stop = true;
			int i = 0, j = 0;
			while (a_stop)
			{
				a_stop = b_stop = false;
				for (; i <= aoffset; i++)
				{
					if (a[i] != ' ')
					{
						a_stop = true;
						break;
					}
				}
				for (; j <= boffset; j++)
				{
					if (b[j] != ' ')
					{
						b_stop = true;
						break;
					}
				}
				if (a_stop && b_stop)
				{
					var a_comp = a.Substring(i, 1).ToLower();
					var b_comp = b.Substring(j, 1).ToLower();
					int a_v = a_comp[0] - (int)'0';
					int b_v = b_comp[0] - (int)'0';
					if (a_v != b_v)
					{
						return a_v < b_v ? -100 : 100;
					}
					i++;
					j++;
				}
				else
				{
					if (a_stop) return 100;
					if (b_stop) return -100;
				}
			}
			return 0;
		}
		/// <summary>
		/// Returns -5 for null or whitespace input. For "Item 2" and "Item 10" both offsets are 4
		/// and the prefixes match, so 2 &lt; 10 gives -1. A bare number sorts before a prefixed
		/// name.
		/// </summary>
		public static int NumberedNameCompare(string a, string b)
		{
			double end_a, end_b;
			int num_offset_a, num_offset_b;
			if (!DivideNumberedName(a, out num_offset_a, out end_a))
				return -5;
			if (!DivideNumberedName(b, out num_offset_b, out end_b))
				return -5;
			if (num_offset_a != -1 && num_offset_b != -1)
			{
				int res;
				if ((res = Compare(a, num_offset_a, b, num_offset_b)) != 0)
				{
					return res;
				}
			}
			else
			{
				if (num_offset_a != -1 || num_offset_b != -1)
				{
					if (num_offset_a == -1)
						return -1;
					return 1;
				}
			}
			if (end_a > end_b)
			{
				return 1;
			}
			else if (end_a < end_b)
			{
				return -1;
			}
			else
			{
				return 0;
			}
		}

		/// <summary>
		/// Doubles quotes and wraps only when a comma or quote is present, so a"b becomes "a""b".
		/// </summary>
		public static string GetAsCSV(string rawName)
		{
			var sb = new StringBuilder(rawName);
			sb.Replace("\"", "\"\"");
			string working = sb.ToString();
			if (working.IndexOf(',') >= 0 || working.IndexOf('"') >= 0)
				working = "\"" + working + "\"";
			return working;
		}

		public static void GetFromCSV(ref string working)
		{
			if (working.Length >= 2 && working[0] == '"' && working[working.Length - 1] == '"')
				working = working.Substring(1, working.Length - 2).Replace("\"\"", "\"");
		}
	}

	/// <summary>
	/// Sleep starts a one-shot timer whose Elapsed handler sets the event the caller waits on.
	/// System.Timers.Timer throws ArgumentException for an interval of zero or less.
	/// </summary>
	public class ThreadSleeper
	{
		AutoResetEvent _waiter = new AutoResetEvent(false);
		Timer _timer = new Timer();

		public ThreadSleeper()
		{
			_timer.Elapsed += (sender, args) => _waiter.Set();
		}

		public void Sleep(int ms)
		{
			_timer.Interval = ms;
			_timer.AutoReset = false;
			_timer.Start();
			_waiter.WaitOne();
		}
	}
}
