using System;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

// The player's jobs (fight, talents, achievements and stats) on the shipped dungeon
// "Guardians", in the game scene the start builds: level 2 holds a rat at row 3, column 4.
public class FightJobsTests : IDisposable
{
	readonly string m_Home = Path.Combine(Path.GetTempPath(), "fight-test-" + Guid.NewGuid().ToString("N"));
	CGame m_Game;
	CMap m_Map;

	public FightJobsTests()
	{
		InProcessGame.Begin(m_Home);
	}

	public void Dispose()
	{
		InProcessGame.End(m_Home);
	}

	static void Run(int Frames)
	{
		for (int i = 0; i < Frames; i++) Host.Frame();
	}

	void StartGame()
	{
		InProcessGame.LoadGame();
		m_Game = CGame.Get();
		m_Map = m_Game.akp;
		// The party creation menu opens: the default party, as the start's click makes it.
		Run(60);
		Click(512, 354);
		Run(60);
	}

	CMobGroup RatGroup()
	{
		return m_Map.GetCell(new CLocation(1, 3, 4, b.v.C, false)).bdz;
	}

	static void Key(KeyCode Key)
	{
		HostInput.KeyDown(Key);
		Host.Frame();
		HostInput.KeyUp(Key);
		Host.Frame();
	}

	static void Click(float X, float Y, int Button = 0)
	{
		HostInput.MouseMove(X, Y);
		HostInput.MouseDown(Button);
		Host.Frame();
		HostInput.MouseUp(Button);
		Host.Frame();
	}

	// The party stands two cells west of the rat, facing it: close enough to be seen.
	CMobGroup MeetTheRat()
	{
		StartGame();
		CMobGroup Group = RatGroup();
		m_Game.ako.SetLocation(new CLocation(1, 3, 2, b.v.a, false));
		return Group;
	}

	static bool Drawn(string Text)
	{
		return HostInput.FormatLastFrame().Contains(Text);
	}

	int Hurt()
	{
		int Lost = 0;
		foreach (CToon Toon in m_Game.ako.bvt) Lost += Toon.m_MaxHp - Toon.abo;
		return Lost;
	}

	// The rat sees the party two cells away and comes to bite; Tab targets it (its frame
	// shows), the attack icon sets the party on it, the action bar's first hotkey casts the first
	// toon's Taunt; the front toons' swings kill it, and each toon gets its experience.
	[Fact]
	public void TheRatAttacksIsTargetedAndFoughtAndItsDeathGivesExperience()
	{
		CMobGroup Group = MeetTheRat();
		for (int i = 0; i < 20 && Hurt() == 0; i++) Run(60);
		Assert.Equal(CMobGroup.e.b, Group.buo);
		Assert.True(Hurt() > 0);

		Key(KeyCode.Tab);
		Assert.Same(Group.bun.A, CGuiSelectable.A.avz);
		Assert.True(Drawn("\"200 / 200\""));
		Click(426, 661);
		Run(5);
		Assert.True(Drawn("[StopAttack"));
		CToon Tank = m_Game.ako.bvt[0];
		CAncestor.t Taunt = Tank.GetAbilityIndex(CGame.ajd.GetAbility("Taunt"));
		Key(KeyCode.Alpha1);
		Assert.Equal(Taunt, Tank.GetQueuedAbility(0));
		for (int i = 0; i < 600 && Tank.cii[(int)Taunt].ckd <= m_Game.ale; i++) Run(1);
		Assert.True(Tank.cii[(int)Taunt].ckd > m_Game.ale);

		for (int i = 0; i < 60 && Group.bun.Count > 0; i++) Run(60);
		Assert.Equal(0, Group.bun.Count);
		Assert.All(m_Game.ako.bvt, Toon => Assert.Equal(5, Toon.B));
		Assert.Equal(1f, m_Game.ako.Stats[(int)CParty.Stat.Hit]);
		Assert.True(Drawn("5 experience for Rat (level 1)"));
	}

