using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;

namespace GARSALIA.Core
{
	public static class DebuggingTools
	{
		public static string FormatObSet(this IEnumerable<object> obs)
		{
			if (obs == null)
				return "<null>";
			if (!obs.Any())
				return "<empty set>";
			var countsByType = new Dictionary<Type, int>();
			var nullCount = 0;
			foreach (var ob in obs)
			{
				if (ob == null)
				{
					nullCount++;
					continue;
				}

				var t = ob.GetType();
				var count = 0;
				countsByType.TryGetValue(t, out count);
				count++;
				countsByType[t] = count;
			}

			var sb = new StringBuilder();
			sb.Append("{");
			if (nullCount > 0)
			{
				sb.Append(" null");
				if (nullCount > 1)
					sb.Append("(").Append(nullCount.ToString()).Append(")");
			}

			foreach (var kvp in countsByType)
			{
				sb.Append(" ").Append(kvp.Key.Name);
				if (kvp.Value > 1)
					sb.Append("(").Append(kvp.Value.ToString()).Append(")");
			}

			sb.Append(" }");

			return sb.ToString();
		}

		public static string WhoCalledMe()
		{
			return GetCleanCallStack(3, 1);
		}

		public static string CurrentMethodName()
		{
			return GetCleanCallStack(2, 1);
		}

		/// <summary>
		/// Returns a call stack, constructed like this:
		///    "<namespace>.<classname>.<method>, <namespace2>.<classname2>.<method2>, ..."
		///   i.e. each method constructed like this:  "<namespace>.<classname>.<method>"
		/// </summary>
		/// <remarks>
		/// Example, suppose we call this from: Main->A->B. Suppose we call with numframestoignore=1, max frames=4.
		/// This function should return: "B, A, Main" (innermost first). 
		/// Note that the first frame is this function itself, so numFramesToIgnore=1 leaves it out
		/// </remarks>
		public static string GetCleanCallStack(int numFramesToIgnore = 0, int maxNumFramesToReport = 0, IList<string> excludeFilterRegEx = null)
		{
			var sb = new StringBuilder();

			List<Regex> excludeFilters = null;
			if (excludeFilterRegEx != null)
			{
				excludeFilters = new List<Regex>();
				foreach (var excludeFilteStr in excludeFilterRegEx)
				{
					excludeFilters.Add(new Regex(excludeFilteStr));
				}
			}

			var frames = new StackTrace().GetFrames();
			var framesReported = 0;
			foreach (var frame in frames)
			{
				if (numFramesToIgnore > 0)
				{
					numFramesToIgnore--;
					continue;
				}

				var name = FormatMethod(frame?.GetMethod());
				if (excludeFilters != null)
				{
					var skip = false;
					foreach (var excludeFilter in excludeFilters)
					{
						if (excludeFilter.Match(name)?.Success == true)
						{
							skip = true;
							break;
						}
					}

					if (skip)
						continue;
				}

				if (sb.Length > 0)
					sb.Append(", ");
				sb.Append(name);
				framesReported++;
				if ((maxNumFramesToReport > 0) && (framesReported >= maxNumFramesToReport))
					break;
			}

			return sb.ToString();
		}

		public static string FormatMethod(MethodBase method)
		{
			if (method == null)
				return "null";
			var name = new StringBuilder();
			var type = method.DeclaringType;
			if (type != null)
			{
				name.Append(type.Namespace);
				name.Append(".");
				name.Append(type.Name);
				name.Append(".");
			}

			if (method.Name != null)
				name.Append(method.Name);
			else
				name.Append("null");
			return name.ToString();
		}


		// Allows us to get a value override from pretty much anywhere in the code. Intended as a diagnosic/debuggin tool.
		// Effectively, this function loads a file off the desktop called "valueoverrides.txt".
		// The file is assumed to be a set of lines of the form:
		//     <varname>=<value>
		// Each time this file is written, this function "forgets" all the name/value pairs it had previously known about and
		// loads a new set. A timestamp of the file is used to make sure the name/value pairs are always up to date (this means you can modify
		// the file on the fly while a program is running)
		private static DateTime? _valueOverridesFileLastWriteTime = null;
		private static Dictionary<string, double> _valueOverrides = new Dictionary<string, double>();

