using System;
using System.IO;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

// The party's members and items on the shipped database: a game object that holds the party as
// CGame.Start leaves it, without the screens and the dungeon.
public class PartyTests : IDisposable
{
	readonly string m_Home = Path.Combine(Path.GetTempPath(), "party-test-" + Guid.NewGuid().ToString("N"));
	readonly CGame m_Game;
	readonly CParty m_Party;

	public PartyTests()
	{
		Host.Reset();
		Directory.CreateDirectory(m_Home);
		CTooFile.m_BasePath = m_Home;
		CTooFile.m_DataPath = StartProcess.DataFolder();
		UnityEngine.Random.seed = 7;
		// The prefabs the start registers: the sound channel and the party with its four toons.
		Host.RegisterPrefab("Env/AudioSource", go => go.AddComponent<AudioSource>());
		Host.RegisterPrefab("Models/Party", go => {
			for (int i = 1; i <= 4; i++) new GameObject("Toon" + i).transform.parent = go.transform;
		});

		m_Game = new GameObject("Game").AddComponent<CGame>();
		CGame.m_Game = CEntity.A = CDot.m_Game = CDotList.m_Game = CGroup.asl = CStory.Game = m_Game;
		m_Game.anb.a = m_Game.anb.B = 1f;
		CGame.ajn = new CTooIni();
		CGame.m_GameTimer = new CStopwatch();
		CMenuSys.ParseLanguageFile("Menu", "English", 0);
		CToon.m_BaseConstant = new CInterpreter.f(6.0);
		CGame.ajd = new CGameDb();
		CSoundEngine.Init(16);
		m_Game.alu = CToo.NewArray<CCombatEvent>(100);
		m_Game.amf = new CDotList();
		m_Game.akq = new CStory();
		// The dungeon the dialogs log under (the first level-up opens one).
		m_Game.akp = new GameObject("Map").AddComponent<CMap>();
		m_Game.ako = m_Party = new CParty(m_Game);
		m_Party.NbAlive = m_Party.bvt.Length;
	}

	public void Dispose()
	{
		if (Directory.Exists(m_Home)) Directory.Delete(m_Home, true);
	}

	CItem NewItem(CItemDesc.Z Type, string Name, int Level = 1)
	{
		return new CItem(CGame.ajd.GetItem(Type, Name), Level, CItemDesc.cb.a, 0, -1, 0, 0, null, CItemDesc.AffixTable.e);
	}

	int InventorySlotOf(CItemDesc Desc)
	{
		for (int i = 0; i < m_Party.InventorySlots.Length; i++)
			if (m_Party.InventorySlots[i].A != null && m_Party.InventorySlots[i].A.axi == Desc) return i;
		return -1;
	}

	// A character made in the creation pages takes a place in the party (the character page
	// sets it on the toon) and is kept in the user's Characters.ini when the party is made.
	[Fact]
	public void ACharacterMadeInTheGameJoinsThePartyAndIsKept()
	{
		CGameDb Db = CGame.ajd;
		CCharacter Made = new CCharacter();
		Made.acw = Db.Races[0];
		Made.acy = true;
		Made.A = "Edda";
		Made.acz = Db.GetClass("Warrior");
		Made.ada = Made.acz.GetSpec("Arms", true);
		Made.a = "Edda";
		Db.ark.Add(new CCharacter(Made));
		Db.UserCharactersDirty = true;

		CToon Toon = m_Party.GetBaseToon(2);
		Toon.SetCharacter(Db.GetCharacter("Edda", true), true);
		Db.SaveUserCharacter();

		Assert.Equal("Edda", Toon.cio);
		Assert.True(Toon.cis && Toon.cit);
		Assert.Same(Made.ada, Toon.cjv.GetMainSpecialization());
		Assert.Equal(CClassDesc.x.a, CClassDesc.GetRoot(Toon.GetRole()));
		// Level 1: the one talent point went to the specialization's first talent, which opens its
		// first ability; health is full at BaseSys.ini's HP of the level (80 + 20).
		Assert.Equal(1, ((CEntity)Toon).B);
		Assert.Equal(0, Toon.cjv.ckl);
		Assert.Equal(1, Toon.cjv.GetRank(Made.ada.Talents[0]));
		Assert.Equal("Strike", Toon.GetAbility(Toon.cjd[0].A).yv);
		Assert.Equal(100, Toon.m_MaxHp);
		Assert.Equal(100, Toon.abo);
		Assert.Contains("[Edda]", File.ReadAllText(Path.Combine(m_Home, "Characters.ini")));

		Db.ark.Remove(Db.GetCharacter("Edda", true));
		Db.UserCharactersDirty = true;
		Db.SaveUserCharacter();
		Assert.DoesNotContain("Edda", File.ReadAllText(Path.Combine(m_Home, "Characters.ini")));
	}

