// The start of the stand-in for Visual Studio, which cannot run here: loads the add-in, runs the commands
// read from standard input, one a line, and unloads the add-in at the end of input.
using System;

namespace VisualStudio
{
	static class Program
	{
		[STAThread]
		static void Main()
		{
			Host	host	=	new Host(Console.Out);
			host.Load();
			string	line;
			while(null != (line = Console.ReadLine()))
				host.Run(line);
			host.Unload();
		}
	}
}