	// With nothing to hit back, the rat's bites fell every toon, and the game over screen
	// follows.
	[Fact]
	public void EveryoneDeadEndsInTheGameOverScreen()
	{
		MeetTheRat();
		foreach (CToon Toon in m_Game.ako.bvt) Toon.abo = 1;
		for (int i = 0; i < 60 && m_Game.ako.NbAlive > 0; i++) Run(60);
		Assert.Equal(0, m_Game.ako.NbAlive);
		Run(300);
		Assert.True(Drawn("Game Over"));
	}

	// The first level gained opens its dialog (its Ok closes it); the talent panel (key T)
	// shows the toon's new point and its talents' ranks.
	[Fact]
	public void AFirstLevelUpOpensItsDialogAndItsPointIsSpentInTheTalentPanel()
	{
		StartGame();
		m_Game.ako.AddXp(1000, null);
		Assert.True(m_Game.akq.IsDialogRunning());
		CToon Toon = m_Game.ako.bvt[0];
		Assert.Equal(1, Toon.cjv.ckl);

		Click(37, 655);
		Assert.False(m_Game.akq.IsDialogRunning());
		Key(KeyCode.T);
		Assert.True(m_Game.k);
		Assert.True(Drawn("Talent points: 1"));
		Assert.True(Drawn("\"<b>1/3</b>\""));

		// A left click on Toughness (the Protection tree's first talent) learns a rank in the
		// edited set during the release frame, after its label is drawn: the next frame shows it.
		Click(416, 271);
		Run(1);
		Assert.True(Drawn("\"<b>2/3</b>\""));
		Assert.True(Drawn("Talent points: 0"));
		CSpecialization.Talent Toughness = Toon.cia.adq[0].Talents[0];
		Assert.Equal(1, Toon.cjv.GetRank(Toughness));

		// Confirm applies it to the toon.
		Click(717, 130);
		Run(1);
		Assert.Equal(2, Toon.cjv.GetRank(Toughness));
		Assert.Equal(0, Toon.cjv.ckl);
		Assert.False(Drawn("[ConfirmChanges]"));
	}

	static CItem NewItem(CItemDesc.Z Type, string Name)
	{
		return new CItem(CGame.ajd.GetItem(Type, Name), 1, CItemDesc.cb.a, 0, -1, 0, 0, null, CItemDesc.AffixTable.e);
	}

	// The rat has come to bite: the party is in the fight.
	CMobGroup FightTheRat()
	{
		CMobGroup Group = MeetTheRat();
		for (int i = 0; i < 20 && Hurt() == 0; i++) Run(60);
		return Group;
	}

	// A right click on the rat (its lower half, in front of the party) targets it and sets
	// the party on it; with a second rat in the group Shift+Tab steps back to the other one; the
	// attack icon stops the attack.
	[Fact]
	public void ARightClickTargetsAMobShiftTabStepsBackAndTheIconStopsTheAttack()
	{
		CMobGroup Group = FightTheRat();
		Group.Add(0, 1, b.W.a);
		Click(512, 450, 1);
		Run(1);
		CMob Clicked = CGuiSelectable.A.avz as CMob;
		Assert.Same(Group, Clicked.MobGroup);
		Assert.True(Drawn("[StopAttack]"));

		HostInput.KeyDown(KeyCode.LeftShift);
		Key(KeyCode.Tab);
		HostInput.KeyUp(KeyCode.LeftShift);
		Assert.Same(Clicked == Group.bun.A ? Group.bun.A.a : Group.bun.A, CGuiSelectable.A.avz);

		Click(426, 661);
		Run(1);
		Assert.True(Drawn("[Attack"));
		Assert.False(Drawn("[StopAttack]"));
	}

