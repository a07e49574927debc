using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine.StandIn;
using Xunit;

// The game database and its formulas: the user's folder is a temp folder, the data folder the repo's.
public class GameDbTests : IDisposable
{
	readonly string m_Home = Path.Combine(Path.GetTempPath(), "gamedb-test-" + Guid.NewGuid().ToString("N"));

	public GameDbTests()
	{
		Host.Reset();
		Directory.CreateDirectory(m_Home);
		CTooFile.m_BasePath = m_Home;
		CTooFile.m_DataPath = StartProcess.DataFolder();
	}

	public void Dispose()
	{
		if (Directory.Exists(m_Home)) Directory.Delete(m_Home, true);
	}

	/// <summary>
	/// The database as CGame.StaticInit makes it, with an empty Dungeon.ini.
	/// </summary>
	static CGameDb NewDb()
	{
		CGame.ajn = new CTooIni();
		CGame.ajd = new CGameDb();
		return CGame.ajd;
	}

	// F2: the database loads at the start and its tables hold the shipped records.
	[Fact]
	public void DatabaseLoadsTheShippedRecordsWithNoError()
	{
		CGameDb Db = null;
		TextWriter Saved = Console.Out;
		StringWriter Out = new StringWriter();
		Console.SetOut(Out);
		string Errors;
		try { Errors = ErrorsOf(() => Db = NewDb()); }
		finally { Console.SetOut(Saved); }
		Assert.Equal("", Errors);
		Assert.DoesNotContain("Warning", Out.ToString());
		Assert.Contains("Got 1 Mobs, including 0 Bosses & 0 Elites", Out.ToString());
		Assert.Contains("Got 6 Abilities, 1 TalentParts, 6 Enchantments, 8 Items", Out.ToString());

		CClassDesc Warrior = Db.GetClass("Warrior");
		Assert.Equal(new[] { "Protection", "Arms" }, Array.ConvertAll(Warrior.adq, Spec => Spec.Name));
		Assert.Equal(CClassDesc.x.A, Warrior.adq[0].cab);
		Assert.Equal(CClassDesc.x.a, CClassDesc.GetRoot(Warrior.adq[1].cab));
		Assert.Equal("Taunt", Warrior.adq[0].Abilities[0].Ability.yv);
		Assert.Equal(3, Warrior.adq[0].Talents[0].NbRank);
		Assert.Same(Db.GetTalentPart("Toughness"), Warrior.adq[1].Talents[0].Parts[0]);
		Assert.Equal("Human", Db.Races[0].adg);
		Assert.Equal(new[] { "Aldric", "Brenna", "Corwin", "Dara" }, CToon.chy);
		Assert.Same(Warrior.adq[1], Db.GetCharacter("Brenna").ada);

		CWeaponDesc Sword = Db.GetWeapon("Longsword");
		Assert.Equal("Sword", CWeaponDesc.KindNames[(int)Sword.ckw]);
		Assert.True(Sword.CanWield(global::b.c.F) && !Sword.CanWield(global::b.c.f));
		Assert.True(CClassDesc.IsAllowed(Warrior.adl, Sword.ckw, Sword.ckz));
		Assert.False(CClassDesc.IsAllowed(Warrior.adl, CWeaponDesc.GetKind("Bow"), CWeaponDesc.ce.b));
		Assert.Same(Db.GetAbility("DrinkHeal"), ((CConsumableDesc)Db.GetItem(CItemDesc.Z.C, "HealthPotion")).ayk);
		Assert.Equal(CGearDesc.GearKind.Leather, Db.GetGear("LeatherCap").Kind);
		Assert.Equal(CKeyDesc.cc.A, ((CKeyDesc)Db.GetItem(CItemDesc.Z.c, "IronKey")).ayp);
		Assert.Equal("Bite", Db.GetMob("Rat").bug[0].A.yv);
		Assert.Equal("Might", Db.GetEnchantment("Might").afh);
		Assert.Equal(20f, Db.GetProjectile("Arrow").Speed);

		// Level 10's variables come from BaseSys.ini: BaseHP 280, BaseDps (280 + 10) / 20.
		Assert.Equal(14.5f, CDictionary.Eval(Db.BaseDps, 10));
		// The rat's HP is BaseSys.ini's MobHP (2 * BaseHP); its resistances the ResAll default, 5%.
		CMobDesc Rat = Db.GetMob("Rat");
		Assert.Equal(560f, CDictionary.Eval(Rat.bud[(int)global::B.i.c], 10));
		Assert.Equal(5f, CDictionary.Eval(Rat.bud[(int)global::B.i.k], 10));
	}

