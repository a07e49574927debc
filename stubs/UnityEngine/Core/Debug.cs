// Stand-in for Unity's Debug (the engine is the game's host, not rebuilt here): messages to the console, errors to the error stream.
using System;

namespace UnityEngine
{
	public sealed class Debug
	{
		Debug() { }

		public static void Log(object message) { Console.Out.WriteLine(message ?? "Null"); }

		public static void LogWarning(object message) { Console.Out.WriteLine("Warning: " + (message ?? "Null")); }

		public static void LogError(object message) { Console.Error.WriteLine("Error: " + (message ?? "Null")); }

		// An exception thrown by a script message or coroutine: logged, and the loop goes on.
		internal static void LogExceptionInternal(Exception e) { Console.Error.WriteLine(e); }
	}
}
