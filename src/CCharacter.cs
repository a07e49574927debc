using UnityEngine;

/// <summary>
/// A ready-made party member from Characters.ini (editor list) or from the user's own list:
/// name, race, sex, portrait, class, specialization and voice.
/// </summary>
class CCharacter : CChainElement
{
	internal string A;				// Name (section name)
	internal string a;				// Portrait name
	internal CRaceDesc acw;			// Race
	internal CRaceDesc acx;			// Race the portrait is taken from, null for the own race
	internal bool acy;				// Female
	internal CClassDesc acz;		// Class
	internal CSpecialization ada;	// Specialization
	internal Texture adb;			// Portrait texture, found on first use
	internal string B;				// Voice, null for none

	internal CCharacter(CCharacter Src = null)
	{
		if (Src != null) Copy(Src);
	}

	internal void Copy(CCharacter Src)
	{
		A = Src.A;
		a = Src.a;
		acw = Src.acw;
		acx = Src.acx;
		acy = Src.acy;
		acz = Src.acz;
		ada = Src.ada;
		adb = Src.adb;
		B = Src.B;
	}

	/// <summary>
	/// 0 for male, 1 for female: the index into the race's portrait and voice tables.
	/// </summary>
	internal int GetGenderIndex()
	{
		return acy ? 1 : 0;
	}

	/// <summary>
	/// The portrait named a among the portraits of the portrait race (the own race when acx is
	/// null); the first portrait of that race and sex when none has that name. Reload drops the
	/// cached texture first.
	/// </summary>
	internal Texture GetPortraitTexture(bool Reload)
	{
		if (Reload) adb = null;
		if (adb == null)
		{
			CRaceDesc Race = acx != null ? acx : acw;
			if (Race == null) return null;
			Race.LoadAllPortrait(acy);
			if (Race.Portraits == null) return null;
			Texture[] Portraits = Race.Portraits[GetGenderIndex()];
			if (Portraits == null || Portraits.Length == 0) return null;
			adb = Portraits[0];
			for (int i = 0; i < Portraits.Length; i++)
			{
				if (Portraits[i] != null && Portraits[i].name == a)
				{
					adb = Portraits[i];
					break;
				}
			}
		}
		return adb;
	}
}
