// The start: the engine's part of the host. Loads scene_Launch, then reads one command a line from
// standard input and prints the screen after each; progress is kept in penguapp1.prefs.
using System;

public static class Program
{
	public static void Main()
	{
		Host.realTime = true;
		Host.Start("penguapp1.prefs", "scene_Launch");
		Console.Write(Host.Screen());
		string line;
		while ((line = Console.ReadLine()) != null)
		{
			Console.WriteLine("> " + line);
			bool goOn = Host.Run(line);
			Console.Write(Host.Screen());
			if (!goOn) return;
		}
		Host.Run("quit");
	}
}