	// Gear goes from the inventory onto a toon and back (a swapped piece returns to the
	// inventory), weapons stay in hand while the party fights, a potion heals the toon it is used
	// on; the carried weight follows.
	[Fact]
	public void GearIsPutOnAndTakenOffAndAPotionIsDrunk()
	{
		CToon Toon = m_Party.bvt[1];
		CItem Cap = NewItem(CItemDesc.Z.b, "LeatherCap");
		CItem Sword = NewItem(CItemDesc.Z.B, "Longsword");
		CItem Sword2 = NewItem(CItemDesc.Z.B, "Longsword", 3);
		CItem Potion = NewItem(CItemDesc.Z.C, "HealthPotion");
		foreach (CItem Item in new[] { Cap, Sword, Sword2, Potion, NewItem(CItemDesc.Z.C, "HealthPotion") })
			Assert.True(m_Game.DropToInventory(Item, true));
		float Weight = m_Party.InventoryWeight;
		float Armor = Toon.GetAttribute(global::B.i.i);

		m_Game.Equip(Toon, Cap.axi, InventorySlotOf(Cap.axi));
		Assert.Same(Cap, Toon.cih[(int)global::b.c.A]);
		Assert.Equal(Armor + ((CGearDesc)Cap.axi).GetArmorRating(Cap), Toon.GetAttribute(global::B.i.i));

		m_Game.Equip(Toon, Sword.axi, m_Party.GetInventorySmallestStackIndex(Sword));
		Assert.Same(Sword, Toon.cih[(int)global::b.c.F]);
		Assert.Same(Sword.axi, Toon.GetWeaponDesc(global::b.c.F));

		m_Party.Fighting = true;
		m_Game.Equip(Toon, Sword2.axi, m_Party.GetInventorySmallestStackIndex(Sword2));
		Assert.Same(Sword, Toon.cih[(int)global::b.c.F]);
		m_Party.Fighting = false;
		m_Game.Equip(Toon, Sword2.axi, m_Party.GetInventorySmallestStackIndex(Sword2));
		Assert.Same(Sword2, Toon.cih[(int)global::b.c.F]);
		Assert.True(m_Party.GetInventorySmallestStackIndex(Sword) >= 0);
		Assert.Equal(Weight, m_Party.InventoryWeight, 3);

		Toon.abo = 10;
		int Slot = m_Party.GetInventorySmallestStackIndex(Potion);
		Assert.Equal(2, m_Party.InventorySlots[Slot].xy);
		Assert.True(Toon.CanUse(Potion) && Toon.Use(Potion));
		m_Party.RemoveFromInventory(Slot);
		// DrinkHeal heals 50 + Lvl * 10 at the potion's level 1.
		Assert.Equal(70, Toon.abo);
		Assert.Equal(1, m_Party.InventorySlots[Slot].xy);
		Assert.Equal(Weight - Potion.axi.ayi, m_Party.InventoryWeight, 3);
		Assert.Equal("60", Toon.GetString(CToon.h.a));
	}

	CMob NewRat()
	{
		CMobGroup Group = new CMobGroup();
		Group.asq = new CLevel();
		return new CMob(Group, 0, 1, null, global::b.v.A, global::b.W.A);
	}

	CCombatEvent LastEvent()
	{
		return m_Game.alu[(m_Game.alv + 99) % 100];
	}

