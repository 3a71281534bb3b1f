using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace AboutPlugin.Parsing
{
	/// <summary>
	/// The text of a file for the full-text field: text files are read (UTF-8, or the encoding of
	/// their byte order mark); other files give no text.
	/// </summary>
	public static class DocumentFilter
	{
		private static readonly List<string> TextExtensions = new List<string> {
			".txt", ".csv", ".tsv", ".xml", ".htm", ".html", ".log", ".json", ".md", ".ini",
		};

		public static string Parse(string path)
		{
			if (!TextExtensions.Contains(Path.GetExtension(path).ToLowerInvariant()))
			{
				return "";
			}
			return File.ReadAllText(path, Encoding.UTF8);
		}
	}
}