	// A user's file of the same name overrides the shipped one: its unknown names are reported and
	// the load goes on with the fallbacks.
	[Fact]
	public void UnknownNamesInTheDataAreReportedAndFallBack()
	{
		Directory.CreateDirectory(Path.Combine(m_Home, "Ini"));
		File.WriteAllText(Path.Combine(m_Home, "Ini", "Mobs.ini"), "[Ghoul]\r\nAbility = Nope 2, Bite 9\r\n");
		File.WriteAllText(Path.Combine(m_Home, "Ini", "Weapons.ini"), "[Blaster]\r\nKind = Laser\r\nHand = Two\r\n");
		CGameDb Db = null;
		TextWriter Saved = Console.Out;
		StringWriter Out = new StringWriter();
		Console.SetOut(Out);
		string Errors;
		try { Errors = ErrorsOf(() => Db = NewDb()); }
		finally { Console.SetOut(Saved); }

		Assert.Contains("Can't find Ability 'Nope'", Errors);
		Assert.Contains("Laser", Out.ToString());
		CMobDesc Ghoul = Db.GetMob("Ghoul");
		Assert.Same(Db.Abilities[0], Ghoul.bug[0].A);
		Assert.Equal(2, Ghoul.bug[0].buh);
		// An attack number is kept within 0 to 4.
		Assert.Equal(4, Ghoul.bug[1].buh);
		CWeaponDesc Blaster = Db.GetWeapon("Blaster");
		Assert.Equal(CWeaponDesc.cf.A, Blaster.ckw);
		Assert.Equal(CWeaponDesc.ce.C, Blaster.ckz);
	}

	// Classes, abilities and enchantments restrict weapons by kind and hand.
	[Fact]
	public void WeaponRequirementsMatchKindsHandsAndExceptions()
	{
		global::B.q[] Req = null;
		CClassDesc.SetWeaponRequirement("Sword, Axe.Two", ref Req, "Test");
		CWeaponDesc.cf Sword = CWeaponDesc.GetKind("Sword"), Axe = CWeaponDesc.GetKind("Axe"), Bow = CWeaponDesc.GetKind("Bow");
		Assert.True(CClassDesc.IsAllowed(Req, Sword, CWeaponDesc.ce.C));
		Assert.True(CClassDesc.IsAllowed(Req, Axe, CWeaponDesc.ce.C));
		Assert.False(CClassDesc.IsAllowed(Req, Axe, CWeaponDesc.ce.A));
		Assert.False(CClassDesc.IsAllowed(Req, Bow, CWeaponDesc.ce.A));

		CClassDesc.SetWeaponRequirement("-Bow, -Crossbow", ref Req, "Test");
		Assert.True(CClassDesc.IsAllowed(Req, Sword, CWeaponDesc.ce.A));
		Assert.False(CClassDesc.IsAllowed(Req, Bow, CWeaponDesc.ce.b));

		CClassDesc.SetWeaponRequirement("All.Off", ref Req, "Test");
		Assert.True(CClassDesc.IsAllowed(Req, Bow, CWeaponDesc.ce.a));
		Assert.False(CClassDesc.IsAllowed(Req, Bow, CWeaponDesc.ce.A));
		Assert.True(CClassDesc.IsAllowed(null, Bow, CWeaponDesc.ce.A));
	}

	// A character made in the game is written to the user's Characters.ini and read back.
	[Fact]
	public void UserCharactersAreSavedAndReadBack()
	{
		CGameDb Db = NewDb();
		CCharacter Made = new CCharacter(Db.GetCharacter("Brenna"));
		Made.A = "Edda";
		Made.B = "01";
		Db.ark.Add(Made);
		Db.UserCharactersDirty = true;
		Db.SaveUserCharacter();
		Assert.Equal("[Edda]\r\nFemale\t=\t1\r\nPortrait=\tBrenna\r\nClass\t=\tWarrior\r\nSpec\t=\tArms\r\nVoice\t=\t01\r\n",
			File.ReadAllText(Path.Combine(m_Home, "Characters.ini")));

		CCharacter Read = NewDb().GetCharacter("Edda", true);
		Assert.Equal("Brenna", Read.a);
		Assert.True(Read.acy);
		Assert.Equal("Arms", Read.ada.Name);
	}

	// An enchantment of role None (Enchantments.ini) fits no role: loot drawn for a role passes it over.
	[Fact]
	public void AnEnchantmentOfNoRoleIsNotDrawnForARole()
	{
		Directory.CreateDirectory(Path.Combine(m_Home, "Ini"));
		File.WriteAllText(Path.Combine(m_Home, "Ini", "Enchantments.ini"), "[Plain]\r\nAtt = Str\r\nRole = None\r\n");
		CGameDb Db = NewDb();
		CGearDesc Cap = Db.GetGear("LeatherCap");
		Assert.Null(CEnchantmentDesc.FindMatch(Cap, 10, CItemDesc.cb.a, CClassDesc.x.A));
		Assert.Same(Db.GetEnchantment("Plain"), CEnchantmentDesc.FindMatch(Cap, 10, CItemDesc.cb.a, (CClassDesc.x)CClassDesc.CRole.All));
	}

	/// <summary>
	/// Runs Action and returns what it wrote to the error log.
	/// </summary>
	static string ErrorsOf(Action Action)
	{
		TextWriter Saved = Console.Error;
		StringWriter Log = new StringWriter();
		Console.SetError(Log);
		try { Action(); }
		finally { Console.SetError(Saved); }
		return Log.ToString();
	}

	static float Value(string Formula, Dictionary<string, double> Variables = null)
	{
		CInterpreter.F Tree = CInterpreter.EvalTree(Formula);
		Assert.NotNull(Tree);
		return Tree.GetValue(Variables);
	}