	// The rat's bites cost a toon the health their combat events tell until it falls and
	// leaves the party's living; when the last one falls the game is over.
	[Fact]
	public void TheRatsBitesFellTheToonsUntilTheGameIsOver()
	{
		CMob Rat = NewRat();
		m_Game.ale = 10;
		CToon Toon = m_Party.bvt[0];
		for (int Bites = 0; !Toon.IsDead() && Bites < 100; Bites++)
		{
			int Hp = Toon.abo;
			global::B.K Result = Rat.Hit((CAncestor.t)0, Toon);
			CCombatEvent Ce = LastEvent();
			Assert.Same(Toon, Ce.adv);
			Assert.Equal(Result, Ce.ady);
			Assert.Equal(Result >= global::B.K.c ? Math.Max(0, Hp - Ce.aea) : Hp, Toon.abo);
		}
		Assert.True(Toon.IsDead() && !Toon.IsSelected());
		Assert.Equal(3, m_Party.NbAlive);
		Assert.Equal("100", Toon.GetString(CToon.h.B));
		Assert.Equal(0.0, m_Game.all);

		foreach (CToon Other in m_Party.bvt)
			while (!Other.IsDead()) Rat.Hit((CAncestor.t)0, Other);
		Assert.Equal(0, m_Party.NbAlive);
		Assert.Equal(10.0, m_Game.all);
	}

	// What fighting rests on: a mob's kill gives the party its experience; a toon going past the
	// experience of its level gains the level (the rest carries over), a talent point to spend and
	// full health; at level 1 the party's talents are kept for a level lost later.
	[Fact]
	public void ExperienceGivesLevelsAndTalentPoints()
	{
		CToon Toon = m_Party.bvt[1];
		Toon.abo = 5;
		Assert.Equal(1000, Toon.b);
		m_Party.AddXp(999, null);
		Assert.Equal(1, ((CEntity)Toon).B);
		m_Party.AddXp(1501, null);
		Assert.Equal(2, ((CEntity)Toon).B);
		Assert.Equal(1500, Toon.B);
		Assert.Equal(2000, Toon.b);
		Assert.Equal(1, Toon.cjv.ckl);
		Assert.Equal(1, Toon.cjw.ckl);
		Assert.Equal(120, Toon.abo);
		Assert.Equal(Toon.m_MaxHp, Toon.abo);
		Assert.True(Toon.cjx[1].IsSame(Toon.cjv) == false && Toon.cjx[1].ckk.acv == 1);
		Assert.Equal(2, m_Party.AverageLevel);

		// Three levels at once.
		m_Party.AddXp(2000 + 3000 + 4000, null);
		Assert.Equal(5, ((CEntity)Toon).B);
		Assert.Equal(4, Toon.cjv.ckl);
	}

	// The talents' rules: a point goes only into a talent below its ranks and only while points are
	// left; confirming makes the edited points the toon's; a reroll takes all points back and
	// cancelling restores them, while confirming it loses the specialization, its passive talent
	// (Sturdiness raises Sta) and the ability its points opened; a level lost takes the free
	// points first, then the last spent.
	[Fact]
	public void TalentPointsAreSpentTakenBackAndLost()
	{
		CToon Toon = m_Party.bvt[1];
		CSpecialization Arms = Toon.cjv.GetMainSpecialization();
		CSpecialization.Talent Toughness = Arms.Talents[0];
		m_Party.AddXp(1000 + 2000, null);
		Assert.Equal(2, Toon.cjw.ckl);

		Toon.cjw.Increase(Arms, 0);
		Toon.cjw.Increase(Arms, 0);
		Assert.Equal(Toughness.NbRank, Toon.cjw.GetRank(Toughness));
		Assert.Equal(3 - Toughness.NbRank, Toon.cjw.ckl);
		Assert.False(Toon.cjw.IsSame(Toon.cjv));
		Toon.ApplyNewTalent();
		Assert.True(Toon.cjw.IsSame(Toon.cjv));
		Assert.Equal(Toughness.NbRank, Toon.cjv.GetRank(Toughness));

		Toon.cjw.Reroll();
		Assert.Equal(3, Toon.cjw.ckl);
		Assert.Null(Toon.cjw.GetMainSpecialization());
		Toon.cjw.Copy(Toon.cjv);
		Assert.Same(Arms, Toon.cjw.GetMainSpecialization());

		float Sta = Toon.GetAttribute(global::B.i.C);
		Assert.NotEqual(CAncestor.t.A, Toon.GetAbilityIndex(CGame.ajd.GetAbility("Strike")));
		Toon.cjw.Reroll();
		Toon.ApplyNewTalent();
		Assert.Null(Toon.cjv.GetMainSpecialization());
		Assert.True(Toon.GetAttribute(global::B.i.C) < Sta);
		Assert.Equal(CAncestor.t.A, Toon.GetAbilityIndex(CGame.ajd.GetAbility("Strike")));

		Toon.cjw.Increase(Arms, 0);
		Toon.cjw.Increase(Arms, 0);
		Toon.ApplyNewTalent();
		Toon.cjv.RemoveLastPoint(2);
		Assert.Equal(0, Toon.cjv.ckl);
		Assert.Equal(Toughness.NbRank - 1, Toon.cjv.GetRank(Toughness));
		Assert.Equal(Toughness.NbRank - 1, Toon.cjv.ckm[Arms.Index]);
	}

