// Stand-in for Frontend.exe, the program that the legacy link launcher starts: it prints the
// arguments it was given, one a line.
using System;

namespace Frontend
{
	class Program
	{
		static void Main(string[] args)
		{
			Console.WriteLine("Frontend started with " + args.Length + " argument(s)");
			foreach(string arg in args)
				Console.WriteLine(arg);
		}
	}
}