		public static void GetOverridableValue(string name, double defaultValue, out double value)
		{
			value = defaultValue;
			try
			{
				var fileName = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Desktop), "valueoverrides.txt");
				if (File.Exists(fileName))
				{
					var needToLoadFile = false;
					var fileTimestamp = new FileInfo(fileName).LastWriteTime;
					if (!_valueOverridesFileLastWriteTime.HasValue || (fileTimestamp > _valueOverridesFileLastWriteTime))
					{
						needToLoadFile = true;
						_valueOverridesFileLastWriteTime = fileTimestamp;
					}

					if (needToLoadFile)
					{
						_valueOverrides = new Dictionary<string, double>();
						using (var sr = new StreamReader(fileName))
						{
							string s;
							while ((s=sr.ReadLine()?.Trim()) != null)
							{
								if (s.StartsWith("//"))
									continue;
								var m = _reValueOverride.Match(s);
								if (m.Success && m.Groups.Count == 3)
								{
									var sVarname = m.Groups[1].Value;
									string sVal = m.Groups[2].Value;
									double dblVal;
									if (double.TryParse(sVal, out dblVal))
									{
										_valueOverrides[sVarname] = dblVal;
									}
								}
							}
						}
					}

					if (_valueOverrides.TryGetValue(name, out var ov))
					{
						value = ov;
					}
				}
			}
			catch (Exception)
			{
				// the file is read again on the next call
				_valueOverridesFileLastWriteTime = null;
			}
		}

		private static Regex _reValueOverride = new Regex(@"^\s*(\S+)\s*=\s*(\S+)\s*$");

		// Log any string you'd like to this file. This is great for just quick and dirty debugging, assuming don't want to or can't
		// hook it up to a real logging implement/interface.
		public static void QuickLogToFile(string s, bool includeMethodNameInFileName = true, string customSuffix = null, bool includeDateTimeStamp = false)
		{
			if (!s.HasElements())
				s = "";
			var directory = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Sample Vendor", "Inspire");
			if (!Directory.Exists(directory))
				Directory.CreateDirectory(directory);
			var suffix = "";
			if (includeMethodNameInFileName)
			{
				suffix += "-" + WhoCalledMe();
			}

			if (customSuffix.HasElements())
			{
				suffix += "-" + customSuffix;
			}

			if (suffix.HasElements())
			{
				var invalidChars = Path.GetInvalidFileNameChars();
				var newName = String.Join("_", suffix.Split(invalidChars, StringSplitOptions.RemoveEmptyEntries)).TrimEnd('.');
				suffix = newName;
			}

			var fileName = Path.Combine(directory, "quicklog" + suffix + ".txt");

			if (includeDateTimeStamp)
				s = DateTime.Now.ToString("yyyy.MM.dd @ HH:mm:ss - ") + s;

			File.AppendAllLines(fileName, s.Yield());
		}

		public static bool GetDoubleParamFromFile(string paramName, out double result)
		{
			result = 0;

			if (paramName == null)
				paramName = "";
			var directory = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Sample Vendor", "Inspire");
			if (!Directory.Exists(directory))
				Directory.CreateDirectory(directory);
			var suffix = "";
			if (paramName.HasElements())
				suffix = "-" + paramName;
			var fileName = Path.Combine(directory, "doubleparam" + suffix + ".txt");

			if (!File.Exists(fileName))
				return false;

			var lines = File.ReadAllLines(fileName);
			if (!lines.HasElements())
				return false;

			var val = lines[0];
			if (!val.HasElements())
				return false;

			double dblVal;
			if (!double.TryParse(val, out dblVal))
				return false;

			result = dblVal;
			return true;
		}

		public static void CreateUniqueDebugOutputFolder(string baseName, string uniqueName, out string debugFolderPath)
		{
			debugFolderPath = "debugFolderName";
			try
			{
				baseName = baseName?.Trim() ?? "";
				uniqueName = uniqueName?.Trim() ?? "";
				if (string.IsNullOrEmpty(baseName))
					baseName = "baseName";
				if (string.IsNullOrEmpty(uniqueName))
					uniqueName = "uniqueName";
				var invalids = Regex.Escape(new string(Path.GetInvalidFileNameChars()));
				var pattern = $@"([{invalids}]*\.+$)|([{invalids}]+)";
				baseName = Regex.Replace(baseName, pattern, "_");
				uniqueName = Regex.Replace(uniqueName, pattern, "_");
				var directory = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Sample Vendor", "Inspire");
				if (!Directory.Exists(directory))
					Directory.CreateDirectory(directory);
				var currentIndex = -1;
				var regex = new Regex(".*" + Regex.Escape(baseName) + @" - ([0-9]+) - .*$");
				foreach (var currentFolder in Directory.EnumerateDirectories(directory))
				{
					var match = regex.Match(currentFolder);
					if (match?.Success == true)
					{
						if (match.Groups.Count == 2)
						{
							if (int.TryParse(match.Groups[1].Value, out var numberPart))
							{
								currentIndex = Math.Max(currentIndex, numberPart);
							}
						}
					}
				}

				currentIndex++;
				debugFolderPath = Path.Combine(directory, $"{baseName} - {currentIndex:D4} - {uniqueName}");
				if (Directory.Exists(debugFolderPath))
					Directory.Delete(debugFolderPath, true);
				Directory.CreateDirectory(debugFolderPath);
			}
			catch
			{
				// uh-oh, just gotta be a little loose ...
			}
		}
	}
}