	// A toon's chunk is read back as it was written (the party's save writes one per toon): who
	// it is, level and experience, health, talents, its gear's item chunks, cooldowns and quick
	// slots.
	[Fact]
	public void AToonsChunkIsReadBackAsWritten()
	{
		CToon Toon = m_Party.bvt[2];
		m_Party.AddXp(1200, null);
		CItem Sword = NewItem(CItemDesc.Z.B, "Longsword", 4);
		Sword.m_EnchantNum = CGame.ajd.GetEnchantment("Might").afg;
		Toon.cih[(int)global::b.c.F] = Sword;
		Toon.GearUpdated();
		Toon.abo = 33;
		Toon.cii[0].ckc = 8f;
		Toon.cii[0].ckd = (float)m_Game.ale + 5f;
		Toon.cjd[3].Set(NewItem(CItemDesc.Z.C, "HealthPotion", 2));

		string Path = System.IO.Path.Combine(m_Home, "toon.sav");
		CTooFile Fp = CTooFile.Create(Path);
		m_Game.WriteChunk(Fp, CGame.EChunk.Entity, Toon, 0);
		long Size = Fp.GetPosition();
		Fp.Close();

		m_Game.aqa = new System.Collections.Generic.LinkedList<CEntity>();
		CToon Read = new CParty(m_Game).bvt[2];
		Fp = CTooFile.Open(Path, FileAccess.Read);
		m_Game.LoadChunk(Fp, CGame.EChunk.Entity, Read);
		Assert.Equal(Size, Fp.GetPosition());
		Fp.Close();
		Read.SetLevel(((CEntity)Read).B, false);

		Assert.Equal(Toon.cio, Read.cio);
		Assert.Equal(Toon.Num, Read.Num);
		Assert.Equal(2, ((CEntity)Read).B);
		Assert.Equal(200, Read.B);
		Assert.Equal(33, Read.abo);
		Assert.True(Read.cjv.IsSame(Toon.cjv));
		Assert.Equal(1, Read.cjx[1].ckk.acv);
		CItem ReadSword = Read.cih[(int)global::b.c.F];
		Assert.Same(Sword.axi, ReadSword.axi);
		Assert.Equal(4, ((CEntity)ReadSword).B);
		Assert.Same(Sword.GetEnchantment(), ReadSword.GetEnchantment());
		Assert.Equal(Toon.GetAttribute(global::B.i.C), Read.GetAttribute(global::B.i.C));
		Assert.Equal(Toon.cii[0].A, Read.cii[0].A);
		Assert.Equal(5f, Read.cii[0].ckd - (float)m_Game.ale, 3);
		Assert.Equal(Toon.cjd[0].A, Read.cjd[0].A);
		Assert.Same(Toon.cjd[3].cjz, Read.cjd[3].cjz);
		Assert.Equal(2, Read.cjd[3].cka);
		Assert.Contains(Read, m_Game.aqa);
	}