	// A click on Strike in the second toon's bar queues it, twice; a right click (the
	// secondary use) takes one back, and its hotkey (Shift+1) with the SecondaryUse key (Alt) the
	// other.
	[Fact]
	public void AnAbilityClickedIsQueuedAndTheSecondaryUseTakesItBack()
	{
		FightTheRat();
		Key(KeyCode.Tab);
		CToon Toon = m_Game.ako.bvt[1];
		CAncestor.t Strike = Toon.GetAbilityIndex(CGame.ajd.GetAbility("Strike"));
		// Busy for a minute: what is queued stays queued.
		Toon.abq = m_Game.ale + 60d;
		Click(682, 704);
		Click(682, 704);
		Assert.Equal(Strike, Toon.GetQueuedAbility(1));
		Click(682, 704, 1);
		Assert.Equal(Strike, Toon.GetQueuedAbility(0));
		Assert.Equal(CAncestor.t.A, Toon.GetQueuedAbility(1));

		HostInput.MouseMove(512, 200);
		HostInput.KeyDown(KeyCode.LeftShift);
		HostInput.KeyDown(KeyCode.LeftAlt);
		Key(KeyCode.Alpha1);
		HostInput.KeyUp(KeyCode.LeftAlt);
		HostInput.KeyUp(KeyCode.LeftShift);
		Assert.Equal(CAncestor.t.A, Toon.GetQueuedAbility(0));
	}

	// Taunt costs 10 mana: with 9 left its click is refused ("Not enough mana"), with 10
	// it is queued.
	[Fact]
	public void AnAbilityIsRefusedWithoutEnoughMana()
	{
		FightTheRat();
		Key(KeyCode.Tab);
		CToon Tank = m_Game.ako.bvt[0];
		Tank.abp = 9;
		Tank.abq = m_Game.ale + 60d;
		Click(341, 704);
		Assert.Equal(CAncestor.t.A, Tank.GetQueuedAbility(0));
		Assert.True(Drawn("Not enough mana"));
		Tank.abp = 10;
		Click(341, 704);
		Assert.Equal(Tank.GetAbilityIndex(CGame.ajd.GetAbility("Taunt")), Tank.GetQueuedAbility(0));
	}

	// The quick consumable key (R) takes the potion picked up; a click on the third toon's
	// portrait drinks it on that toon, who is healed.
	[Fact]
	public void AQuickConsumableIsDrunkByTheToonChosen()
	{
		StartGame();
		Assert.True(m_Game.DropToInventory(NewItem(CItemDesc.Z.C, "HealthPotion"), true));
		CToon Toon = m_Game.ako.bvt[2];
		Toon.abo = 10;
		Key(KeyCode.R);
		Click(384, 746);
		Run(2);
		Assert.Equal(70, Toon.abo);
	}

	// On the talent panel (key T) Taunt is dragged from the Protection tree onto the first
	// toon's third bar slot; the closed panel leaves it drawn there and its hotkey (3) casts it.
	[Fact]
	public void AnAbilityDraggedFromTheTalentPanelOntoTheBarIsCastByItsHotkey()
	{
		FightTheRat();
		CToon Tank = m_Game.ako.bvt[0];
		Key(KeyCode.T);
		HostInput.MouseMove(357, 271);
		HostInput.MouseDown(0);
		Run(3);
		HostInput.MouseMove(256, 704);
		Run(3);
		HostInput.MouseUp(0);
		Run(3);
		Key(KeyCode.T);
		CAncestor.t Taunt = Tank.GetAbilityIndex(CGame.ajd.GetAbility("Taunt"));
		Assert.Equal(Taunt, Tank.cjd[2].A);
		Assert.True(Drawn("Texture 237,685,39,39 [Taunt]"));

		Key(KeyCode.Tab);
		Tank.abq = m_Game.ale + 60d;
		Key(KeyCode.Alpha3);
		Assert.Equal(Taunt, Tank.GetQueuedAbility(0));
	}

	// Space freezes the fight (time stands, the rat bites no more), Space again resumes it.
	[Fact]
	public void ActivePauseFreezesTheFightAndResumesIt()
	{
		FightTheRat();
		Key(KeyCode.Space);
		Assert.True(m_Game.ActivePaused());
		Assert.Equal(0f, Time.timeScale);
		int Lost = Hurt();
		Run(600);
		Assert.Equal(Lost, Hurt());
		Key(KeyCode.Space);
		Assert.False(m_Game.ActivePaused());
		for (int i = 0; i < 20 && Hurt() == Lost; i++) Run(60);
		Assert.True(Hurt() > Lost);
	}

