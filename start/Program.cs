// The start: sets the game's folders, builds the main-menu scene and runs the engine stand-in's loop on typed commands.
using System;
using System.Globalization;
using System.IO;
using UnityEngine;
using UnityEngine.StandIn;

static class Program
{
	const string Usage = "usage: Start [--home DIR] [--data DIR] [--script FILE]";

	// Runs until "quit", the game's own quit, or the end of the commands (which quits too).
	static int Main(string[] args)
	{
		string home = Environment.GetEnvironmentVariable("DUNGEON_HOME");
		string data = Environment.GetEnvironmentVariable("DUNGEON_DATA");
		string script = null;
		for (int i = 0; i < args.Length; i++)
		{
			// Every option takes a value, so an option in last place (for example "--home" alone)
			// fails with exit code 2 before anything is set.
			if (i + 1 >= args.Length) { Console.Error.WriteLine(Usage); return 2; }
			switch (args[i])
			{
				case "--home": home = args[++i]; break;
				case "--data": data = args[++i]; break;
				case "--script": script = args[++i]; break;
				default: Console.Error.WriteLine(Usage); return 2;
			}
		}
		// Search order for the data folder: --data, then DUNGEON_DATA, then a search upward from
		// the program's folder, then one from the current directory.
		data = data ?? FindData(AppContext.BaseDirectory) ?? FindData(Directory.GetCurrentDirectory());
		if (data == null) { Console.Error.WriteLine("no data folder: give --data DIR"); return 2; }
		// Without --home or DUNGEON_HOME the current directory becomes the base path. It is
		// created at once so that later writes under it have a folder.
		CTooFile.m_BasePath = Path.GetFullPath(home ?? Directory.GetCurrentDirectory());
		CTooFile.m_DataPath = Path.GetFullPath(data);
		Directory.CreateDirectory(CTooFile.m_BasePath);

		Scenes.Register();
		// Between frames the load happens at once, and the first Frame runs the menu scene's Start
		// calls before any command is read.
		Host.LoadScene(Scenes.Menu);
		Host.Frame();
		using (TextReader commands = script != null ? new StreamReader(script) : Console.In)
		{
			string line;
			// The quit flag is checked before each read, so lines after a quit are never read.
			while (!Host.Quitting && (line = commands.ReadLine()) != null)
				if (!Execute(line.Trim())) Console.Error.WriteLine("? " + line);
		}
		// Running out of commands still goes through Application.Quit, so scripts get
		// OnApplicationQuit.
		if (!Host.Quitting) Application.Quit();
		return 0;
	}

	// The data folder shipped with the code: data/ beside the program or in a folder above it.
	static string FindData(string from)
	{
		// From /x/bin this checks /x/bin/data/Ini, then /x/data/Ini, and so on up to the root. It
		// returns the data folder, not Ini.
		for (DirectoryInfo dir = new DirectoryInfo(from); dir != null; dir = dir.Parent)
			if (Directory.Exists(Path.Combine(dir.FullName, "data", "Ini"))) return Path.Combine(dir.FullName, "data");
		return null;
	}

	// One command; false if it is not understood. Input takes effect in the frame that follows it.
	static bool Execute(string line)
	{
		// Blank lines and lines starting with '#' count as understood.
		if (line.Length == 0 || line[0] == '#') return true;
		string[] w = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
		KeyCode key;
		float x, y;
		int n;
		switch (w[0])
		{
			// Press and release land in separate frames, so the game sees the key down for exactly
			// one frame.
			case "key":
				if (w.Length != 2 || !Enum.TryParse(w[1], true, out key)) return false;
				HostInput.KeyDown(key);
				Host.Frame();
				HostInput.KeyUp(key);
				Host.Frame();
				return true;
			case "down":
			case "up":
				if (w.Length != 2 || !Enum.TryParse(w[1], true, out key)) return false;
				if (w[0] == "down") HostInput.KeyDown(key);
				else HostInput.KeyUp(key);
				Host.Frame();
				return true;
			case "move":
				if (w.Length != 3 || !Number(w[1], out x) || !Number(w[2], out y)) return false;
				HostInput.MouseMove(x, y);
				Host.Frame();
				return true;
			case "click":
				n = 0;
				if (w.Length < 3 || w.Length > 4 || !Number(w[1], out x) || !Number(w[2], out y)
					|| (w.Length == 4 && !int.TryParse(w[3], out n))) return false;
				HostInput.MouseMove(x, y);
				HostInput.MouseDown(n);
				Host.Frame();
				HostInput.MouseUp(n);
				Host.Frame();
				return true;
			case "type":
				// The text is everything after "type" and its one separator, inner spacing kept.
				if (line.Length < 6) return false;
				HostInput.TypeText(line.Substring(5));
				Host.Frame();
				return true;
			case "wait":
				if (w.Length != 2 || !int.TryParse(w[1], out n)) return false;
				Host.RunFrames(n);
				return true;
			case "screen":
				Console.Out.Write(HostInput.FormatLastFrame());
				Console.Out.Flush();
				return true;
			case "quit":
				Application.Quit();
				return true;
		}
		return false;
	}

	static bool Number(string s, out float v)
	{
		// Invariant culture, so "1.5" parses the same under any locale.
		return float.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out v);
	}
}
