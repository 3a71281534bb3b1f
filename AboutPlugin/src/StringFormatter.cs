using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text.RegularExpressions;

namespace AboutPlugin
{
	/// <summary>
	/// Formats a field value with a FormatInfo list. A FormatInfo whose Type names a loaded text
	/// converter hands the value to it; otherwise Old (a regular expression) is replaced by New.
	/// Once a step matched, only the steps with Match="always" run. Type "Date" writes a date
	/// value in the SubType format. An empty result gives the default value.
	/// </summary>
	public static class StringFormatter
	{
		private static readonly Dictionary<string, ITextConverter> s_converters = new Dictionary<string, ITextConverter>();

		public static Dictionary<string, ITextConverter> Converters
		{
			get { return s_converters; }
		}

		/// <summary>
		/// Creates the converter of module, loads it and registers it under module.Key (or Name).
		/// </summary>
		public static ITextConverter LoadConverter(PluginModule module, IAboutConfigManager configManager, IAboutIndexManager indexManager)
		{
			var converter = (ITextConverter)configManager.CreateModuleInstance(module);
			converter.LoadPlugin(module, configManager, indexManager);
			lock (s_converters)
			{
				s_converters[module.Key ?? module.Name] = converter;
			}
			return converter;
		}

		public static string Format(string type, string subType, string text, List<FormatInfo> formats, string defaultValue)
		{
			return Format(null, type, subType, text, formats, defaultValue);
		}

		public static string Format(IAboutDocument doc, string type, string subType, string text, List<FormatInfo> formats, string defaultValue)
		{
			bool match = false;
			if (formats != null)
			{
				foreach (FormatInfo fi in formats)
				{
					if (match && string.Compare(fi.Match, "always", true) != 0)
					{
						continue;
					}
					ITextConverter converter = fi.Converter;
					if (converter == null && fi.Type != null)
					{
						lock (s_converters)
						{
							s_converters.TryGetValue(fi.Type, out converter);
						}
					}
					if (converter != null)
					{
						converter.ConvertText(doc, type, subType, fi, ref text, ref match);
					}
					else if (!string.IsNullOrEmpty(fi.Old) && text != null && Regex.IsMatch(text, fi.Old))
					{
						text = Regex.Replace(text, fi.Old, fi.New ?? "");
						match = true;
					}
				}
			}
			DateTime date;
			if (string.Compare(type, "Date", true) == 0 && !string.IsNullOrEmpty(subType) && DateTime.TryParse(text, out date))
			{
				text = date.ToString(subType, CultureInfo.InvariantCulture);
			}
			return string.IsNullOrEmpty(text) ? defaultValue : text;
		}
	}
}