	// Strike leaves a bleed on the rat (a dot of 3 ticks in the game's dot list) that hurts
	// it after the blow.
	[Fact]
	public void StrikeLeavesADotThatHurtsTheRatOverTime()
	{
		CMobGroup Group = FightTheRat();
		CMob Rat = Group.bun.A as CMob;
		Key(KeyCode.Tab);
		Click(682, 704);
		for (int i = 0; i < 600 && m_Game.amf.Count == 0; i++) Run(1);
		CDot Dot = m_Game.amf.A as CDot;
		Assert.Same(Rat, Dot.m_Target);
		Assert.Equal("Strike", Dot.m_Ability.yv);
		int Hp = Rat.abo;
		for (int i = 0; i < 300 && m_Game.amf.Count > 0; i++) Run(1);
		Assert.Equal(0, m_Game.amf.Count);
		Assert.True(Rat.abo < Hp);
	}

	// The loot the rat carries falls into its cell when it dies.
	[Fact]
	public void AKilledMobDropsItsLoot()
	{
		CMobGroup Group = FightTheRat();
		CMob Rat = Group.bun.A as CMob;
		CLevel.m Cell = Rat.MobGroup.asr;
		// As the editor gives a mob its loot.
		Rat.brm = new CChainList();
		Rat.brm.Add(new CLoot(CGame.ajd.GetItem(CItemDesc.Z.a, "Bone"), 1, CItemDesc.cb.a, 0));
		Rat.abo = 1;
		Key(KeyCode.Tab);
		Click(426, 661);
		for (int i = 0; i < 60 && Group.bun.Count > 0; i++) Run(60);
		Assert.Equal("Bone", (Cell.bdp.A as CItem).axi.axu);
	}

	// The kill reaches the achievements (first blood unlocked, one kill counted; with no
	// Steam they stay in the session) and the party's own count of hits is in its save.
	[Fact]
	public void AKillUnlocksItsAchievementAndThePartysStatsAreSaved()
	{
		CMobGroup Group = FightTheRat();
		var Unlocked = (System.Collections.Generic.HashSet<global::B.l>)typeof(CAchievements).GetField("m_Unlocked", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).GetValue(null);
		var Stats = (System.Collections.Generic.Dictionary<global::B.M, int>)typeof(CAchievements).GetField("m_Stats", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).GetValue(null);
		int Kills;
		Stats.TryGetValue(global::B.M.B, out Kills);
		(Group.bun.A as CMob).abo = 1;
		Key(KeyCode.Tab);
		Click(426, 661);
		for (int i = 0; i < 60 && Group.bun.Count > 0; i++) Run(60);
		Assert.Contains(global::B.l.A, Unlocked);
		Assert.Equal("1stBlood", CGameDb.AchievementNames[(int)global::B.l.A]);
		Assert.Equal(Kills + 1, Stats[global::B.M.B]);
		Assert.Equal("NbKill", CGameDb.StatNames[(int)global::B.M.B]);

		Key(KeyCode.F5);
		m_Game.ako.Stats[(int)CParty.Stat.Hit] = 0f;
		Key(KeyCode.F9);
		for (int i = 0; i < 400 && (CGame.Get() == m_Game || CGame.Get().aqb > 0 || CGame.Get().SequentialLoadingInProgress()); i++) Host.Frame();
		Assert.Equal(1f, CGame.Get().ako.Stats[(int)CParty.Stat.Hit]);
	}

	// The home's copy of a shipped ini with more at its end (the game reads it instead).
	void AddToIni(string Name, string Text)
	{
		Directory.CreateDirectory(Path.Combine(m_Home, "Ini"));
		File.WriteAllText(Path.Combine(m_Home, "Ini", Name), File.ReadAllText(Path.Combine(StartProcess.DataFolder(), "Ini", Name)) + Text);
	}

