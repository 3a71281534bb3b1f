using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace AboutPlugin.Parsing
{
	/// <summary>
	/// The text of a file for the full-text field: text files are read (the encoding of their byte
	/// order mark, else UTF-8, else Shift_JIS when the bytes are not valid UTF-8); other files give
	/// no text.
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
			byte[] bytes = File.ReadAllBytes(path);
			try
			{
				using (var reader = new StreamReader(new MemoryStream(bytes), new UTF8Encoding(false, true)))
				{
					return reader.ReadToEnd();
				}
			}
			catch (DecoderFallbackException)
			{
				return Encoding.GetEncoding("shift_jis").GetString(bytes);
			}
		}
	}
}
