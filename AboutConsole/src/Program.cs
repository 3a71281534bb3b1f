/*
 * Builds an IndexCreator from the command-line arguments, starts it, then waits for console input.
 */
using System;
using System.Xml.Serialization;
using AboutPlugin;

namespace AboutConsole
{
	class Program
	{
		static void Main(string[] args)
		{
			var indexCreator = new IndexCreator(args);
			indexCreator.Run();
			Console.ReadLine();
			Console.ReadLine();
		}
	}
}
