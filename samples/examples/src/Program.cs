/*
 * Dispatches on the first argument to the aggregation or mail-alert example, passing the folder as
 * an absolute path; anything else prints usage and returns 1.
 */
using System;
using System.IO;
using System.Linq;

namespace AboutExamples
{
	class Program
	{
		static int Main(string[] args)
		{
			if (args.Length >= 3 && args[0] == "aggregation")
			{
				AggregationExample.Run(Path.GetFullPath(args[1]), args[2]);
				return 0;
			}
			if (args.Length >= 3 && args[0] == "mailalert")
			{
				// Every argument after the folder is a key; the length check ensures at least one.
				MailAlertExample.Run(Path.GetFullPath(args[1]), args.Skip(2).ToList());
				return 0;
			}
			Console.WriteLine("AboutExamples.exe aggregation <plug-in folder> <worker> | mailalert <command folder> <key> ...");
			return 1;
		}
	}
}
