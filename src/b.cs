namespace b
{
	internal enum B : int
	{
		A = 0,
	}

	// Gear slots: A..i follow CGearDesc.SlotNames, J is "no slot".
	internal enum c : int
	{
		A = 0,
		a = 1,
		B = 2,
		b = 3,
		C = 4,
		c = 5,
		D = 6,
		d = 7,
		E = 8,
		e = 9,
		F = 10,
		f = 11,
		G = 12,
		g = 13,
		H = 14,
		h = 15,
		I = 16,
		i = 17,
		J = 18,
		j = 19,
		K = 20,
		k = 21,
		L = 22,
		l = 23,
	}

	internal enum p : int
	{
		A = 0,
		a = 1,
		B = 2,
		b = 3,
	}

	internal enum T : int
	{
	}

	// Key actions: A..at are the 93 bindable actions, au is the end of the list.
	internal enum t : int
	{
		A = 0,
		a = 1,
		B = 2,
		b = 3,
		C = 4,
		c = 5,
		D = 6,
		d = 7,
		E = 8,
		e = 9,
		F = 10,
		f = 11,
		G = 12,
		g = 13,
		H = 14,
		h = 15,
		I = 16,
		i = 17,
		J = 18,
		j = 19,
		K = 20,
		k = 21,
		L = 22,
		l = 23,
		M = 24,
		m = 25,
		N = 26,
		n = 27,
		O = 28,
		o = 29,
		P = 30,
		p = 31,
		Q = 32,
		q = 33,
		R = 34,
		r = 35,
		S = 36,
		s = 37,
		T = 38,
		t = 39,
		U = 40,
		u = 41,
		V = 42,
		v = 43,
		W = 44,
		w = 45,
		X = 46,
		x = 47,
		Y = 48,
		y = 49,
		Z = 50,
		z = 51,
		aA = 52,
		aa = 53,
		aB = 54,
		ab = 55,
		aC = 56,
		ac = 57,
		aD = 58,
		ad = 59,
		aE = 60,
		ae = 61,
		aF = 62,
		af = 63,
		aG = 64,
		ag = 65,
		aH = 66,
		ah = 67,
		aI = 68,
		ai = 69,
		aJ = 70,
		aj = 71,
		aK = 72,
		ak = 73,
		aL = 74,
		al = 75,
		aM = 76,
		am = 77,
		aN = 78,
		an = 79,
		aO = 80,
		ao = 81,
		aP = 82,
		ap = 83,
		aQ = 84,
		aq = 85,
		aR = 86,
		ar = 87,
		aS = 88,
		@as = 89,
		aT = 90,
		at = 91,
		aU = 92,
		au = 93,
	}

	// Wall direction of a location: A, a, B, b the four walls, C none.
	internal enum v : int
	{
		A = 0,
		a = 1,
		B = 2,
		b = 3,
		C = 4,
		c = 5,
		D = 6,
		d = 7,
		E = 8,
		e = 9,
		F = 10,
		f = 11,
		G = 12,
	}

	// Cell corner: even members are the edges, odd ones the corners, E the centre.
	internal enum W : int
	{
		A = 0,
		a = 1,
		B = 2,
		b = 3,
		C = 4,
		c = 5,
		D = 6,
		d = 7,
		E = 8,
		e = 9,
	}

	// Switch modes. Values up to 5 are counters (CMap.GetAddValue: k adds k + 1); the named modes
	// run from 5 to 22 in the order of the menu texts 23..40 (Add, SetTo0, SetTo1, Toggle,
	// ToggleAlways, SetIfTo, SetIfToElse0, TimedSwitch, TimedOppSwitch, CancelSwitch,
	// CancelDelayedS, CancelDelayedA, SetMobBehavior, AlwaysActivate, Cycle, TeleportToPath,
	// ApplyAbility, SetTo), as CStory.Trigger and CMapEditor.SwitchModeToName read them; J is "no mode".
	internal enum w : int
	{
		A = 5,
		a = 6,
		B = 7,
		b = 8,
		C = 9,
		c = 10,
		D = 11,
		d = 12,
		E = 13,
		e = 14,
		F = 15,
		f = 16,
		G = 17,
		g = 18,
		H = 19,
		h = 20,
		I = 21,
		i = 22,
		J = 23,
	}

	// State of a switchable (door, plate, field): A closed, a opening, B open, b closing.
	internal enum X : int
	{
		A = 0,
		a = 1,
		B = 2,
		b = 3,
	}

	internal enum x : int
	{
		A = 0,
		a = 1,
		B = 2,
		b = 3,
		C = 4,
		c = 5,
	}

	internal enum Y : int
	{
		A = 0,
		a = 1,
		B = 2,
	}

	internal enum y : int
	{
		A = 0,
		a = 1,
		B = 2,
		b = 3,
	}
}
