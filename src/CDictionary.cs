using System.Collections.Generic;

/// <summary>
/// The variables of the data-file formulas, one dictionary per level (A, also named mDictionaries;
/// CGameDb makes 61 of them). A level's dictionary is built on first use. Entities write their
/// scratch variables (AbSpeed, CD, TalentX ...) into the dictionary of their level.
/// </summary>
class CDictionary
{
	internal static Dictionary<string, double>[] A;

	internal static Dictionary<string, double>[] mDictionaries { get { return A; } set { A = value; } }

	/// <summary>
	/// (Re)builds the variables of a level from the game database, in an order where each formula
	/// finds the variables it reads already set:
	/// Lvl; HpScale and DpsScale (the difficulty, which is why CGame.UpdateDifficulty rebuilds the
	/// dictionaries); Base&lt;Attribute&gt; and Mob&lt;Attribute&gt; from the [BaseAttributes] and
	/// [MobAttributes] formulas (the default formulas read BaseHP, MobHP, MobMana, MobAP, MobSP);
	/// then the [Bases] formulas: BaseDps, BaseAtt, PowerGearX, NbMobPerLevel, XpToNextLevel and
	/// BaseXP (read by the default formulas of projectile damage, mob XP and MobXp).
	/// </summary>
	internal static void Init(int Level)
	{
		Dictionary<string, double> Vars = new Dictionary<string, double>();
		A[Level] = Vars;
		Vars["Lvl"] = Level;
		CGame Game = CGame.Get();
		Vars["HpScale"] = Game != null ? Game.anb.a : 1f;
		Vars["DpsScale"] = Game != null ? Game.anb.B : 1f;
		CGameDb Db = CGame.ajd;
		if (Db == null)
			return;
		for (int Row = 0; Row < 3; Row += 2)
		{
			string Prefix = Row == 0 ? "Base" : "Mob";
			for (int i = 0; i < Db.Attributes.GetLength(1); i++)
			{
				CInterpreter.F Formula = Db.Attributes[Row, i];
				if (Formula != null)
					Vars[Prefix + CClassDesc.GetName((B.i)i)] = Formula.GetValue(Vars);
			}
		}
		SetBase(Vars, "BaseDps", Db.BaseDps);
		SetBase(Vars, "BaseAtt", Db.BaseAtt);
		SetBase(Vars, "PowerGearX", Db.PowerGearX);
		SetBase(Vars, "NbMobPerLevel", Db.NbMobGroupPerLvl);
		SetBase(Vars, "XpToNextLevel", Db.XpToNextLevel);
		SetBase(Vars, "BaseXP", Db.MobXp);
	}

	static void SetBase(Dictionary<string, double> Vars, string Name, CInterpreter.F Formula)
	{
		if (Formula != null)
			Vars[Name] = Formula.GetValue(Vars);
	}

	static Dictionary<string, double> Get(int Level)
	{
		if (A[Level] == null)
			Init(Level);
		return A[Level];
	}

	internal static void SetVar(string Name, float Value, int Level)
	{
		Get(Level)[Name] = Value;
	}

	/// <summary>
	/// A missing formula is worth 0.
	/// </summary>
	internal static float Eval(CInterpreter.F Tree, int Level)
	{
		return Tree != null ? Tree.GetValue(Get(Level)) : 0f;
	}

	internal static int EvalInt(CInterpreter.F Tree, int Level)
	{
		return Tree != null ? Tree.GetValueInt(Get(Level)) : 0;
	}
}
