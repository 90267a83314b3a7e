// The start: what Unity did. Builds the first scene and runs the frame loop in real time until
// Application.Quit, or for the number of frames given on the command line.
using System.Threading;
using UnityEngine;

public static class Program
{
	public static void Main(string[] args)
	{
		int frames = args.Length > 0 ? int.Parse(args[0]) : int.MaxValue;
		Scenes.Boot();
		for (int i = 0; i < frames && !PlayerLoop.Quit; i++)
		{
			PlayerLoop.RunFrame();
			Thread.Sleep((int)(PlayerLoop.Step * 1000));
		}
		if (!PlayerLoop.Quit)
			PlayerLoop.Broadcast("OnApplicationQuit");
	}
}