	// An archer (the home's Mobs.ini and Abilities.ini: the rat's model, a shot of the
	// shipped Arrow), put in the rat's place as the editor and a script's SpawnMob place a group,
	// shoots the party two cells away: the arrow flies to it and hurts the toon whose trigger it
	// enters.
	[Fact]
	public void AnArchersArrowFliesToThePartyAndHurtsAToon()
	{
		AddToIni("Mobs.ini", "\n[Archer]\nModel = Rat\nAbility = Shoot\n");
		AddToIni("Abilities.ini", "\n[Shoot]\nSpeed = 2\nDmg = BaseDps * AbSpeed\nMinRange = 3\nMaxRange = 20\nProjType = Arrow\n");
		StartGame();
		CLevel Level = m_Map.GetLevel(1);
		Level.SetMob(3 - Level.ayz, 4 - Level.d, CEnv.p.D, 1, 1, CGame.ajd.GetMob("Archer").bsp + 1, CLevel.GetOppositeWall(b.v.a), CMobGroup.e.a, 4, 1, -1, false);
		CMob Archer = RatGroup().bun.A as CMob;
		m_Game.ako.SetLocation(new CLocation(1, 3, 2, b.v.a, false));

		for (int i = 0; i < 600 && m_Game.m_ActiveList.Count == 0; i++) Run(1);
		CProjectile Arrow = (m_Game.m_ActiveList.A as CEntity).afp.GetComponent<CProjectile>();
		Assert.Equal("Arrow", Arrow.Desc.Name);
		Assert.Same(Archer, Arrow.Owner);
		float Far = (Arrow.transform.position - m_Game.ako.ast).magnitude;
		Run(5);
		Assert.True((Arrow.transform.position - m_Game.ako.ast).magnitude < Far - 1f);
		for (int i = 0; i < 60 && m_Game.m_ActiveList.Count > 0; i++) Run(1);
		Assert.Equal(0, m_Game.m_ActiveList.Count);
		// What the roll at the shot left to hit; the archer keeps shooting.
		for (int i = 0; i < 10 && Hurt() == 0; i++) Run(60);
		Assert.True(Hurt() > 0);
	}

	// With Strike asking for an axe (the home's Abilities.ini), the second toon's click on it
	// with a sword is refused ("Requires Axe") and queues nothing.
	[Fact]
	public void AnAbilityIsRefusedForTheWrongWeapon()
	{
		Directory.CreateDirectory(Path.Combine(m_Home, "Ini"));
		File.WriteAllText(Path.Combine(m_Home, "Ini", "Abilities.ini"),
			File.ReadAllText(Path.Combine(StartProcess.DataFolder(), "Ini", "Abilities.ini")).Replace("[Strike]\n", "[Strike]\nWeaponKd = Axe\n"));
		StartGame();
		CToon Toon = m_Game.ako.bvt[1];
		CItem Sword = NewItem(CItemDesc.Z.B, "Longsword");
		Assert.True(m_Game.DropToInventory(Sword, true));
		m_Game.Equip(Toon, Sword.axi, m_Game.ako.GetInventorySmallestStackIndex(Sword));
		Toon.abq = m_Game.ale + 60d;
		Click(682, 704);
		Assert.True(Drawn("\"Requires Axe\""));
		Assert.Equal(CAncestor.t.A, Toon.GetQueuedAbility(0));
	}

