using System;
using System.IO;
using System.Runtime.CompilerServices;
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
		CTooFile.m_DataPath = DataFolder();
		UnityEngine.Random.seed = 7;

		m_Game = new GameObject("Game").AddComponent<CGame>();
		CGame.m_Game = CEntity.A = CDot.m_Game = CDotList.m_Game = CGroup.asl = m_Game;
		m_Game.anb.a = m_Game.anb.B = 1f;
		CGame.ajn = new CTooIni();
		CToon.m_BaseConstant = new CInterpreter.f(6.0);
		CGame.ajd = new CGameDb();
		CSoundEngine.Init(16);
		m_Game.alu = CToo.NewArray<CCombatEvent>(100);
		m_Game.amf = new CDotList();
		m_Game.akq = new CStory();
		m_Game.ako = m_Party = new CParty(m_Game);
		m_Party.NbAlive = m_Party.bvt.Length;
	}

	public void Dispose()
	{
		if (Directory.Exists(m_Home)) Directory.Delete(m_Home, true);
	}

	static string DataFolder([CallerFilePath] string here = "")
	{
		return Path.GetFullPath(Path.Combine(Path.GetDirectoryName(here), "..", "data"));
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

	// J2: a character made in the creation pages takes a place in the party (the character page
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

	// J9: gear goes from the inventory onto a toon and back (a swapped piece returns to the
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
}
