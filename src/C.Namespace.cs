using System;

namespace C
{
	// Result of a click on a switch; the lowest value is the strongest.
	internal enum o : int
	{
		A = 0,
		a = 1,
		B = 2,
		b = 3,
	}

	// Who triggers: A the party, a a mob, B an item (bit flags).
	[Flags]
	internal enum P : int
	{
		A = 1,
		a = 2,
		B = 4,
	}
}