	// The damage rules of a landed hit: a block stops half, a critical hit doubles, armor lowers
	// physical damage; healing stops at the maximum and does not reach the dead.
	[Fact]
	public void DamageAndHealingFollowTheirRules()
	{
		CMob Rat = NewRat();
		CToon Toon = m_Party.bvt[0];
		CAbilityDesc Bite = Rat.GetAbility((CAncestor.t)0);
		Func<global::B.K, float, int> Bitten = (Result, Critical) =>
		{
			Toon.abo = Toon.m_MaxHp;
			UnityEngine.Random.seed = 11;
			CCombatEvent Ce = m_Game.NewCombatEvent(Rat, Toon, Bite, Bite.GetDamageType(null), null, Result);
			Rat.DamageTarget(((CEntity)Toon).B, CAncestor.k_Critical, Ce, null, Critical);
			Assert.Equal(Critical > 0f, Ce.aee);
			Assert.Equal(Toon.m_MaxHp - Ce.aea, Toon.abo);
			return Ce.aea;
		};
		int Normal = Bitten(global::B.K.D, 0f);
		Assert.True(Normal > 0);
		Assert.InRange(Bitten(global::B.K.c, 0f), Normal / 2, Normal / 2 + 1);
		Assert.InRange(Bitten(global::B.K.D, 1f), Normal * 2 - 1, Normal * 2 + 1);

		CItem Cap = NewItem(CItemDesc.Z.b, "LeatherCap", 200);
		Toon.cih[(int)global::b.c.A] = Cap;
		Toon.GearUpdated();
		float Stopped = Toon.GetAttributeRatio(global::B.i.i, ((CEntity)Rat).B);
		Assert.True(Stopped > 0.1f);
		Assert.InRange(Bitten(global::B.K.D, 0f), Normal * (1f - Stopped) - 1f, Normal * (1f - Stopped) + 1f);

		Toon.abo = Toon.m_MaxHp - 5;
		CCombatEvent Heal = m_Game.NewCombatEvent(Toon, Toon, null, global::B.j.A, null, global::B.K.D);
		Heal.DoHealing(50f, 1.5f, 0f);
		Assert.Equal(Toon.m_MaxHp, Toon.abo);
		Assert.Equal(global::B.K.F, Heal.ady);
		Toon.abo = 0;
		m_Game.NewCombatEvent(Toon, Toon, null, global::B.j.A, null, global::B.K.D).DoHealing(50f, 1.5f, 0f);
		Assert.Equal(0, Toon.abo);
	}

	// The ability queue: three entries, the fourth is refused; the secondary click takes the last
	// entry of an ability back; the entries aimed at a mob leave with it; the dead queue nothing.
	[Fact]
	public void TheAbilityQueueHoldsThreeEntries()
	{
		CToon Toon = m_Party.bvt[0];
		CMob Rat = NewRat();
		CMob Other = NewRat();
		CAncestor.t Taunt = Toon.GetAbilityIndex(CGame.ajd.GetAbility("Taunt"));
		Assert.True(Toon.Enqueue(Taunt, Rat, null));
		Assert.True(Toon.Enqueue(Taunt, Other, null));
		Assert.True(Toon.Enqueue(Taunt, Rat, null));
		Assert.True(Toon.QueueFull());
		Assert.False(Toon.Enqueue(Taunt, Rat, null));

		Toon.Dequeue(Taunt);
		Assert.Equal(Taunt, Toon.GetQueuedAbility(1));
		Assert.Equal(CAncestor.t.A, Toon.GetQueuedAbility(2));
		Toon.ClearAbilityQueue(Rat, false, null);
		Assert.Equal(Taunt, Toon.GetQueuedAbility(0));
		Assert.Same(Other, Toon.cjf[0]);
		Assert.Equal(CAncestor.t.A, Toon.GetQueuedAbility(1));

		Toon.abo = 0;
		Assert.False(Toon.Enqueue(Taunt, Rat, null));
	}

