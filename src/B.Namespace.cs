namespace B
{
	internal enum A : int
	{
		A = 0,
		a = 1,
		B = 2,
	}

	// Attributes (CToo.COdds gives readable names to some of them).
	internal enum i : int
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
	}

	// Attribute formula kind: the first index of CGameDb.Attributes[3,32].
	internal enum J : int
	{
		A = 0,
		a = 1,
		B = 2,
	}

	// Damage types: A..E follow CGameDb.DamageTypeNames (9 names), e is the one past them.
	internal enum j : int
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

	// Attack result. noPoint is the name TOClient's CProjectile.New gives its default,
	// the same default as CGame.NewCombatEvent (D).
	internal enum K : int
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
		noPoint = D,
	}

	internal enum L : int
	{
		A = 0,
		a = 1,
		B = 2,
	}

	internal enum l : int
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
	}

	// Achievement statistics, in the order of CGameDb.StatNames.
	internal enum M : int
	{
		A = 0,
		a = 1,
		B = 2,
		b = 3,
		C = 4,
	}

	internal enum m : int
	{
		A = 0,
		a = 1,
		B = 2,
	}

	// Ability members, in the order of CAbilityDesc.MemberNames.
	internal enum P : int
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
	}

	// Critical modes, in the order of CAbilityDesc.CriticalModeNames.
	internal enum p : int
	{
		A = 0,
		a = 1,
		B = 2,
		b = 3,
	}

	// Ability targets, in the order of CAbilityDesc.TargetNames.
	internal enum Q : int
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
	}

	// A weapon requirement: weapon kind and hand.
	internal struct q
	{
		internal CWeaponDesc.cf A;
		internal CWeaponDesc.ce xt;
	}
}
