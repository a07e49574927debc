using System;

/// <summary>
/// Description of a key from Keys.ini.
/// </summary>
class CKeyDesc : CItemDesc
{
	/// <summary>
	/// Kind: a is a map key (used up on pickup), the others open doors.
	/// </summary>
	internal enum cc { a = 1 }

	internal cc ayp;					// Kind

	internal static cc GetKind(string Name)
	{
		throw new NotImplementedException();
	}
}