	// A talent's text shows an absolute chance effect in percent: Guard's 0.05 more blocked chance is 5%.
	[Fact]
	public void ABlockedChanceEffectShowsInPercentInATalentsText()
	{
		string Ini = Path.Combine(m_Home, "Ini");
		Directory.CreateDirectory(Ini);
		File.WriteAllText(Path.Combine(Ini, "Abilities.ini"), File.ReadAllText(Path.Combine(StartProcess.DataFolder(), "Ini", "Abilities.ini"))
			+ "\r\n[Guard]\r\nEffect = Ability:Strike BlockedChance\r\nEffect+ = 0.05\r\n");
		File.WriteAllText(Path.Combine(Ini, "TalentParts.ini"), "[Toughness]\r\nApply = Sturdiness\r\n[Guarded]\r\nApply = Guard\r\n");
		File.WriteAllText(Path.Combine(Ini, "SpecWarrior-ArmsTalents"), "[Toughness]\r\nPart = Toughness 2, Guarded\r\n");
		CSpecialization.Talent Toughness = (CGame.ajd = new CGameDb()).GetClass("Warrior").adq[1].Talents[0];
		Assert.Equal(CGui.ColorTag("5%", false), Toughness.FormatDescriptionSub("{Guard}", 1, m_Party.bvt[1]));
	}

	// The voice a made character was given (the character page) is not given again to a
	// member of its gender whose voice is chosen automatically; Sound.ini has one male voice.
	[Fact]
	public void AGivenVoiceIsNotGivenAgainAutomatically()
	{
		CCharacter Voiced = new CCharacter(CGame.ajd.GetCharacter("Corwin"));
		Voiced.B = CSoundEngine.bzc[0][0];
		m_Party.bvt[0].SetCharacter(Voiced, false);
		m_Party.bvt[1].SetCharacter(CGame.ajd.GetCharacter("Aldric"), false);

		m_Party.AutoAssignVoices();
		Assert.Equal(CSoundEngine.bzc[0][0], m_Party.bvt[0].ciq);
		Assert.Null(m_Party.bvt[1].ciq);
	}

	// A talent with abilities but no part (SpecWarrior-ArmsTalents) shows its TalentX tag as an error text.
	[Fact]
	public void ATalentWithNoPartShowsItsTalentXTag()
	{
		Directory.CreateDirectory(Path.Combine(m_Home, "Ini"));
		File.WriteAllText(Path.Combine(m_Home, "Ini", "SpecWarrior-ArmsTalents"), "[Toughness]\r\nPart = Toughness 2\r\n[Rage]\r\nAbility = Strike\r\n");
		CSpecialization.Talent Rage = new CGameDb().GetClass("Warrior").adq[1].Talents[1];
		Assert.Equal("+{Talent 'Rage' doesn't have any part!}", Rage.FormatDescriptionSub("+{TalentX}", 1, m_Party.bvt[1]));
	}

	// A talent part's condition (TalentParts.ini) takes "Not" before its value: Weak holds below half health.
	[Fact]
	public void ATalentConditionIsNegatedByNot()
	{
		CTalentDesc Weak = PartWith("Condition = HpRatio Not 0.5");
		CToon Hurt = m_Party.bvt[0], Whole = m_Party.bvt[1];
		Hurt.abo = Hurt.m_MaxHp / 4;
		Assert.True(Weak.Match(Hurt, null, null, default, Whole, null));
		Assert.False(Weak.Match(Whole, null, null, default, Hurt, null));
	}

	// A condition on both sides (CondTgt = Self, Target) holds when either side meets it.
	[Fact]
	public void ATalentConditionOnBothSidesHoldsForEither()
	{
		CTalentDesc EitherWeak = PartWith("Condition = HpRatio -0.5\r\nCondTgt = Self, Target");
		CToon Hurt = m_Party.bvt[0], Whole = m_Party.bvt[1];
		Hurt.abo = Hurt.m_MaxHp / 4;
		Assert.True(EitherWeak.Match(Whole, null, null, default, Hurt, null));
		Assert.False(EitherWeak.Match(Whole, null, null, default, Whole, null));
	}

	// The user's TalentParts.ini: the shipped Toughness and a part with the given lines, the database made again.
	CTalentDesc PartWith(string Lines)
	{
		Directory.CreateDirectory(Path.Combine(m_Home, "Ini"));
		File.WriteAllText(Path.Combine(m_Home, "Ini", "TalentParts.ini"), "[Toughness]\r\nApply = Sturdiness\r\n[Test]\r\nApply = Sturdiness\r\n" + Lines + "\r\n");
		return (CGame.ajd = new CGameDb()).GetTalentPart("Test");
	}
}
