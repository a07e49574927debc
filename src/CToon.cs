using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A party member: class, race and specialization, gear, abilities and their queue, talents,
/// experience, portrait and voice, combat statistics.
/// </summary>
class CToon : CAncestor
{
	/// <summary>
	/// Kind of combat log entry, and of the party's combat graph (one sample row per kind): A damage
	/// dealt, a absorbed for others, B absorbed for oneself.
	/// </summary>
	internal enum H { A = 0, a = 1, B = 2 }

	/// <summary>
	/// Statistic of the toon (names in cjr, values in cjs); b counts kills.
	/// </summary>
	internal enum h { b = 3 }

	/// <summary>
	/// An ability of the toon with its cooldown.
	/// </summary>
	internal class G
	{
		internal CAbilityDesc A;				// Ability
		internal double a;						// Game time the cooldown ended early
		internal float ckc;						// Cooldown length
		internal float ckd;						// Game time the cooldown ends
	}

	/// <summary>
	/// A quick-access slot: an ability, or a consumable item given by its description, level,
	/// sub id and quality.
	/// </summary>
	internal struct g
	{
		internal CAncestor.t A;					// Ability, t.A for an item or nothing
		internal int a;							// Sub id of the item
		internal CItemDesc cjz;					// Item description
		internal int cka;						// Level of the item
		internal CItemDesc.cb ckb;				// Quality of the item

		// Readable name of the member above
		internal CAncestor.t m_Stat { get { return A; } set { A = value; } }

		internal bool IsEmpty()
		{
			return A == CAncestor.t.A && cjz == null;
		}

		internal void Clear()
		{
			A = CAncestor.t.A;
			a = 0;
			cjz = null;
			cka = 0;
			ckb = default(CItemDesc.cb);
		}

		internal void Set(CItem Item)
		{
			A = CAncestor.t.A;
			cjz = Item.axi;
			cka = ((CEntity)Item).B;
			a = Item.axl;
			ckb = Item.axj;
		}
	}

	/// <summary>
	/// A talent part the toon has points in, in the list of the phase it acts in.
	/// </summary>
	internal class I : CChainElement
	{
		internal CTalentDesc A;					// Talent part
		internal double ckj;					// Game time the part may act again (parts with a cooldown)

		internal float GetBaseScale()
		{
			throw new NotImplementedException();
		}

		internal float GetScale(int Index)
		{
			throw new NotImplementedException();
		}
	}

	/// <summary>
	/// A talent the toon has points in.
	/// </summary>
	internal class i : CChainElement
	{
		internal CSpecialization.Talent A;		// Talent
		internal CSpecialization cke;			// Its specialization
	}

	/// <summary>
	/// The talent points of a toon: per specialization, per talent and per phase.
	/// </summary>
	internal class TalentPointsSet_
	{
		internal CChainList[] A;				// Parts acting in each phase (CToon.I), by CTalentDesc.v
		internal CChainList ckk;				// Talents with points (CToon.i)
		internal int ckl;						// Points left to spend
		internal int[] ckm;						// Points spent per specialization
		internal bool ckn;						// Changed since the last commit

		// Readable name of the member above
		internal int m_Base { get { return ckl; } set { ckl = value; } }

		internal void Copy(TalentPointsSet_ Src)
		{
			throw new NotImplementedException();
		}

		internal bool IsSame(TalentPointsSet_ Other)
		{
			throw new NotImplementedException();
		}

		internal void Increase(CSpecialization Spec, int TalentIndex)
		{
			throw new NotImplementedException();
		}

		internal void Decrease(CSpecialization.Talent Talent, int SpecIndex)
		{
			throw new NotImplementedException();
		}

		internal int GetRank(CSpecialization.Talent Talent)
		{
			throw new NotImplementedException();
		}

		internal CSpecialization GetMainSpecialization()
		{
			throw new NotImplementedException();
		}

		internal void RemoveLastPoint(int Count)
		{
			throw new NotImplementedException();
		}

		internal void Reroll()
		{
			throw new NotImplementedException();
		}
	}

	internal static CInterpreter.F chu;
	internal static string[] chy;					// Names of the first four editor characters
	internal static string[] cjr;					// Statistic names, by h
	internal static CInterpreter.f m_BaseConstant;

	internal new int B;								// Experience
	internal new int b;								// Experience of the next level
	internal int c;									// Abilities shown in the quick-access bar
	internal new int C;								// Talent rerolls done
	internal int d;									// Combo points
	internal int E;									// Entries of cjt left
	internal Dictionary<string, double> chz;		// Formula variables
	internal CClassDesc cia;						// Class
	internal CRaceDesc cib;							// Race
	internal CRaceDesc cic;							// Race the portrait is taken from
	internal bool cid;
	internal bool cie;
	internal CMob cif;								// Target
	internal CChainList cig;						// Mobs that have aggro on the toon
	internal CItem[] cih;							// Gear, by slot
	internal G[] cii;								// Abilities
	internal int cij;								// Place in the party
	internal int cik;								// Index in the party
	internal string cio;							// Name
	internal string cip;							// Portrait name
	internal string ciq;							// Voice
	internal bool cis;								// Female
	internal bool cit;								// Voice chosen by the player
	internal Vector2 ciu;							// Offset of the floating numbers
	internal Rect civ;								// Portrait rectangle on screen
	internal float ciw;
	internal float cix;
	internal float ciy;
	internal double ciz;							// Game time the global cooldown ends
	internal double cja;
	internal double cjb;							// Game time of the last interruption
	internal CAbilityDesc cjc;						// Ability that interrupted the toon
	internal g[] cjd;								// Quick-access slots
	internal CAncestor.t[] cje;						// Queued abilities
	internal CAncestor[] cjf;						// Their targets
	internal CDot cjg;
	internal global::b.c cjk;						// Slot of the weapon in use
	internal CDotList cjm;							// Dots on the toon
	internal short[][] cjp;							// Combat graph samples, by H
	internal Color cjq;								// Color in the combat graph
	internal float[] cjs;							// Statistic values, by h
	internal bool[] cjt;							// Slots that may still get random loot
	internal Texture2D cju;							// Portrait
	internal TalentPointsSet_ cjv;					// Talent points in use
	internal TalentPointsSet_ cjw;					// Talent points being edited in the talent tree
	internal TalentPointsSet_[] cjx;				// Talent points at each level reached

