/*
 * Thin wrapper over System.Diagnostics.Stopwatch reporting elapsed time in fractional
 * milliseconds.
 */
using System.Diagnostics;

class CStopwatch
{
	Stopwatch stopwatch = new Stopwatch();

	internal void Start()
	{
		stopwatch.Start();
	}

	internal void Reset()
	{
		stopwatch.Reset();
	}

	internal void Stop()
	{
		stopwatch.Stop();
	}

	internal double GetElapsedMs()
	{
		return stopwatch.Elapsed.TotalMilliseconds;
	}
};
