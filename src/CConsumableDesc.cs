using System;
using System.Collections.Generic;

/// <summary>
/// Description of a consumable from Consumable.ini: its kind and the ability it casts.
/// </summary>
class CConsumableDesc : CItemDesc
{
	/// <summary>
	/// Kind: the two quick-consumable kinds (A and a, e.g. health and mana), others after them.
	/// </summary>
	internal enum ca { A = 0, a = 1 }

	internal ca aei;					// Kind

	internal static ca GetKind(string Name, string Context = "\0\0")
	{
		throw new NotImplementedException();
	}

	/// <summary>
	/// The formula variables of the consumable's ability for an item of the given level.
	/// </summary>
	internal Dictionary<string, double> SetVariable(int Level, int NbStack)
	{
		throw new NotImplementedException();
	}
}