	// A quick save made while the rat had two abilities (the home's Mobs.ini) is quick-loaded
	// with the shipped database (one ability): the rat's fields after its cooldowns (aggressor,
	// threats, rotation, animation) come back as saved.
	[Fact]
	public void ASaveWithMoreCooldownsThanTheRatNowHasLoadsTheRatAsSaved()
	{
		string Mobs = Path.Combine(m_Home, "Ini", "Mobs.ini");
		Directory.CreateDirectory(Path.GetDirectoryName(Mobs));
		File.WriteAllText(Mobs, File.ReadAllText(Path.Combine(StartProcess.DataFolder(), "Ini", "Mobs.ini")).Replace("Ability\t\t=\tBite", "Ability = Bite, Attack"));
		StartGame();
		Func<CMob, string> Fields = Mob => (Mob.Aggressor == null) + " " + string.Join(",", Mob.Threats) + " " + Mob.Rotation + " " + Mob.CurAnim;
		CMob Rat = RatGroup().bun.A as CMob;
		Assert.Equal(2, Rat.CoolDowns.Length);
		Key(KeyCode.F5);
		string Saved = Fields(Rat);

		File.Delete(Mobs);
		CGame.ajd = null;
		Key(KeyCode.F9);
		for (int i = 0; i < 400 && (CGame.Get() == m_Game || CGame.Get().aqb > 0 || CGame.Get().SequentialLoadingInProgress()); i++) Host.Frame();
		m_Map = CGame.Get().akp;
		Rat = RatGroup().bun.A as CMob;
		Assert.Single(Rat.CoolDowns);
		Assert.Equal(Saved, Fields(Rat));
	}

	// The rat's model with two skins, the first without a mesh (the death particles as the
	// engine's prefab holds them): its death spawns the particles on the other skin.
	[Fact]
	public void AKilledRatsDeathParticlesSkipASkinWithoutMesh()
	{
		Host.RegisterPrefab("Particles/PS-Death", go => {
			go.AddComponent<ParticlePlayground.PlaygroundParticlesC>().particleCount = 100;
			go.AddComponent<MeshRenderer>();
		});
		Host.RegisterPrefab("Models/Mob/Rat", go => {
			go.AddComponent<Animation>();
			go.AddComponent<Rigidbody>().isKinematic = true;
			go.AddComponent<BoxCollider>().isTrigger = true;
			foreach (string Skin in new[] { "NoMesh", "Body" })
			{
				GameObject Child = new GameObject(Skin);
				Child.transform.parent = go.transform;
				Child.AddComponent<SkinnedMeshRenderer>().sharedMesh = Skin == "Body" ? new Mesh() : null;
			}
		});
		CMob Rat = MeetTheRat().bun.A as CMob;
		Transform Model = Rat.afp;
		Rat.ApplyDamage(m_Game.ako.bvt[0], null, 100000);
		Run(60);
		ParticlePlayground.PlaygroundParticlesC Particles = Model.GetComponentInChildren<ParticlePlayground.PlaygroundParticlesC>();
		Assert.NotNull(Particles);
		Assert.Equal("Body", Particles.skinnedWorldObject.transform.name);
		Assert.Equal(100, Particles.particleCount);
	}

	// Two rats beside a group of three (placed as the editor places groups): the two have room
	// for two more, so the merge fails and each group keeps its own rats in their own corners.
	[Fact]
	public void AMergeWithNoRoomForAllGivesTheOtherGroupItsRatsBack()
	{
		StartGame();
		CLevel Level = m_Map.GetLevel(1);
		int Rat = CGame.ajd.GetMob("Rat").bsp + 1;
		Level.SetMob(3 - Level.ayz, 3 - Level.d, CEnv.p.D, 1, 2, Rat, b.v.a, CMobGroup.e.a, 4, 1, -1, false);
		Level.SetMob(3 - Level.ayz, 4 - Level.d, CEnv.p.D, 1, 3, Rat, b.v.a, CMobGroup.e.a, 4, 1, -1, false);
		CMobGroup Two = m_Map.GetCell(new CLocation(1, 3, 3, b.v.C, false)).bdz, Three = RatGroup();
		var Corners = Two.bun.Cast<CMob>().Concat(Three.bun.Cast<CMob>()).ToDictionary(Mob => Mob, Mob => Mob.afs);
		Assert.False(Two.Merge(Three.asr));
		Assert.Equal(2, Two.bun.Count);
		Assert.Equal(3, Three.bun.Count);
		foreach (CMob Mob in Two.bun) Assert.Same(Two, Mob.MobGroup);
		foreach (CMob Mob in Three.bun) Assert.Same(Three, Mob.MobGroup);
		foreach (var Corner in Corners) Assert.Equal(Corner.Value, Corner.Key.afs);
	}
}
