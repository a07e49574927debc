using System;
using System.Collections.Generic;

/// <summary>
/// Description of a consumable from Consumable.ini: its kind and the ability it casts.
/// </summary>
class CConsumableDesc : CItemDesc
{
	/// <summary>
	/// Kind, named by KindNames: the two quick-consumable kinds (A health and a mana), others after
	/// them.
	/// </summary>
	internal enum ca { A = 0, a = 1, B = 2 }

	internal static string[] KindNames = { "Health", "Mana", "Other" };

	internal ca aei;					// Kind

	internal CConsumableDesc()
	{
		axt = Z.C;
	}

	internal static ca GetKind(string Name, string Context = "\0\0")
	{
		return (ca)CToo.GetIndex(Name, KindNames, "Consumable Kind", Context, (int)ca.B);
	}

	/// <summary>
	/// The formula variables of the consumable's ability for an item of the given level.
	/// </summary>
	internal Dictionary<string, double> SetVariable(int Level, int NbStack)
	{
		return ayk.GetDotVariable(Level, NbStack, Level);
	}
}
