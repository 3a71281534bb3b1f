// Stand-in for the outside aggregation engine AboutAccel (AggregationAccelerator.Select), which can't be had here.
// A plain engine: its index is a folder of tab-separated tables (<indexPath>/<table>.tsv, first line = column names);
// a query "a, b from table" returns those columns of every row; with sum(x) or count(*) among the items the rows are
// grouped by the plain columns. Values come back as strings (sums and counts as double and int).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace AboutAccel
{
	public static class AggregationAccelerator
	{
		public static object[,] Select(string query, string indexPath)
		{
			Match m = Regex.Match(query ?? string.Empty, @"^\s*(?<items>.*?)\s+from\s+(?<table>\S+)\s*$", RegexOptions.IgnoreCase);
			if (!m.Success)
				throw new ArgumentException("query must be \"<items> from <table>\": " + query);

			string[] lines = File.ReadAllLines(Path.Combine(indexPath, m.Groups["table"].Value + ".tsv"));
			List<string> columns = lines[0].Split('\t').ToList();
			List<string[]> rows = lines.Skip(1).Where(l => l.Length > 0).Select(l => l.Split('\t')).ToList();
			string[] items = m.Groups["items"].Value.Split(',').Select(s => s.Trim()).ToArray();

			Func<string[], string, string> get = (row, name) =>
			{
				int i = columns.IndexOf(name);
				if (i < 0) throw new ArgumentException("no column " + name);
				return i < row.Length ? row[i] : string.Empty;
			};
			Func<string, Match> aggregate = item => Regex.Match(item, @"^(?<f>sum|count)\((?<c>[^)]*)\)$", RegexOptions.IgnoreCase);
			string[] keys = items.Where(i => !aggregate(i).Success).ToArray();
			bool grouped = keys.Length < items.Length;

			List<List<string[]>> groups = grouped
				? rows.GroupBy(r => string.Join("\t", keys.Select(k => get(r, k)))).Select(g => g.ToList()).ToList()
				: rows.Select(r => new List<string[]> { r }).ToList();

			object[,] result = new object[groups.Count, items.Length];
			for (int g = 0; g < groups.Count; g++)
			{
				for (int j = 0; j < items.Length; j++)
				{
					Match a = aggregate(items[j]);
					if (!a.Success)
						result[g, j] = get(groups[g][0], items[j]);
					else if (a.Groups["f"].Value.ToLowerInvariant() == "count")
						result[g, j] = groups[g].Count;
					else
						result[g, j] = groups[g].Sum(r => double.Parse(get(r, a.Groups["c"].Value.Trim())));
				}
			}
			return result;
		}
	}
}
