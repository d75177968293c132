// The player: `dotnet run --project player -- tournament|singleplayer|versus|tower`, then commands on
// standard input, one a line: tap PATH, swipe PATH DX DY (a drag by DX, DY from the object), key NAME (a KeyCode:
// Escape is the back key, arrows and JoystickButton14 the TV remote's), add TYPE (a component on a new root object),
// pause SECONDS (the app in the background that long), wait SECONDS, show, quit. Debug.Log goes to standard error.
// The game's Application.Quit ends the player too.
using System;
using System.Globalization;
using UnityEngine;

namespace Player
{
	public static class Program
	{
		public static int Main(string[] args)
		{
			if (args.Length != 1 || Array.IndexOf(Scene.Flavours, args[0]) < 0)
			{
				Console.Error.WriteLine("usage: player " + string.Join("|", Scene.Flavours));
				return 2;
			}
			Scene.Build(args[0]);
			string line;
			while ((line = Console.ReadLine()) != null)
			{
				line = line.Trim();
				if (line.Length == 0) continue;
				int space = line.IndexOf(' ');
				string command = space < 0 ? line : line.Substring(0, space);
				string argument = space < 0 ? "" : line.Substring(space + 1).Trim();
				switch (command)
				{
					case "tap":
						if (!Scene.Tap(argument)) Console.WriteLine("no active object " + argument);
						break;
					case "swipe":
						var parts = argument.Split(' ');
						float dx, dy;
						if (parts.Length < 3 || !float.TryParse(parts[parts.Length - 2], NumberStyles.Float, CultureInfo.InvariantCulture, out dx)
							|| !float.TryParse(parts[parts.Length - 1], NumberStyles.Float, CultureInfo.InvariantCulture, out dy)) Console.WriteLine("swipe PATH DX DY");
						else
						{
							string path = string.Join(" ", parts, 0, parts.Length - 2);
							if (!Scene.Swipe(path, dx, dy)) Console.WriteLine("no active object " + path);
						}
						break;
					case "key":
						if (!Scene.Key(argument)) Console.WriteLine("no key " + argument + " (a KeyCode name: Escape, RightArrow, Return...)");
						break;
					case "add":
						if (!Scene.Add(argument)) Console.WriteLine("no component type " + argument);
						break;
					case "pause":
						float away;
						if (!float.TryParse(argument, NumberStyles.Float, CultureInfo.InvariantCulture, out away) || away < 0) Console.WriteLine("pause SECONDS");
						else Scene.Pause(away);
						break;
					case "wait":
						float seconds;
						if (!float.TryParse(argument, NumberStyles.Float, CultureInfo.InvariantCulture, out seconds)) Console.WriteLine("wait SECONDS");
						else Engine.Run(seconds);
						break;
					case "show":
						Console.Write(Scene.Show());
						break;
					case "quit":
						return 0;
					default:
						Console.WriteLine("commands: tap PATH, swipe PATH DX DY, key NAME, add TYPE, pause SECONDS, wait SECONDS, show, quit");
						break;
				}
				Console.Out.Flush();
				if (Application.QuitRequested) return 0; // Application.Quit: the app ends after its frame, as at quit
			}
			return 0;
		}
	}
}
