using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using Xunit;

// The start (Start.dll) as its user runs it, in a process of its own on a home folder and the shipped data, with typed
// commands: it must end well and with no exception; what it printed (console and log) comes back a line each.
static class StartProcess
{
	internal static string DataFolder([CallerFilePath] string here = "")
	{
		return Path.GetFullPath(Path.Combine(Path.GetDirectoryName(here), "..", "data"));
	}

	internal static string[] Run(string home, string commands)
	{
		var start = new ProcessStartInfo("dotnet") { RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true };
		foreach (string a in new[] { Path.Combine(AppContext.BaseDirectory, "Start.dll"), "--home", home, "--data", DataFolder() })
			start.ArgumentList.Add(a);
		using (Process p = Process.Start(start))
		{
			p.StandardInput.Write(commands);
			p.StandardInput.Close();
			var errors = p.StandardError.ReadToEndAsync();
			string printed = p.StandardOutput.ReadToEnd();
			Assert.True(p.WaitForExit(60000));
			Assert.Equal(0, p.ExitCode);
			Assert.DoesNotContain("Exception", errors.Result + printed);
			return (printed + errors.Result).Split('\n').Select(l => l.TrimEnd('\r')).ToArray();
		}
	}
}
