/*
 * Reports managed heap megabytes after forcing a garbage collection.
 */
using System;


internal class CMemory
{
	internal static float GetUsedMemory ()
	{
		return GC.GetTotalMemory(true) / 1048576.0f;
	}
}
