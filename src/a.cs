namespace a
{
	internal enum V : int
	{
		A = 0,
		a = 1,
		B = 2,
	}

	internal enum Z : int
	{
		A = 0,
		a = 1,
		B = 2,
		b = 3,
	}

	// Run state of the game (CGame.alm): A running, a active pause, B party not created yet.
	internal enum z : int
	{
		A = 0,
		a = 1,
		B = 2,
	}
}
