using System;

/// <summary>
/// Description of a key from Keys.ini.
/// </summary>
class CKeyDesc : CItemDesc
{
	/// <summary>
	/// Kind, named by KindNames: A a key that opens doors, a a map key (used up on pickup).
	/// </summary>
	internal enum cc { A = 0, a = 1 }

	internal static string[] KindNames = { "Key", "Map" };

	internal cc ayp;					// Kind

	internal CKeyDesc()
	{
		axt = Z.c;
	}

	internal static cc GetKind(string Name)
	{
		return (cc)CToo.GetIndex(Name, KindNames, "Key Kind", null, 0);
	}
}