	// Readable names of the members above
	internal Dictionary<string, double> m_FakeVariables { get { return chz; } }
	internal CItem[] m_Gear { get { return cih; } }
	internal CDotList m_DotList { get { return cjm; } }
	internal CDotList m_Effects { get { return cjm; } }
	internal TalentPointsSet_ m_Varraw { get { return cjv; } }
	internal TalentPointsSet_ m_CombatStyles { get { return cjw; } }
	internal CWeaponDesc m_PassiveAbilityDescs { get { return GetWeaponDesc(global::b.c.F); } }

	internal static CToon[] NewArray(CParty Party, int Count)
	{
		throw new NotImplementedException();
	}

	internal void SetCharacter(CCharacter Character, bool Reset)
	{
		throw new NotImplementedException();
	}

	/// <summary>
	/// SetCharacter with the editor character of that name.
	/// </summary>
	internal void SetCharacter(string Name, bool Reset)
	{
		SetCharacter(CGame.ajd.GetCharacter(Name), Reset);
	}

	internal void SetLevel(int Level, bool Reset)
	{
		throw new NotImplementedException();
	}

	internal bool AddXp(int Xp)
	{
		throw new NotImplementedException();
	}

	internal void LoadPortrait()
	{
		throw new NotImplementedException();
	}

	internal void AssignVoice(string Voice)
	{
		throw new NotImplementedException();
	}

	internal void Process()
	{
		throw new NotImplementedException();
	}

	internal bool IsSelected()
	{
		throw new NotImplementedException();
	}

	internal CClassDesc.x GetRole()
	{
		throw new NotImplementedException();
	}

	internal void CalculateAllAttribute(int Reason = 0)
	{
		throw new NotImplementedException();
	}

	internal void GearUpdated()
	{
		throw new NotImplementedException();
	}

	internal void SetWeaponVariables(global::b.c Slot)
	{
		throw new NotImplementedException();
	}

	internal CWeaponDesc GetWeaponDesc(global::b.c Slot)
	{
		throw new NotImplementedException();
	}

	internal CWeaponDesc.ce GetHand(CWeaponDesc.ce Hand)
	{
		throw new NotImplementedException();
	}

	internal bool BastardWielding(CWeaponDesc Weapon)
	{
		throw new NotImplementedException();
	}

	internal bool IsAllowed(CWeaponDesc.cf Kind, CWeaponDesc.ce Hand)
	{
		throw new NotImplementedException();
	}

	internal bool CanUse(CItem Item)
	{
		throw new NotImplementedException();
	}

	internal bool Use(CItem Item)
	{
		throw new NotImplementedException();
	}

	internal void ClearRandomSlot()
	{
		throw new NotImplementedException();
	}

	internal float GetDps()
	{
		throw new NotImplementedException();
	}

	internal float GetMissChance(int Level, bool Ranged)
	{
		throw new NotImplementedException();
	}

	internal int GetMaxCombo()
	{
		throw new NotImplementedException();
	}

	internal int GetManaCost(CAbilityDesc Ab)
	{
		throw new NotImplementedException();
	}

	internal CAncestor.t GetAbilityIndex(CAbilityDesc Ab)
	{
		throw new NotImplementedException();
	}

	internal bool Enqueue(CAncestor.t Ability, CAncestor Target, CDot Dot)
	{
		throw new NotImplementedException();
	}

	internal void Dequeue(CAncestor.t Ability)
	{
		throw new NotImplementedException();
	}

	internal bool QueueFull()
	{
		throw new NotImplementedException();
	}

	internal CAncestor.t GetQueuedAbility(int Index)
	{
		throw new NotImplementedException();
	}

	internal void ClearAbilityQueue(CMob Mob, bool KeepCurrent, CDot Dot)
	{
		throw new NotImplementedException();
	}

	internal void ClearCurrentAbility()
	{
		throw new NotImplementedException();
	}

	internal void SetTarget(CMob Mob)
	{
		throw new NotImplementedException();
	}

	internal void RestoreAggroColor()
	{
		throw new NotImplementedException();
	}

	internal void ThreatFromHealing(int Value, float ThreatScale)
	{
		throw new NotImplementedException();
	}

	internal void LogCombat(int Value, H Kind)
	{
		throw new NotImplementedException();
	}

	internal void Increase(h Stat, float Value)
	{
		throw new NotImplementedException();
	}

	internal string GetString(h Stat)
	{
		throw new NotImplementedException();
	}

	internal void ApplyNewTalent()
	{
		throw new NotImplementedException();
	}

	internal void RemoveLostAbilities()
	{
		throw new NotImplementedException();
	}

	internal void SaveDotTarget(CTooFile Fp)
	{
		throw new NotImplementedException();
	}

	internal void LoadDotTarget(CTooFile Fp)
	{
		throw new NotImplementedException();
	}
}