	[Fact]
	public void FormulaOperatorsFollowPrecedenceAndGroupFromTheLeft()
	{
		Assert.Equal(14f, Value("2 + 3 * 4"));
		Assert.Equal(20f, Value("(2 + 3) * 4"));
		Assert.Equal(1f, Value("8 / 4 / 2"));
		Assert.Equal(5f, Value("10 - 3 - 2"));
		Assert.Equal(-6f, Value("-2 * 3"));
		Assert.Equal(5f, Value("2 - -3"));
		Assert.Equal(0.5f, Value("1/2"));
		// Comparisons bind looser than sums, && looser than comparisons, || loosest.
		Assert.Equal(1f, Value("1 + 1 == 2"));
		Assert.Equal(0f, Value("3 < 2 + 1"));
		Assert.Equal(1f, Value("3 <= 2 + 1 && 2 != 3"));
		Assert.Equal(1f, Value("0 && 0 || 1"));
		Assert.Equal(0f, Value("1 > 2 || 2 >= 3"));
	}

	[Fact]
	public void FormulaVariablesComeFromTheDictionaryOrTheIniAndAreZeroWhenUnknown()
	{
		var Vars = new Dictionary<string, double> { { "Lvl", 10 }, { "BaseHP", 90 } };
		// BaseSys.ini's default base formulas, as CGameDb gives them.
		Assert.Equal(5f, Value("(BaseHP + 10) / 20", Vars));
		Assert.Equal(1.5f, Value("1 + Lvl/20", Vars));
		Assert.Equal(3f, Value("Missing + 3", Vars));
		Assert.Equal(3f, Value("Missing + 3"));
		Assert.Equal(4, CInterpreter.EvalTree("Lvl / 2.5").GetValueInt(Vars));

		// A dialog reads "Section.Key" values of its ini; text that is no formula is worth 0.
		var Ini = new CTooIni();
		Ini.SetExtend(4, 16);
		Ini.SetValue("Party", "Gold", 150.0);
		Assert.Equal(151f, CInterpreter.Eval("Party.Gold + 1", null, Ini));
		Assert.Equal(0f, CInterpreter.Eval("Party.None", null, Ini));
		Assert.Equal(0f, CInterpreter.Eval("John Smith!", null, Ini));
		Assert.Equal(7f, CInterpreter.Eval("Lvl - 3", Vars));

		Assert.True(CInterpreter.EvalTree("Max(MobHP, 2) * Lvl").ContainVariable("MobHP"));
		Assert.False(CInterpreter.EvalTree("MobHPX + 1").ContainVariable("MobHP"));
	}

	[Fact]
	public void FormulaFunctionsTakeTheirArguments()
	{
		var Vars = new Dictionary<string, double> { { "Lvl", 7 } };
		Assert.Equal(3f, Value("Min(Lvl, 5, 3)", Vars));
		Assert.Equal(7f, Value("Max(2, Lvl)", Vars));
		Assert.Equal(4f, Value("Abs(3 - Lvl)", Vars));
		Assert.Equal(3f, Value("Floor(Lvl / 2)", Vars));
		Assert.Equal(4f, Value("Ceil(Lvl / 2)", Vars));
		Assert.Equal(4f, Value("Round(3.5)"));
		Assert.Equal(8f, Value("Pow(2, 3)"));
		Assert.Equal(3f, Value("Sqrt(9)"));
		Assert.Equal(11f, Value("1 + Max(2, Min(10, 20))"));
	}

	[Fact]
	public void FormulaErrorsAreLoggedAndGiveNoTree()
	{
		Assert.Null(CInterpreter.EvalTree(null));
		Assert.Null(CInterpreter.EvalTree("  "));
		string[] Bad = { "Lvl +", "(Lvl + 1", "Lvl 2", "Foo(1)", "Pow(2)", "Min()", "2 $ 3", "Lvl)" };
		foreach (string Formula in Bad)
		{
			CInterpreter.F Tree = null;
			string Log = ErrorsOf(() => Tree = CInterpreter.EvalTree(Formula));
			Assert.Null(Tree);
			Assert.Contains("Error in Formula '" + Formula + "'", Log);
		}
		Assert.Contains("Unknown function 'Foo'", ErrorsOf(() => CInterpreter.EvalTree("Foo(1)")));
		// The formula that stands for a missing one is worth 0.
		Assert.Equal(0f, new CInterpreter.F().GetValue(null));
	}

	[Fact]
	public void MobScaleWrapsOnlyTheTermsThatUseTheBase()
	{
		// CGameDb scales mob attributes for the party size through CMobDesc.AddScale.
		CInterpreter.F Formula = CInterpreter.EvalTree("MobHP * 2 + Min(Lvl, MobHP) + 10");
		new CMobDesc().AddScale(ref Formula, "MobHP", new CInterpreter.f(4));
		var Vars = new Dictionary<string, double> { { "MobHP", 100 }, { "Lvl", 3 } };
		Assert.Equal(400 * 2 + 3 + 10, Formula.GetValue(Vars));
	}
}
