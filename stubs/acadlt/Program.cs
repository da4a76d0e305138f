/*
 * Stand-in for the CAD program acadlt.exe, which is a host not rebuilt here. Given /b <script>, it
 * appends to acadlt.log in its current folder the script's path, then each command of the script
 * as it would run it.
 */
using System;
using System.IO;

namespace acadlt
{
	static class Program
	{
		static void Main(string[] args)
		{
			int _b = Array.IndexOf(args, "/b");
			if (_b < 0 || _b + 1 >= args.Length)
				return;
			using (var _log = new StreamWriter("acadlt.log", true))
			{
				_log.WriteLine("script " + args[_b + 1]);
				foreach (string _command in File.ReadAllLines(args[_b + 1]))
				{
					_log.WriteLine("command " + _command);
				}
			}
		}
	}
}
