/*
 * Models a four-character party that moves cell by cell through levels of cells and walls. It also
 * owns the party's shared inventory, key ring, quick consumables, loot rotation and light. Input
 * arrives through Process(Command), which either starts a move or turn at once or stores it in
 * CommandBuffer or QueuedCommand. Process() is then called on every update: it animates the step,
 * handles falling, head bob, level changes and cell effects, replays one stored command when the
 * current one ends, and runs each toon's own Process and regeneration. The constructor binds the
 * static CGroup.asl and CGroup.asm shared by every group, so it must run before any party method.
 * Save and Load handle the same fields in the same order, and Export and Import stop at the same
 * point.
 */
using UnityEngine;
using System.Collections;

internal class CParty : CGroup
{
	/// <summary>
	/// Fixed sizes: MaxToon sets the toon array length and Inventory the slot count, which
	/// CalculateCarryWeight also loops over as a literal 84.
	/// </summary>
	internal enum Limit
	{
		MaxToon = 4,  // Maximum characters in party
		NumItem = 6,
		StartNumInventory = 12,
		InventoryRows = 7,
		Inventory = 84,
	};
	/// <summary>
	/// Indexes AttackedTime; Max is the array length, not a direction.
	/// </summary>
	internal enum AttackDirection
	{
		Left,
		Front,
		Right,
		Max,
	};
	/// <summary>
	/// Indexes the Stats array; Max is its length, and the constructor asserts that StatNames has
	/// exactly that many entries.
	/// </summary>
	internal enum Stat
	{
		Created, // Created a new party
		Walk, // Count number of steps
		Hit,
		Max,
	};
	/// <summary>
	/// Chooses how Process(Command) keeps input that arrives while a move or turn is running:
	/// Queued stores up to five presses in CommandBuffer, Timed keeps one QueuedCommand with an
	/// expiry time, and None drops it.
	/// </summary>
	internal enum BufferingMode
	{
		None,
		Timed,
		Queued,
		Max,
	};
	/// <summary>
	/// Progress through the TrackHpLoss cell markers read in Process(): None until a #Start marker,
	/// Started until #Mid, Middle until #End.
	/// </summary>
	internal enum TrackState
	{
		None,
		Started,
		Middle,
	};

	/// <summary>
	/// Load reads the extra block after the stats only when the decoded version reaches this value;
	/// Save marks its files with -2, which Load decodes as version 2.
	/// </summary>
	const int SaveVersion = 2;
	
	internal CToon[] bvt; // List of player characters
	
	// Inventory:
	internal c.l[] InventorySlots;
	internal int NbFreeInventorySlot; // Number of free inventory slots
	internal int B; // Max level seen by player

	internal Vector3 HeadMotion; // Current head motion (important with Head Bob)
	internal c.j QueuedCommand; // Command Queue for party
	internal c.j[] CommandBuffer; // Command Buffering memory for player
	internal BufferingMode CommandBufferingMode; // Command Buffering mode
	internal double QueuedCommandEndTime; // End of Command Buffering time
	internal double LastUpdateTime;
	internal double SavedTime1;
	internal double SavedTime2;
	/// <summary>
	/// Head bob state driven by Process(): the phase advances while HeadBobAmount decays, and each
	/// moving update sets the speed to 6 and the amount to 1 again.
	/// </summary>
	internal float HeadBobPhase;
	internal float HeadBobAmount;
	internal float HeadBobSpeed;
	/// <summary>
	/// FallStartHeight records where the current fall began, and FallSpeed is zero while standing;
	/// landing uses both to compute damage and the landing dip.
	/// </summary>
	internal float FallStartHeight;
	internal float FallSpeed;
	/// <summary>
	/// Set to 6 for moves (lower when overweight) and 3.5 for turns by Process(Command), then
	/// scaled there by SpeedScale.
	/// </summary>
	internal float MoveSpeed;
	internal float AmbientLightRange;
	/// <summary>
	/// When set, the running move is a short bump toward the wall that returns to the start cell.
	/// </summary>
	internal bool MoveBlocked;
	internal bool Fighting;

	internal int AverageLevel;
	internal int NbAlive;
	/// <summary>
	/// Number of used entries in CommandBuffer; a blocked move or ClearQueuedCommand resets it to
	/// zero, which discards stored input.
	/// </summary>
	internal int NbBufferedCommand;
	internal int CurrentLevel;
	/// <summary>
	/// Restored only from version 2 saves; LevelAchievement compares CurrentLevel against it.
	/// </summary>
	internal int LevelAchievementThreshold;
	internal int TrackedHpLoss;

	/// <summary>
	/// MainToon to FourthToon and the three role indices are positions in bvt; Swap remaps each of
	/// them so they keep pointing at the same characters.
	/// </summary>
	internal int MainToon;
	internal int SecondToon;
	internal int ThirdToon;
	internal int FourthToon;
	internal int FirstRoleToon;
	internal int ThirdRoleToon;
	internal int SecondRoleToon;

	/// <summary>
	/// Keys kept outside the slot inventory; the entries are CItem objects linked through
	/// CChainElement.
	/// </summary>
	internal CChainList KeyRing;
	internal GameObject PartyObject;
	internal float InventoryWeight;
	internal CItem QuickConsumableA;
	internal CItem QuickConsumableB;
	internal int NbTarget;
	internal Light PartyLight;
	internal Color AmbientLightColor;
	internal CLightAnim LightAnim;
	/// <summary>
	/// Per direction, the time until which the party counts as attacked from that side; Attacked
	/// sets it 1.5 past CGroup.asl.ale.
	/// </summary>
	internal double[] AttackedTime;
	/// <summary>
	/// Reused by Process() to hold the location of the cell faced across a see-through wall, turned
	/// to look back at the party.
	/// </summary>
	internal CLocation bww;
	internal CLevel FacingLevel;
	internal CLevel.m FacingCell;
	internal int LastFootStep;
	internal TrackState HpLossTrack;

	internal bool[] LootSlotUsed; // Be able to distribute items evenly
	/// <summary>
	/// Toons not yet given a drop in the current loot round; RandomLoot refills it to bvt.Length
	/// when it reaches zero.
	/// </summary>
	internal int NbLootSlotLeft;
	internal float[] Stats;
	internal bool AttackStopVisible;
	internal bool PlayerControlled = true;
	internal int PreviousFootStep = 1;
	/// <summary>
	/// RandomLoot toggles this between 0 and 1 for first attempts on mobs whose brb.btr is zero or
	/// less, so only every second such drop goes ahead; the start value of 1 lets the first one
	/// through.
	/// </summary>
	internal int LootCounter = 1;

	internal static c.j[] bvr = { global::c.j.A, global::c.j.c, global::c.j.a, global::c.j.D, global::c.j.C, global::c.j.b, global::c.j.B, global::c.j.E, global::c.j.d, global::c.j.A };
	internal static string[] FootSteps = {"FootStep#1","FootStep#2","FootStep#3","FootStep#4","FootStep#5"};
	/// <summary>
	/// Must have one entry per Stat value; the constructor asserts this.
	/// </summary>
	internal static string[] StatNames = { "", "", "" };

	/// <summary>
	/// Builds the party for Game and assigns the shared statics CGroup.asl and CGroup.asm before
	/// anything reads them. Arrays are sized from Limit and the enums, the Models/Party prefab is
	/// instantiated and wired to the toons, and the light settings are captured from the game
	/// object.
	/// </summary>
	internal CParty(CGame Game)
	{
		CGroup.asl = Game;
		CGroup.asm = CGroup.asl.akp;
		
		// Create party
		
		this.Set (CGroup.L.A);
		CAssert.Check(CToon.cjr.Length == 4, "Forgot to add a StatFloat for the new Toon.Stat(s) ?");
		CAssert.Check(CParty.StatNames.Length == (int)CParty.Stat.Max, "Forgot to add a StatFloat for the new Party.Stat(s) ?");
		NbFreeInventorySlot = (int)Limit.Inventory;
		InventorySlots = new c.l[NbFreeInventorySlot];
		bvt = CToon.NewArray(this, (int)Limit.MaxToon);
		CommandBuffer = new c.j[5];
		AttackedTime = new double[(int)AttackDirection.Max];
		bww = new CLocation();

		MainToon = 0;
		SecondToon = 1;
		ThirdToon = 2;
		FourthToon = 3;
		FirstRoleToon = 0;
		SecondRoleToon = 2;
		ThirdRoleToon = 3;
		
		// Player Toon order code
		
		bvt[FirstRoleToon].cik = 0;
		// Gives each toon a base number in cik, which GetBaseToon looks up: the toon at
		// FirstRoleToon gets 0 and the one at SecondRoleToon gets 1.
		bvt[SecondRoleToon].cik = 1;

		// The remaining toons get 2 and 3 in array order; if each cij equals its array index, toon
		// 1 gets 2 and toon 3 gets 3.
		int T = 2;
		for (int i = 0; i < bvt.Length; i++)
		{
			if (bvt[i].cij != FirstRoleToon && bvt[i].cij != SecondRoleToon)
			{
				// Yes, increase T after calculation
				bvt[i].cik = T++;
			}
		}

		// asv is set to c.j.A, the value Process(Command) requires before it starts a new move or
		// turn.
		asv = global::c.j.A;
		base.GroupHeight = 2.1f;
		CalculateAverageLevel();

		// The loot rotation starts with every toon available.
		LootSlotUsed = new bool[bvt.Length];
		NbLootSlotLeft = bvt.Length;
		
		// Load Party Geometry
		
		PartyObject = Object.Instantiate(Resources.Load("Models/Party", typeof(GameObject))) as GameObject;
		// Prefab children whose names start with Toon get a CToonTrigger bound to a toon. The
		// character after "Toon" minus '1' (0x31) gives the bvt index, so Toon1 maps to bvt[0].
		Transform[] componentsInChildren = PartyObject.GetComponentsInChildren<Transform>();
		foreach (Transform transform in componentsInChildren)
		{
			if (!transform.name.StartsWith("Toon")) continue;
			CToonTrigger trigger = transform.gameObject.AddComponent<CToonTrigger>();
			CToon toon = bvt[(transform.name[4] - 0x31)];
			trigger.A = toon;
			toon.afp = transform;
		}

		// Create chain list that will store inventory
		KeyRing = new CChainList();
		// Needs InventorySlots and bvt to exist already; with an empty inventory, the weight comes
		// only from items in the toons' cih lists.
		CalculateCarryWeight();

		// Setup Lighting
		MoveSpeed = 6f;
		// If no Light is found, the light setters below do nothing, since each one checks
		// PartyLight first.
		PartyLight = CGroup.asl.GetComponentInChildren<Light>();
		if (PartyLight != null)
		{
			AmbientLightColor = PartyLight.color;
			AmbientLightRange = PartyLight.range;
			LightAnim = PartyLight.GetComponent<CLightAnim>();
		}
		
		Stats = new float[(int)Stat.Max];
	}

	/// <summary>
	/// Writes the toons, inventory, role indices, keys and loot state. With Export set it stops
	/// there; otherwise it adds base group state, movement, quick items, stats and the version 2
	/// block. Load must read the same fields in the same order.
	/// </summary>
	internal void Save(CTooFile Fp, bool Export = false)
	{
		// Save all party player (first)
		
		for (int i = 0; i < bvt.Length; i++)
		{
			CGroup.asl.WriteChunk(Fp, CGame.EChunk.Entity, bvt[i], 0);
		}

		// Save party inventory. Custom format to avoid storing empty slots
		
		Fp.WriteShort(-2);
		// Preceded by the -2 marker, which tells Load this is the newer format; older files start
		// directly with a non-negative slot count.
		Fp.WriteShort((short)InventorySlots.Length);
		for (int i = 0; i < InventorySlots.Length; i++)
		{
			// At the start of every group of eight slots, a byte is written whose bits mark which
			// of those eight hold an item, so each empty slot costs one bit.
			if ((i & 7) == 0)
			{
				int num = 0;
				for (int j = i; (j < (i + 8)) && (j < InventorySlots.Length); j++)
				{
					if (InventorySlots[j].A != null)
					{
						// Example: in the group starting at slot 8, items in slots 8 and 11 set
						// bits 0 and 3, so the byte written is 9.
						num |= (int)(1 << ((j - i) & 0x1f));
					}
				}
				Fp.WriteByte((byte)num);
			}
			// Each occupied slot is followed by its entity chunk and then its stack count as a
			// short.
			if (InventorySlots[i].A != null)
			{
				CGroup.asl.WriteChunk(Fp, CGame.EChunk.Entity, InventorySlots[i].A, 0);
				Fp.WriteShort((short)InventorySlots[i].xy);
			}
		}

		// Save mostly static data
		
		Fp.WriteShort((short)AverageLevel);
		// Written alongside the average level above; Load skips this byte and recomputes both
		// values from the toons.
		Fp.WriteByte((byte)NbAlive);
		Fp.WriteByte((byte)MainToon);
		Fp.WriteByte((byte)SecondToon);
		Fp.WriteByte((byte)ThirdToon);
		Fp.WriteByte((byte)FourthToon);
		Fp.WriteByte((byte)FirstRoleToon);
		Fp.WriteByte((byte)ThirdRoleToon);
		Fp.WriteByte((byte)SecondRoleToon);

		Fp.WriteShort((short)KeyRing.Count);
		foreach (CItem entity in KeyRing)
		{
			CGroup.asl.WriteChunk(Fp, CGame.EChunk.Entity, entity, 0);
		}

		// The loot rotation is saved so that the even distribution across toons continues after
		// loading.
		Fp.WriteByte((byte)NbLootSlotLeft);
		Fp.WriteByte((byte)LootCounter);

		for (int i = 0; i < LootSlotUsed.Length; i++)
		{
			Fp.WriteBool(LootSlotUsed[i]);
		}

		// Export ends here; Load with Import set stops at the same point.
		if (Export)
		{
			return;
		}

		// Data saved when not exporting
		
		base.Save(Fp);
		// QueuedCommand is written as a byte and restored by casting it back.
		Fp.WriteByte((byte)QueuedCommand);
		Fp.WriteDouble(QueuedCommandEndTime);
		Fp.WriteDouble(LastUpdateTime);
		Fp.WriteFloat(MoveSpeed);
		Fp.WriteFloat(FallStartHeight);
		Fp.WriteFloat(FallSpeed);
		Fp.WriteBool(MoveBlocked);
		Fp.WriteBool(Fighting);
		Fp.WriteShort((short)B);
		// Quick consumables are stored by entity Num, or -1 when unset; Load resolves them by Num
		// and falls back to FindBestConsumable.
		Fp.WriteInt((QuickConsumableA != null) ? QuickConsumableA.Num : -1);
		Fp.WriteInt((QuickConsumableB != null) ? QuickConsumableB.Num : -1);
		// Stats are prefixed by their count; Load reads at most its own Stats.Length values.
		Fp.WriteShort((short)Stats.Length);
		for (int i = 0; i < Stats.Length; i++)
		{
			Fp.WriteFloat(Stats[i]);
		}

		Fp.WriteInt(LevelAchievementThreshold);
		Fp.WriteDouble(SavedTime1);
		Fp.WriteDouble(SavedTime2);
		Fp.WriteInt(TrackedHpLoss);
		Fp.WriteInt((int)HpLossTrack);

		// Two trailing values written as zero; Load reads and discards them, so both methods must
		// keep them in step.
		Fp.WriteInt(0);
		Fp.WriteDouble(0.0);
	}

	/// <summary>
	/// Reads what Save wrote, in the same order. Older files without the -2 marker load as version
	/// 0, which skips the stats and the version 2 block. With Import set it stops after the loot
	/// state and picks quick consumables from the loaded inventory.
	/// </summary>
	internal void Load(CTooFile Fp, bool Import = false)
	{
		// Read all party toon, count how many are still alive
		
		NbAlive = 0;
		// NbAlive is rebuilt from the loaded toons rather than read from the file.
		for (int i = 0; i < bvt.Length; i++)
		{
			CGroup.asl.LoadChunk(Fp, CGame.EChunk.Entity, bvt[i]);
			if (!bvt[i].IsDead())
			{
				NbAlive = NbAlive + 1;
			}
		}

		// Read inventory size, flag encoding the version of the save
		
		int version = Fp.ReadShort();
		int len;
		if (version >= 0)
		{
			len = version;
			version = 0;
		}
		else
		{
			len = Fp.ReadShort();
			version = -version;
		}

		// Read inventory itself
		
		CAssert.Check(len == InventorySlots.Length, "Inventory size changed!");
		// Reading is clamped to the array length. NbFreeInventorySlot starts at full and is
		// decremented for each occupied slot read.
		len = Mathf.Min(len, InventorySlots.Length);
		
		NbFreeInventorySlot = InventorySlots.Length;
		
		int num = 0;
		int index = 0;

		for (int i = 0; i < len; i++)
		{
			// A bitmask byte precedes each group of eight slots; index keeps the first slot of the
			// group, so i - index is the bit number.
			if ((i & 7) == 0)
			{
				num = Fp.ReadByte();
				index = i;
			}
			if ((num & (int)(1 << (i - index))) != 0)
			{
				InventorySlots[i].A = new CItem();
				CGroup.asl.LoadChunk(Fp, CGame.EChunk.Entity, InventorySlots[i].A);
				InventorySlots[i].xy = Fp.ReadShort();
				NbFreeInventorySlot--;
			}
			else
			{
				InventorySlots[i].A = null;
			}
		}
		// Levels are reapplied to each toon after all chunks are loaded, and the carry weight is
		// then recomputed for the new inventory.
		foreach (CToon toon in bvt)
		{
			toon.SetLevel(((CEntity)toon).B, false);
		}
		CalculateCarryWeight();

		// The saved average only advances the stream; CalculateAverageLevel overwrites it at once.
		AverageLevel = Fp.ReadShort();
		CalculateAverageLevel();

		// Skips the saved NbAlive byte, which was already counted above.
		Fp.ReadByte();
		MainToon = Fp.ReadByte();
		SecondToon = Fp.ReadByte();
		ThirdToon = Fp.ReadByte();
		FourthToon = Fp.ReadByte();
		FirstRoleToon = Fp.ReadByte();
		ThirdRoleToon = Fp.ReadByte();
		SecondRoleToon = Fp.ReadByte();

		// Read keys list (starts with number of items)
		len = Fp.ReadShort();
		// The key ring is cleared first, so loading into an existing party keeps none of its old
		// keys.
		KeyRing.Clear();
		for (int i = 0; i < len; i++)
		{
			CItem entity = new CItem();
			CGroup.asl.LoadChunk(Fp, CGame.EChunk.Entity, entity);
			KeyRing.AddEnd(entity);
		}

		// Read random loot distribution
		
		NbLootSlotLeft = Fp.ReadByte();
		LootCounter = Fp.ReadByte();
		for (int i = 0; i < LootSlotUsed.Length; i++)
		{
			LootSlotUsed[i] = Fp.ReadBool();
		}

		// Import: reset quick potions and stop
		
		if (Import)
		{
			// Import stops before the saved quick-item references and picks the best consumable of
			// each kind from the loaded inventory instead.
			QuickConsumableA = FindBestConsumable(CConsumableDesc.ca.A,null);
			QuickConsumableB = FindBestConsumable(CConsumableDesc.ca.a, null);
			return;
		}

		// Not import: continue reading keys and stats
		
		base.Load(Fp, null);
		// The cast relies on c.j values fitting in a byte, as Save wrote them.
		QueuedCommand = (c.j)Fp.ReadByte();
		QueuedCommandEndTime = Fp.ReadDouble();
		LastUpdateTime = Fp.ReadDouble();
		MoveSpeed = Fp.ReadFloat();
		FallStartHeight = Fp.ReadFloat();
		FallSpeed = Fp.ReadFloat();
		MoveBlocked = Fp.ReadBool();
		Fighting = Fp.ReadBool();
		B = Fp.ReadShort();

		// Read quickitem, reset if not found
		
		QuickConsumableA = CGroup.asl.FindEntity(Fp.ReadInt(), CEntity.T.a, true) as CItem;
		QuickConsumableB = CGroup.asl.FindEntity(Fp.ReadInt(), CEntity.T.a, true) as CItem;
		if (QuickConsumableA == null)
		{
			QuickConsumableA = FindBestConsumable(CConsumableDesc.ca.A, null);
		}
		if (QuickConsumableB == null)
		{
			QuickConsumableB = FindBestConsumable(CConsumableDesc.ca.a, null);
		}

		// Read local statistics (saved party only)
		
		if (version > 0)
		{
			len = Mathf.Min(Stats.Length, Fp.ReadShort());
			for (int i = 0; i < len; i++)
			{
				Stats[i] = Fp.ReadFloat();
			}
		}
		// When the static flag CGameState.asb is set, it is cleared and the Created stat is
		// counted once. This happens after the saved stats are read, so the loaded values don't
		// overwrite the increment.
		if (CGameState.asb)
		{
			CGameState.asb = false;
			Increase(CParty.Stat.Created, 1f);
		}
		if (version >= SaveVersion)
		{
			LevelAchievementThreshold = (int)Fp.ReadInt();
			SavedTime1 = Fp.ReadDouble();
			SavedTime2 = Fp.ReadDouble();
			TrackedHpLoss = (int)Fp.ReadInt();
			HpLossTrack = (TrackState)Fp.ReadInt();
		}

		// Reads and discards the two trailing values that Save writes as zero.
		Fp.ReadInt();
		Fp.ReadDouble();

		// Applies the loaded position and rotation to PartyObject, then marks the current level's
		// azo so that Process() doesn't autosave it as a newly entered level.
		SetPos(ast);
		SetRotation(asu);
		asq.azo = true;
	}

	/// <summary>
	/// Puts Num first and fills the other three order positions with random distinct toons: Flag
	/// holds the used indices, and the FindFreeSpot calls choose among the 3, then 2, then 1
	/// positions still free.
	/// </summary>
	internal void SetMainCharacter(int Num)
	{
		MainToon = Num;
		int Flag = 1 << Num;
		SecondToon = FindFreeSpot(ref Flag, 3, 4);
		ThirdToon = FindFreeSpot(ref Flag, 2);
		FourthToon = FindFreeSpot(ref Flag, 1);
	}
	/// <summary>
	/// Chooses a random clear bit among the first Max bits of Flag, sets it and returns its index;
	/// Num is the number of clear bits to choose from and is passed to CGame.GetRand. Example: with
	/// Flag 0b0010, Max 4 and a draw of 1, free bit 0 is skipped and bit 2 is taken, leaving Flag
	/// as 0b0110. If there are fewer clear bits than the draw needs, it warns and returns 0.
	/// </summary>
	internal static int FindFreeSpot(ref int Flag, int Num, int Max = 4)
	{
		Num = CGame.GetRand(Num);
		for (int i = 0; i < Max; i++)
		{
			if ((Flag & (1 << i)) == 0)
			{
				if (Num == 0)
				{
					Flag |= 1 << (i & 0x1f);
					return i;
				}
				Num--;
			}
		}
		Debug.LogWarning(string.Format("Couldn't find free spot in {0} ; left with Num {1}", Flag, Num));
		return 0;
	}
	internal void SetCommandBuffering(BufferingMode Mode)
	{
		CommandBufferingMode = Mode;
	}
	/// <summary>
	/// Drops both kinds of stored command; QueuedCommand set to c.j.A is what Process() reads as
	/// nothing pending.
	/// </summary>
	internal void ClearQueuedCommand()
	{
		NbBufferedCommand = 0;
		QueuedCommand = global::c.j.A;
	}
	/// <summary>
	/// Restores the ambient setup captured in the constructor, with intensity from the
	/// Video/Ambient setting. It then overrides the shadow and animation choices that
	/// SetCustomLight made.
	/// </summary>
	internal void SetAmbientLight()
	{
		SetCustomLight(CCamera.GetLightIntensity(CGame.ajn.GetFloat("Video","Ambient", 1f)), AmbientLightRange, AmbientLightColor, Vector3.zero);
		
		if (PartyLight != null)
		{
			PartyLight.shadows = LightShadows.None;
			if (LightAnim != null)
			{
				LightAnim.enabled = false;
			}
		}
	}
	/// <summary>
	/// Every light setter goes through here, and without a PartyLight it does nothing.
	/// </summary>
	internal void SetCustomLight(float Intensity, float Range, Color Col, Vector3 LocalPos)
	{
		if (PartyLight != null)
		{
			PartyLight.intensity = Intensity;
			PartyLight.range = Range;
			PartyLight.color = Col;
			PartyLight.transform.localPosition = LocalPos;
			PartyLight.shadows = LightShadows.Soft;
			if (LightAnim != null)
			{
				LightAnim.enabled = true;
			}
		}
	}
	/// <summary>
	/// Bright uses a fixed warm light offset from the party; otherwise the ambient light is
	/// restored.
	/// </summary>
	internal void SetLight(bool Bright)
	{
		if (Bright)
		{
			SetCustomLight(1.31f, 10f, CGui.GetColor(1f, 232f / 255f, 202f / 255f, 1f), new Vector3(0.75f, -0.5f, 0.5f));
		}
		else
		{
			SetAmbientLight();
		}
	}
	/// <summary>
	/// Exchanges From and To in Num and leaves any other value alone, so an index follows the toon
	/// that moved. Example: with From 1 and To 3, Num 1 becomes 3, Num 3 becomes 1, and Num 2 stays
	/// 2.
	/// </summary>
	internal void UpdateToonNum(int From, int To, ref int Num)
	{
		if (Num == From)
		{
			Num = To;
			return;
		}
		if (Num == To)
		{
			Num = From;
		}
	}
	/// <summary>
	/// Exchanges two toons' places by swapping their array slots, their cij values, the toon
	/// references of the prefab triggers and the transforms. Each transform keeps its seat while
	/// the characters change seats.
	/// </summary>
	internal void Swap(CToon ToonFrom, CToon ToonTo)
	{
		bvt[ToonFrom.cij] = ToonTo;
		bvt[ToonTo.cij] = ToonFrom;
		CToo.Swap<int>(ref ToonFrom.cij, ref ToonTo.cij);
		CToonTrigger trigger = ToonFrom.afp.GetComponent<CToonTrigger>();
		CToonTrigger trigger2 = ToonTo.afp.GetComponent<CToonTrigger>();
		CToo.Swap<CToon>(ref trigger.A, ref trigger2.A);
		CToo.Swap<Transform>(ref ToonFrom.afp, ref ToonTo.afp);
		// cij already holds the new indices here; UpdateToonNum is symmetric, so the order of i
		// and j does not matter.
		int i = ToonFrom.cij;
		int j = ToonTo.cij;
		UpdateToonNum(i, j, ref MainToon);
		UpdateToonNum(i, j, ref SecondToon);
		UpdateToonNum(i, j, ref ThirdToon);
		UpdateToonNum(i, j, ref FourthToon);
		UpdateToonNum(i, j, ref FirstRoleToon);
		UpdateToonNum(i, j, ref ThirdRoleToon);
		UpdateToonNum(i, j, ref SecondRoleToon);
		// A running dialog refers to a talker by toon index, so its "C" variable is remapped the
		// same way and the dialog is refreshed.
		if (CGroup.asl.akq.IsDialogRunning())
		{
			int variableIndex = CStory.Dialog.Talkers["C"];
			UpdateToonNum(i, j, ref variableIndex);
			CGroup.asl.akq.dialog.UpdateVariable(variableIndex);
			CGroup.asl.akq.UpdateIni();
		}
	}

	/// <summary>
	/// With a Mob, toons aiming at it drop it as their target, and it is removed from every toon's
	/// ability queue. With null, the return reports whether any toon's cig list is non-empty; if
	/// none is, toons without a target get their ability queue cleared. In both cases the global
	/// selection ami is cleared when it equals Mob, and NbTarget is recounted.
	/// </summary>
	internal bool ClearTarget(CMob Mob)
	{
		bool active = false;
		foreach (CToon toon in bvt)
		{
			if (Mob != null)
			{
				if (toon.cif == Mob)
				{
					toon.SetTarget(null);
				}
				toon.ClearAbilityQueue(Mob, false, null);
			}
			else
			{
				if (toon.cig.Count > 0)
				{
					active = true;
				}
				else if (active)
				{
					for (int j = 0; j < toon.cje.Length; j++)
					{
						if (toon.cje[j] != CAncestor.t.A && toon.cjf[j] != null && !toon.cjf[j].IsDead())
						{
							active = true;
						}
					}
				}
			}
		}
		if (Mob == null && !active)
		{
			foreach (CToon toon2 in bvt)
			{
				if (toon2.cif == null)
				{
					toon2.ClearAbilityQueue(null, true, null);
				}
			}
		}
		if (CGroup.asl.ami == Mob)
		{
			CGroup.asl.ami = null;
		}
		ComputeNbTarget();
		return active;
	}
	/// <summary>
	/// Resets every toon's targeting state and the global selections, then recounts NbTarget.
	/// </summary>
	internal void ClearAllTarget()
	{
		foreach (CToon toon in bvt)
		{
			toon.SetTarget(null);
			toon.abt = CAncestor.t.A;
			toon.cjg = null;
			toon.ClearAbilityQueue(null, false, null);
			toon.cig.Clear();
			toon.cjm.Clear();
		}
		CGroup.asl.ami = null;
		CGuiSelectable.A = null;
		ComputeNbTarget();
	}

	/// <summary>
	/// Rounds the mean level to the nearest whole number, halves up, using integer math. Example:
	/// levels 3, 4, 4, 5 give (16 + 2) / 4 = 4, and levels 1, 1, 2, 2 give (6 + 2) / 4 = 2.
	/// </summary>
	internal void CalculateAverageLevel()
	{
		int num = 0;
		if (bvt == null)
		{
			return;
		}
		foreach (CToon toon in bvt)
		{
			num += ((CEntity)toon).B;
		}
		AverageLevel = (num + (bvt.Length / 2)) / bvt.Length;
	}
	/// <summary>
	/// Picks a random unset entry among the NbSlotLeft unset ones, marks it and returns its index.
	/// The caller must pass the real number of unset entries and lower its own counter; if not
	/// enough are free, it warns and returns 0.
	/// </summary>
	static int GetRandomIndex(bool[] Slot, int NbSlotLeft)
	{
		int num = Mathf.FloorToInt(CGame.GetRand(NbSlotLeft));
		for (int i = 0; i < Slot.Length; i++)
		{
			if (!Slot[i])
			{
				if (num == 0)
				{
					Slot[i] = true;
					return i;
				}
				num--;
			}
		}
		Debug.LogWarning("Didn't find free Random slot!");
		return 0;
	}
	/// <summary>
	/// Finds the toon whose base number cik equals BaseNum, as assigned in the constructor; it
	/// asserts and returns null when no toon matches.
	/// </summary>
	internal CToon GetBaseToon(int BaseNum)
	{
		for (int i = 0; i < bvt.Length; i++)
		{
			if (bvt[i].cik == BaseNum)
			{
				return bvt[i];
			}
		}
		CAssert.Check(false);
		return null;
	}
	/// <summary>
	/// Drops one random item for a mob onto Cell. Drops rotate over toons through LootSlotUsed, and
	/// for the chosen toon over gear slots through its cjt and E, with ClearRandomSlot called once
	/// E runs out. If nothing fits, it retries with a higher Recurs, which also bypasses the
	/// every-second-drop counter.
	/// </summary>
	internal void RandomLoot(int ItemLevel, CLevel.m Cell, CLocation Location, CMob Mob, int Recurs = 0)
	{
		// Only first attempts for mobs whose brb.btr is zero or less pass through LootCounter,
		// which lets every second one continue.
		if (Recurs == 0 && (int)Mob.brb.btr <= 0)
		{
			LootCounter++;
			if (LootCounter >= 2)
			{
				LootCounter = 0;
			}
			else if (LootCounter > 0)
			{
				return;
			}
		}
		// NbLootSlotLeft is passed before it is decremented, matching the count of unset entries,
		// and the round resets once the last toon has been chosen.
		CToon toon = GetBaseToon(GetRandomIndex(LootSlotUsed, NbLootSlotLeft--));
		if (NbLootSlotLeft <= 0)
		{
			NbLootSlotLeft = LootSlotUsed.Length;
			for (int i = 0; i < LootSlotUsed.Length; i++)
			{
				LootSlotUsed[i] = false;
			}
		}
		// Slot G is folded into g and H into h before the search.
		b.c NeededSlot = (b.c)GetRandomIndex(toon.cjt, toon.E--);
		if (NeededSlot == global::b.c.G)
		{
			NeededSlot = global::b.c.g;
		}
		else if (NeededSlot == global::b.c.H)
		{
			NeededSlot = global::b.c.h;
		}
		if (toon.E <= 0)
		{
			toon.ClearRandomSlot();
		}
		CEnchantmentDesc Enchant;
		// Mobs with a non-zero brb.btr give quality 3 and others quality 2; quality 2 or lower
		// skips the role check in FindRandomLoot.
		CItemDesc.cb Quality = (CItemDesc.cb)(((int)Mob.brb.btr != 0) ? 3 : 2);
		CItemDesc itemDesc = FindRandomLoot(toon, Quality, NeededSlot, ItemLevel, out Enchant, false, false);
		if (itemDesc != null)
		{
			CItem entity = new CItem(itemDesc,ItemLevel,Quality,0,Location.bej,Location.a,Location.B,Cell,Mob.afs);
			entity.SetPosition(Mob.GetLootPos(), true);
			if (Enchant != null)
			{
				entity.m_EnchantNum = Enchant.afg;
			}
			Cell.Add(entity);
			Debug.Log(string.Concat(new object[]
			{
				"Got Random Loot for Toon #",
				toon.cij,
				" on Slot",
				CGearDesc.SlotNames[(int)NeededSlot],
				" !"
			}));
			return;
		}
		Debug.LogWarning(string.Concat(new object[]
		{
			"Couldn't find Random Loot for Toon #",
			toon.cij,
			" on ",
			CGearDesc.SlotNames[(int)NeededSlot],
			" Slot !"
		}));
		CAssert.Check(false, "No Loot?!");
		itemDesc = FindRandomLoot(toon, Quality, NeededSlot, ItemLevel, out Enchant, false, false);
		itemDesc = FindRandomLoot(toon, Quality, NeededSlot, ItemLevel, out Enchant, false, false);
		itemDesc = FindRandomLoot(toon, Quality, NeededSlot, ItemLevel, out Enchant, false, false);
		// Each retry runs with Recurs + 1 and draws a new toon from the rotation, so at most four
		// attempts are made.
		if (Recurs < 3)
		{
			RandomLoot(ItemLevel, Cell, Location, Mob, Recurs + 1);
		}
	}
	/// <summary>
	/// Picks uniformly among item descriptions that fit the toon, slot, quality and level, in two
	/// passes. Pass 0 counts the matches in num; pass 1 draws num2 from CGame.GetRand(num) and
	/// walks the same filters until num2 falls to -1. Both passes must apply identical filters, or
	/// the drawn index lands on a different item or none. It returns null when pass 0 finds
	/// nothing, and otherwise also looks up a matching enchantment.
	/// </summary>
	internal CItemDesc FindRandomLoot(CToon Toon, CItemDesc.cb Quality, b.c NeededSlot, int ItemLevel, out CEnchantmentDesc Enchant, bool Targeted = false, bool ExtraGear = false)
	{
		CItemDesc cGearDesc = null;
		CGameDb dataBase = CGame.ajd;
		int num = 0;
		bool flag = (int)Quality <= 2;
		CClassDesc.x role = Toon.GetRole();
		Enchant = null;
		for (int i = 0; i < 2; i++)
		{
			int num2 = (i == 1) ? CGame.GetRand(num) : 0;
			for (int j = 0; j < 2; j++)
			{
				// Each pass checks arf table 2 before table 1.
				CItemDesc.Z type = (CItemDesc.Z)((j == 1) ? 1 : 2);
				bool flag2 = false;
				bool flag3 = false;
				b.c c = NeededSlot;
				if (type == CItemDesc.Z.B)
				{
					if (c == global::b.c.I)
					{
						c = global::b.c.F;
						if (Toon.cij == FirstRoleToon)
						{
							if (Toon.cia.adn)
							{
								flag2 = true;
							}
							else if (Toon.cia.adm)
							{
								flag3 = true;
								c = global::b.c.f;
							}
						}
						else if (Toon.cia.adn)
						{
							if (!Toon.cia.adm)
							{
								type = CItemDesc.Z.b;
								c = global::b.c.f;
							}
							else
							{
								flag3 = true;
								c = global::b.c.f;
							}
						}
					}
					else if (c == global::b.c.F)
					{
						if (Toon.cij == FirstRoleToon)
						{
							flag3 = true;
						}
						else if (Toon.cia.adn && !ExtraGear)
						{
							flag2 = true;
						}
					}
					else if (c == global::b.c.f)
					{
						if (Toon.cij == FirstRoleToon)
						{
							continue;
						}
						if (!Toon.cia.adm)
						{
							if (Toon.cia.adn && !ExtraGear)
							{
								c = global::b.c.F;
								flag3 = true;
							}
							else
							{
								continue;
							}
						}
						else
						{
							flag3 = true;
						}
					}
					else
					{
						continue;
					}
				}
				else if (c == global::b.c.F)
				{
					// Slot F is searched only in the Z.B table.
					continue;
				}
				for (int k = 0; k < dataBase.arf[(int)type].Length; k++)
				{
					CItemDesc cItemDesc = dataBase.arf[(int)type][k];
					// RandForQuality and RandForLevel decide eligibility first; every later check
					// can only reject.
					if (cItemDesc.RandForQuality(Quality) && cItemDesc.RandForLevel(ItemLevel))
					{
						if (type == CItemDesc.Z.B)
						{
							CWeaponDesc cWeaponDesc = cItemDesc as CWeaponDesc;
							if (c == global::b.c.F)
							{
								if (cWeaponDesc.ckz == CWeaponDesc.ce.a)
								{
									continue;
								}
								if (flag2 && cWeaponDesc.ckz != CWeaponDesc.ce.C)
								{
									continue;
								}
								if (cWeaponDesc.ckz == CWeaponDesc.ce.B && Toon.cia.adn)
								{
									continue;
								}
								if (flag3 && cWeaponDesc.ckz != CWeaponDesc.ce.b && (int)cWeaponDesc.ckz != 0 && cWeaponDesc.ckz != CWeaponDesc.ce.B)
								{
									continue;
								}
							}
							else
							{
								if ((int)cWeaponDesc.ckz == 0)
								{
									continue;
								}
								if (flag3 && cWeaponDesc.ckz != CWeaponDesc.ce.a && cWeaponDesc.ckz != CWeaponDesc.ce.B)
								{
									continue;
								}
							}
							if (!Toon.IsAllowed(cWeaponDesc.ckw, cWeaponDesc.ckz))
							{
								continue;
							}
						}
						else
						{
							// Gear must be for exactly slot c, be allowed for the toon's class,
							// and be of kind Other, Cloth or the class's adp. With cia.adm set,
							// slot f accepts only kind Other.
							CGearDesc cGearDesc2 = cItemDesc as CGearDesc;
							if (cGearDesc2.ayn != c || !Toon.cia.IsAllowed(cGearDesc2.Kind, c))
							{
								continue;
							}
							if (cGearDesc2.Kind != CGearDesc.GearKind.Other && cGearDesc2.Kind != Toon.cia.adp && cGearDesc2.Kind != CGearDesc.GearKind.Cloth)
							{
								continue;
							}
							if (c == global::b.c.f && Toon.cia.adm && cGearDesc2.Kind != CGearDesc.GearKind.Other)
							{
								continue;
							}
						}
						// Above quality 2, an item needs an aym whose afg is 0 or which matches
						// the toon's role.
						if (!flag && (cItemDesc.aym == null || (cItemDesc.aym.afg != 0 && !cItemDesc.aym.Match(role))))
						{
							continue;
						}
						// Pass 1 counts down from the drawn index, and the match that brings num2
						// to -1 is the pick. Example: with num 5 and a draw of 2, the third match
						// is taken.
						if (i == 1)
						{
							num2--;
							if (num2 == -1)
							{
								cGearDesc = cItemDesc;
								break;
							}
						}
						else
						{
							num++;
						}
					}
				}
				if (i == 1 && num2 == -1)
				{
					break;
				}
			}
			// No match in pass 0 ends the search with null instead of drawing from zero
			// candidates.
			if (num == 0)
			{
				break;
			}
		}
		if (cGearDesc != null)
		{
			Enchant = CEnchantmentDesc.FindMatch(cGearDesc, ItemLevel, Quality, role);
		}
		return cGearDesc;
	}
	/// <summary>
	/// base.d slows the party: d of 0.5 halves the speed, and d of 1 or more stops it.
	/// </summary>
	internal override float GetCurrentSpeed()
	{
		return MoveSpeed * Mathf.Max(0f, 1f - base.d);
	}
	/// <summary>
	/// After a placement or teleport, the fall state resets to the new height, the toons face the
	/// location's direction, and Crush runs on the new cell unless CGroup.asl.aks is set.
	/// </summary>
	internal override void SetLocation(CLocation Loc, bool Teleport = false, int Turn = 0, bool TeleporterJustActivated = false)
	{
		base.SetLocation(Loc, Teleport, Turn, TeleporterJustActivated);
		FallStartHeight = ast.y;
		FallSpeed = 0f;
		SetToonDir(Loc.bek);
		if (!CGroup.asl.aks)
		{
			Crush(this.asr);
		}
	}
	internal void SetToonDir(b.v Dir)
	{
		foreach (CToon toon in bvt)
		{
			toon.aft = Dir;
		}
	}
	/// <summary>
	/// Refuses while a turn command (c.j.c or c.j.D) is animating. Oriented triggers in the cell
	/// are told false before the facing changes and true after, so a trigger sees the old side left
	/// before the new one is faced.
	/// </summary>
	internal bool SetCurrentDir(b.v Dir)
	{
		if (this.asv == global::c.j.c || this.asv == global::c.j.D)
		{
			return false;
		}
		if (this.asr.IsOrientedTrigger())
		{
			CGroup.asm.Clicked(this.aso, false, global::C.P.A, this.Is(CGroup.L.a | CGroup.L.c), true);
		}
		this.aso.bek = Dir;
		SetRotation(CLevel.GetRotation(this.aso.bek));
		if (this.asr.IsOrientedTrigger())
		{
			CGroup.asm.Clicked(this.aso, true, global::C.P.A, this.Is(CGroup.L.a | CGroup.L.c), true);
		}
		SetToonDir(Dir);
		return true;
	}
	/// <summary>
	/// Keeps the logical position ast and the prefab transform in step; SetRotation does the same
	/// for asu.
	/// </summary>
	internal override void SetPos(Vector3 Pos)
	{
		ast = Pos;
		PartyObject.transform.localPosition = Pos;
	}
	internal override void SetRotation(Quaternion Rot)
	{
		asu = Rot;
		PartyObject.transform.localRotation = Rot;
	}

	/// <summary>
	/// True only when every toon has state U.B, so one unaffected toon is enough for the party to
	/// move.
	/// </summary>
	bool IsStunned()
	{
		bool result = true;
		for (int i = 0; i < bvt.Length; i++)
		{
			result &= bvt[i].Is(CAncestor.U.B);
		}
		return result;
	}
	/// <summary>
	/// Handles one input. While asv is c.j.A, the four moves and two turns start at once; otherwise
	/// they go into the store chosen by CommandBufferingMode. c.j.d attacks the target from
	/// GetTarget with the selected toons, and c.j.E stops the selected toons. Input is ignored
	/// during a blocking dialog unless FromScript is set, and also while CGroup.asl.all is
	/// positive.
	/// </summary>
	internal void Process(c.j Command, bool JustPressed = true, bool FromScript = false, float SpeedScale = 0)
	{
		if ((CGroup.asl.akq.IsDialogPreventingCommand() && !FromScript) || CGroup.asl.all > 0.0)
		{
			return;
		}
		switch(Command)
		{
		case global::c.j.D:
		case global::c.j.a:
		case global::c.j.b:
		case global::c.j.B:
		case global::c.j.C:
		case global::c.j.c:
		{
			if (this.asv == global::c.j.A)
			{
				switch (Command)
				{
				case global::c.j.a:
				case global::c.j.b:
				case global::c.j.B:
				case global::c.j.C:
				{
					// No new step starts while the party is falling.
					if (CMath.Bigger(FallSpeed, 0f))
					{
						return;
					}
					float CarryWeight = GetCarryWeight();
					float MaxWeight = GetMaxWeight();
					if (IsStunned())
					{
						CGui.SetWarning(CMenuSys.GetText("PartyStunned", true, 0));
						return;
					}
					// At 1.2 times the max weight the party refuses to move. Between 1 and 1.2
					// times, speed drops linearly from 6 to 1.5; for example, carrying 1.1 times
					// the max gives t = 0.5, a factor of 0.625 and a speed of 3.75.
					if (CarryWeight >= MaxWeight*1.2f)
					{
						CGui.SetWarning(CMenuSys.GetText("Overweight", true, 0));
						return;
					}
					MoveSpeed = 6f;
					if (CarryWeight > MaxWeight)
					{
						MoveSpeed = MoveSpeed * Mathf.Lerp(1f, 0.25f, (CarryWeight / MaxWeight - 1f) * 5f);
					}
					if (SpeedScale > 0f)
					{
						MoveSpeed *= SpeedScale;
					}
					// asp keeps the starting location for the animation in Process().
					this.asp.Set(this.aso);
					int NewA;
					int NewB;
					CLevel aps;
					// Command - 1 is the number of quarter turns from the facing direction to the
					// move direction.
					b.v Dir = CLevel.Turn(this.aso.bek, (int)Command - 1);
					CLevel.m nextReachableCell = GetNextReachableCell(Dir, out NewA, out NewB, out aps);
					// The logical location and cells change now, while ass keeps the cell being
					// left so its effects still apply during the first half of the animation.
					if (nextReachableCell != null)
					{
						// Walking through a fake wall plays that wall's sound and unlocks an
						// achievement.
						if (this.asr.bdn[(int)Dir].IsFake())
						{
							string sound = this.asr.bdn[(int)Dir].baw.GetEdName(this.asq, CEnv.p.B);
							CSoundEngine.Play2D(sound, "ThroughFakeWall", "Party", 1f, true);
							CAchievements.UnlockAchievement(global::B.l.N);
						}
						this.aso.a = NewA;
						this.aso.B = NewB;
						this.aso.bej = aps.aza;
						this.ass = this.asr;
						this.asr = nextReachableCell;
						this.asq = aps;
						MoveBlocked = false;
						PlayFootStep();
						if (PlayerControlled)
						{
							Increase(CParty.Stat.Walk, 1f);
							CAchievements.IncreaseStat(global::B.M.a, 1, false);
						}
					}
					else
					{
						// A blocked move still starts, as a short bump animation, and it empties
						// CommandBuffer so that no stored press replays into the wall.
						MoveBlocked = true;
						NbBufferedCommand = 0;
						string name = "Party";
						// With no bau on this side, the sound comes from the facing cell's
						// opposite wall or from a bds of kind H.c there. This happens only when
						// that cell spans the height 1.7 above the party, and bek is set to Dir
						// for the lookup and then restored.
						if (this.asr.bdn[(int)Dir].baw.bau == null)
						{
							b.v cLevelM = this.aso.bek;
							this.aso.bek = Dir;
							CLevel dm;
							CLevel.m levelM = this.asq.GetNextVisibleCell(this.asr, this.aso, out dm, global::b.y.a);
							this.aso.bek = cLevelM;
							b.v oppositeWall = CLevel.GetOppositeWall(Dir);
							if (dm.GetWorldHeight(levelM, oppositeWall) < this.ast.y + 1.7f && dm.GetWorldCeilingHeight(levelM, oppositeWall) > this.ast.y + 1.7f)
							{
								if (levelM.bdn[(int)oppositeWall].baw.bau != null)
								{
									name = levelM.bdn[(int)oppositeWall].baw.bau.name;
								}
								else if (levelM.bds != null && levelM.bds.bbj == CLevel.g.H.c)
								{
									name = levelM.bds.A.bau.name;
								}
							}
						}
						else
						{
							name = this.asr.bdn[(int)Dir].baw.bau.name;
						}
						CSoundEngine.Play2D(name, "Blocked", "Party", 1f, true);
					}
					break;
				}
				case global::c.j.c:
				case global::c.j.D:
				{
					this.asp.Set(this.aso);
					// c.j.D turns a quarter turn one way and c.j.c the other, and turns run at
					// speed 3.5.
					this.aso.bek = CLevel.Turn(this.aso.bek, (Command == global::c.j.D) ? 1 : -1);
					MoveBlocked = false;
					MoveSpeed = 3.5f;
					if (SpeedScale > 0f)
					{
						MoveSpeed *= SpeedScale;
					}
					PlayFootStep();
					break;
				}
				}
				// Blocked moves also reach this point, so every accepted command gets an
				// animation; the early returns above leave asv unchanged.
				this.asv = Command;
				this.asw = CGroup.asl.ale;
				base.Progress = 0f;
			}
			else if (CommandBufferingMode == BufferingMode.Queued)
			{
				// Queued mode stores only fresh presses, up to CommandBuffer's five entries, and
				// drops any further ones.
				if (JustPressed && NbBufferedCommand < CommandBuffer.Length)
				{
					CommandBuffer[NbBufferedCommand++] = Command;
				}
			}
			else if (CommandBufferingMode == BufferingMode.Timed && (Command != this.asv || JustPressed))
			{
				// Timed mode keeps one pending command: a press lasts 0.5 and a held repeat 0.25
				// past CGroup.asl.ale, and repeating the same command only extends the expiry.
				// Holding the command that is already running adds nothing.
				if (Command != QueuedCommand)
				{
					QueuedCommandEndTime = CGroup.asl.ale + (JustPressed ? 0.5 : 0.25);
					QueuedCommand = Command;
				}
				else
				{
					QueuedCommandEndTime = CMath.Max(QueuedCommandEndTime, CGroup.asl.ale + (JustPressed ? 0.5 : 0.25));
				}
			}
			break;
		}
		case global::c.j.d:
			{
				// Selected toons take the target; if no target is found, it asserts and changes
				// nothing.
				CMob target = GetTarget();
				if (target == null)
				{
					CAssert.Check(false, "Couldn't find a target to attack ?!");
					return;
				}
				foreach (CToon toon in bvt)
				{
					if (toon.IsSelected())
					{
						toon.SetTarget(target);
					}
				}
				ComputeNbTarget();
				break;
			}
		// Stops the selected toons by clearing their target and emptying their ability queue.
		case global::c.j.E:
			foreach (CToon toon2 in bvt)
			{
				if (toon2.IsSelected())
				{
					toon2.SetTarget(null);
					toon2.ClearAbilityQueue(null, true, null);
				}
			}
			ComputeNbTarget();
			break;
		}
	}
	/// <summary>
	/// Picks a footstep sound different from the last two played: their bits are preset in Flag,
	/// and FindFreeSpot draws among the FootSteps.Length - 2 others. Example: after steps 0 and 1,
	/// one of steps 2, 3 and 4 plays.
	/// </summary>
	internal void PlayFootStep()
	{
		int Flag = 1 << LastFootStep | 1 << PreviousFootStep;
		int num = FindFreeSpot(ref Flag, FootSteps.Length - 2, FootSteps.Length);
		CSoundEngine.Play2D("Party", FootSteps[num], null, 0.8f, true);
		PreviousFootStep = LastFootStep;
		LastFootStep = num;
	}
	/// <summary>
	/// Converts a view angle into whole quarter turns: while the angle exceeds MinAngleToRot, each
	/// turn right subtracts 90 and each turn left adds 90, stopping if SetCurrentDir refuses. It
	/// returns the remaining angle; for example, 100 with a threshold of 45 turns right once and
	/// returns 10.
	/// </summary>
	internal float Turn(float AngY, float MinAngleToRot)
	{
		int num = 0;
		while (AngY > MinAngleToRot)
		{
			if (!SetCurrentDir(CLevel.GetRightWall(this.aso.bek)))
			{
				break;
			}
			AngY -= 90f;
			num--;
		}
		while (AngY < -MinAngleToRot)
		{
			if (!SetCurrentDir(CLevel.GetLeftWall(this.aso.bek)))
			{
				break;
			}
			AngY += 90f;
			num++;
		}
		// A running move is shifted by the same number of quarter turns and wrapped into 1..4, so
		// it keeps its direction in the world. Example: asv 1 after one right turn becomes 0,
		// which wraps to 4.
		if (IsMoving())
		{
			this.asv = (c.j)((int)this.asv + num);
			while ((int)this.asv < 1)
			{
				this.asv = (c.j)((int)this.asv + 4);
			}
			while ((int)this.asv > 4)
			{
				this.asv = (c.j)((int)this.asv - 4);
			}
		}
		return AngY;
	}
	/// <summary>
	/// If the GUI selection is a mob (type T.C), that mob is returned. Otherwise it scans the next
	/// reachable cell ahead at positions Turn(corner, -i) for i from 0 to 7 and then position 8,
	/// starting from GetCorner of the wall facing the party, and selects the first mob found. It
	/// returns null when there is no cell or no bdz ahead.
	/// </summary>
	internal CMob GetTarget()
	{
		CMob result=null;
		if (CGuiSelectable.A == null || CGuiSelectable.A.avz.afr != CEntity.T.C)
		{
			CLevel.m nextReachableCell = GetNextReachableCell(this.aso.bek, true);
			if (nextReachableCell == null)
			{
				return null;
			}
			if (nextReachableCell.bdz == null)
			{
				return null;
			}
			b.v oppositeWall = CLevel.GetOppositeWall(this.aso.bek);
			b.W corner = CLevel.GetCorner(oppositeWall, 2);
			for (int i = 0; i < 9; i++)
			{
				b.W w = (b.W)((i == 8) ? 8 : (int)CLevel.Turn(corner, -i));
				for (CMob mob = nextReachableCell.bdz.bun.A as CMob; mob != null; mob = (((CChainElement)mob).a as CMob))
				{
					if (mob.afs == w)
					{
						result = mob;
						break;
					}
				}
				if (result != null)
				{
					break;
				}
			}
			(result.afv as CGuiSelectable).Select();
			return result;
		}
		return CGuiSelectable.A.avz as CMob;
	}
	/// <summary>
	/// AttackStopVisible is set when any selected toon has a target. With a mob selected in the
	/// GUI, the return value is instead whether every selected toon targets that mob, which is also
	/// true when no toon is selected.
	/// </summary>
	internal bool ShowAttackStop()
	{
		AttackStopVisible = false;
		foreach (CToon toon in bvt)
		{
			if (toon.IsSelected() && toon.cif != null)
			{
				AttackStopVisible = true;
				break;
			}
		}
		if (CGuiSelectable.A == null || CGuiSelectable.A.avz.afr != CEntity.T.C)
		{
			return AttackStopVisible;
		}
		CMob mob = CGuiSelectable.A.avz as CMob;
		foreach (CToon toon2 in bvt)
		{
			if (toon2.IsSelected() && toon2.cif != mob)
			{
				return false;
			}
		}
		return true;
	}
	/// <summary>
	/// Attack is offered when a mob is selected, or when the next reachable cell ahead has a bdz.
	/// </summary>
	internal bool ShowAttack()
	{
		if (CGuiSelectable.A != null && CGuiSelectable.A.avz.afr == CEntity.T.C)
		{
			return true;
		}
		CLevel.m nextReachableCell = GetNextReachableCell(this.aso.bek, true);
		return nextReachableCell != null && nextReachableCell.bdz != null;
	}
	internal int GetNbTarget()
	{
		return NbTarget;
	}
	/// <summary>
	/// Counts distinct targets among living toons, with a target counted only at the first toon
	/// that holds it. Example: targets X, X, Y and none give 2.
	/// </summary>
	internal void ComputeNbTarget()
	{
		NbTarget = 0;
		for (int i = 0; i < bvt.Length; i++)
		{
			CToon cToon = bvt[i];
			if (cToon.cif == null || cToon.IsDead())
			{
				continue;
			}
			int j;
			for (j = 0; j < i; j++)
			{
				if (bvt[j].cif == cToon.cif)
				{
					break;
				}
			}
			if (j == i)
			{
				NbTarget++;
			}
		}
	}
	internal int GetNbSelected()
	{
		int num = 0;
		for (int i = 0; i < bvt.Length; i++)
		{
			if (bvt[i].IsSelected())
			{
				num++;
			}
		}
		return num;
	}
	internal void Increase(CParty.Stat Stat, float Delta = 1f)
	{
		Stats[(int)Stat] += Delta;
	}
	/// <summary>
	/// Keeps the largest value seen for the stat.
	/// </summary>
	internal void Max(CParty.Stat Stat, float NewValue)
	{
		if (NewValue > Stats[(int)Stat])
		{
			Stats[(int)Stat] = NewValue;
		}
	}

	/// <summary>
	/// Called on level changes. In the file named Guardians, a level index from 1 to 19 unlocks the
	/// achievement with that same value; moving to a higher index than CurrentLevel while
	/// CurrentLevel is above LevelAchievementThreshold unlocks B.l.d.
	/// </summary>
	void LevelAchievement()
	{
		if (this.asq.aza > 0 && this.asq.aza < 20 && CGroup.asm.m_FileName == "Guardians")
		{
			CAchievements.UnlockAchievement((global::B.l)(1 + this.asq.aza - 1));
		}
		if (this.asq.aza > CurrentLevel && CurrentLevel > LevelAchievementThreshold)
		{
			CAchievements.UnlockAchievement(global::B.l.d);
		}
	}
	/// <summary>
	/// Advances the party by one update, with a fixed step of 0.016666668 per call. In order, it
	/// handles the level change and autosave, HP-loss markers, the facing cell, cell effects, the
	/// landing dip, the running command's animation and stored replay, head bob, falling, and then
	/// each toon's Process and regeneration.
	/// </summary>
	internal void Process()
	{
		bool flag = false;
		float exactHeightAndFall = GetExactHeightAndFall(FallSpeed);
		// First arrival on a level not yet marked azo raises B and autosaves as file-LevelNN,
		// using the 1-based number (index 4 gives -Level05), unless the cell holds a NoLevelSave
		// marker. It then marks azo, so the save happens only once.
		if (this.asq.aza != CurrentLevel)
		{
			this.asq.PlayAmbience();
			if (PlayerControlled)
			{
				if (!this.asq.azo)
				{
					B = Mathf.Max(B, this.asq.aza);
					if (this.asr.bds == null || this.asr.bds.bbj != CLevel.g.H.E || !(this.asr.bds as CLevel.M).Is("NoLevelSave"))
					{
						this.asq.azo = true;
						CGroup.asl.Save(CGroup.asm.m_FileName + "-Level" + (this.asq.aza + 1).ToString("00"), CGame.h.A);
						CGroup.asl.AnalyticEvent("Lvl", (this.asq.aza + 1).ToString());
						LevelAchievement();
					}
				}
				else if (CurrentLevel > this.asq.aza)
				{
					// Returning to a lower-indexed level that is already marked also runs the
					// achievement check.
					LevelAchievement();
				}
			}
			CurrentLevel = this.asq.aza;
		}
		if (PlayerControlled)
		{
			// The current cell is marked N.D on every update while the player controls the party.
			this.asr.Set(CLevel.m.N.D);
			if (this.asr.bds != null && this.asr.bds.bbj == CLevel.g.H.E)
			{
				string a = (this.asr.bds as CLevel.M).A;
				// TrackHpLoss markers drive a small state machine: #Start resets TrackedHpLoss
				// from None or Started, #Mid moves Started to Middle, and #End in Middle returns
				// to None, unlocking B.l.M if no loss was tracked on level index 3.
				if (a.StartsWith("TrackHpLoss"))
				{
					if (HpLossTrack == TrackState.None || HpLossTrack == TrackState.Started)
					{
						if (a.Contains("#Start"))
						{
							TrackedHpLoss = 0;
							HpLossTrack = TrackState.Started;
						}
					}
					if (HpLossTrack == TrackState.Started)
					{
						if (a.Contains("#Mid"))
						{
							HpLossTrack = TrackState.Middle;
						}
					}
					else if (HpLossTrack == TrackState.Middle  && a.Contains("#End"))
					{
						HpLossTrack = TrackState.None;
						if (TrackedHpLoss == 0 && this.asq.aza == 3)
						{
							CAchievements.UnlockAchievement(global::B.l.M);
						}
					}
				}
			}
		}
		// Across a see-through wall, the facing cell is looked up and bww is set to it, facing
		// back toward the party; that cell is marked N.D if its own wall toward the party is also
		// see-through.
		if (CLevel.SeeThrough(ref this.asr.bdn[(int)this.aso.bek]))
		{
			FacingCell = this.asq.GetNextVisibleCell(this.asr, this.aso, out FacingLevel, global::b.y.a);
			if (FacingCell != null)
			{
				Vector3 dir = CLevel.GetDir(this.aso.bek);
				bww.bej = FacingLevel.aza;
				bww.a = this.aso.a + (int)dir.z;
				bww.B = this.aso.B + (int)dir.x;
				bww.bek = CLevel.GetOppositeWall(this.aso.bek);
				if (!FacingCell.Is(CLevel.m.N.D) && PlayerControlled && CLevel.SeeThrough(ref FacingCell.bdn[(int)bww.bek]))
				{
					FacingCell.Set(CLevel.m.N.D);
				}
			}
		}
		else
		{
			FacingCell = null;
		}
		// The effects of the cell being left apply until the animation is halfway, and those of
		// the cell being entered after that.
		if (this.ass != null && base.Progress < 0.5f)
		{
			this.ass.ApplyEffect(this, true);
		}
		else
		{
			this.asr.ApplyEffect( this,true);
		}
		// base.d and base.D form a damped dip after landing: D is the depth that GetViewPos
		// subtracts from eye height, and d is its rate. d is pulled back by 25 plus 25 times D per
		// unit and capped at 5; once D passes 1 while rising, d flips to -0.1, and the dip ends
		// when D is back at 0.
		if (base.d != 0f || base.D > 0f)
		{
			base.D += base.d * 0.016666668f;
			base.d = Mathf.Min(5f, base.d - (base.D * 25f + 25f) * 0.016666668f);
			if (base.D > 1f && base.d > 0f)
			{
				base.d = -0.1f;
			}
			else if (base.D <= 0f)
			{
				base.d = (base.D = 0f);
			}
		}
		if (this.asv != global::c.j.A)
		{
			switch (this.asv)
			{
			case global::c.j.c:
			case global::c.j.D:
			{
				float progress = base.Progress;
				// Oriented triggers are told false for the old facing (asp) when the turn starts
				// and true for the new facing when it ends.
				if (base.Progress == 0f && this.asr.IsOrientedTrigger())
				{
					CGroup.asm.Clicked(this.asp, false, global::C.P.A, this.Is(CGroup.L.a | CGroup.L.c), true);
				}
				// At speed 3.5 a turn takes 18 calls. The rotation is interpolated from asp's
				// facing to aso's, and a footstep plays when progress crosses halfway.
				base.Progress += 0.016666668f * MoveSpeed;
				if (base.Progress < 1f)
				{
					Quaternion cFrom = CLevel.GetRotation(this.asp.bek);
					Quaternion to = CLevel.GetRotation(this.aso.bek);
					SetRotation(Quaternion.Lerp(cFrom, to, base.Progress));
					if (progress <= 0.5f && base.Progress > 0.5f)
					{
						PlayFootStep();
					}
				}
				else
				{
					this.asv = global::c.j.A;
					SetRotation(CLevel.GetRotation(this.aso.bek));
					SetToonDir(this.aso.bek);
					if (this.asr.IsOrientedTrigger())
					{
						CGroup.asm.Clicked(this.aso, true, global::C.P.A, this.Is(CGroup.L.a | CGroup.L.c), true);
					}
				}
				break;
			}
			
			case global::c.j.a:
			case global::c.j.B:
			case global::c.j.b:
			case global::c.j.C:
			{
				if (CGame.m_AutoCenterMouse == global::B.A.B && !CGroup.asl.akt)
				{
					CGroup.asl.i = true;
				}
				// A hard landing (d above 1) freezes the step until the dip settles.
				if (base.d > 1f)
				{
					break;
				}
				// Progress grows by step × speed / 3, so at speed 6 a cell takes about 30 calls,
				// while a bump at speed 20 takes about a third as many.
				float c2 = MoveBlocked ? 20f : MoveSpeed;
				float num = base.Progress;
				base.Progress += 0.016666668f * c2 / 3f;
				b.v dir2 = CLevel.Turn(this.aso.bek, (int)this.asv - 1);
				// Crossing halfway commits the move through MoveToNewCell. If that returns true,
				// dir2 is recomputed from the new facing, asp is shifted one cell back against it,
				// and ass is re-read from asp.
				if (!MoveBlocked && num < 0.5f && base.Progress >= 0.5f)
				{
					if (MoveToNewCell(dir2))
					{
						dir2 = CLevel.Turn(this.aso.bek, (int)this.asv - 1);
						Vector3 dir3 = CLevel.GetDir(dir2);
						this.asp.a -= (int)dir3.z;
						this.asp.B -= (int)dir3.x;
						this.ass = CGroup.asm.GetCell(this.asp);
					}
					PlayFootStep();
				}
				Vector3 dir4 = CLevel.GetDir(dir2);
				Vector3 pos = CGroup.asm.GetPos(this.asp);
				// Cells are 3 units apart, and the view slides from the start cell's position
				// toward the next one; the height is handled separately below.
				Vector3 vector = pos + dir4 * 3f;
				vector.y = (pos.y = this.ast.y);
				Vector3 vector2;
				if (base.Progress < 1f)
				{
					// A bump goes out and back, with t peaking at 0.5, so the party travels at
					// most 0.05 of the way, which is 0.15 units.
					if (MoveBlocked)
					{
						float t = (base.Progress > 0.5f) ? (1f - base.Progress) : base.Progress;
						vector2 = Vector3.Lerp(pos, vector, t * 0.1f);
						vector2.y = (exactHeightAndFall = this.GetExactHeight(this.asp, dir2, this.ast.y, t * 0.1f));
					}
					else
					{
						float y2 = this.ast.y;
						vector2 = Vector3.Lerp(pos, vector, base.Progress);
						exactHeightAndFall = this.GetExactHeight(this.asp, this.aso, this.ast.y, dir2, Mathf.Min(1f, base.Progress));
						// Height eases toward the ground by speed × step per call and holds while
						// falling, so slopes and steps aren't snapped to.
						vector2.y = (CMath.Bigger(FallSpeed, 0f) ? y2 : Mathf.MoveTowards(y2, exactHeightAndFall, c2 * 1f * 0.016666668f));
					}
				}
				else
				{
					float y3 = this.ast.y;
					vector2 = MoveBlocked ? pos : vector;
					vector2.y = (CMath.Bigger(FallSpeed, 0f) ? y3 : exactHeightAndFall);
					this.asv = global::c.j.A;
					this.ass = null;
				}
				SetPos(vector2);
				// Before halfway, the ground target is the current height, so the fall check below
				// cannot start a new fall from the cell being left.
				if (base.Progress < 0.5f)
				{
					exactHeightAndFall = this.ast.y;
				}
				
				HeadBobSpeed = 6f;
				HeadBobAmount = 1f;
				flag = true;
				break;
			}
			}
			// When the command has just ended, one stored command is replayed as a held press.
			// Queued mode takes the top CommandBuffer entry; Timed mode replays QueuedCommand only
			// if it hasn't expired, and clears it either way.
			if (this.asv == global::c.j.A)
			{
				if (CommandBufferingMode == BufferingMode.Queued)
				{
					if (NbBufferedCommand > 0)
					{
						Process(CommandBuffer[NbBufferedCommand -= 1], false, false, 0);
					}
				}
				else if (QueuedCommand != global::c.j.A)
				{
					if (CGroup.asl.ale < QueuedCommandEndTime)
					{
						Process(QueuedCommand, false, false, 0f);
					}
					QueuedCommand=global::c.j.A;
				}
			}
		}
		// Vertical bob follows sin(phase) and sideways bob follows sin(phase / 2), both scaled by
		// CGroup.asl settings, HeadBobAmount and CGame.m_Bobbing. The amount decays on each call,
		// and once it runs out, or the party isn't moving and the sine is near zero, the phase and
		// vertical offset reset.
		if (HeadBobAmount > 0f)
		{
			HeadBobPhase += 0.016666668f * CGroup.asl.aiv * HeadBobSpeed;
			float y4 = 37.699112f;
			if (HeadBobPhase > y4)
			{
				HeadBobPhase -= y4;
			}
			float num2 = Mathf.Sin(HeadBobPhase);
			HeadMotion.y = num2 * CGroup.asl.aiw * HeadBobAmount * CGame.m_Bobbing;
			HeadMotion.x = Mathf.Sin(HeadBobPhase * 0.5f) * CGroup.asl.aix * HeadBobAmount * CGame.m_Bobbing;
			HeadBobAmount -= 0.016666668f * CGroup.asl.aiv * HeadBobSpeed / 3.14159274f;
			if (HeadBobAmount < 0f || (!flag && Mathf.Abs(num2) < 0.1f))
			{
				HeadBobPhase = 0f;
				HeadMotion.y = 0f;
			}
		}
		// Falling is handled when the party is above the ground height or is already falling.
		if (this.ast.y > exactHeightAndFall || CMath.Bigger(FallSpeed, 0f))
		{
			// A teleporter cell reached within 0.375 of its floor relocates the party instead of
			// letting it fall; num3 is 1 - asv while moving and 0 otherwise.
			if (this.Teleporting(NoTriggerType()) && this.ast.y < CGroup.asm.GetExactHeight(this.aso, global::b.W.E) + 0.375f)
			{
				int num3 = this.IsMoving() ? (1 - (int)this.asv) : 0;
				this.SetLocation((this.asr.bds as CLevel.i).A, true, num3, false);
				FallSpeed = 0f;
				FallStartHeight = (exactHeightAndFall = this.GetExactHeightAndFall(FallSpeed));
			}
			else
			{
				// A new fall starts at speed 2 and cancels any landing dip; the speed then grows
				// by 9.81 per unit of time on each call.
				if (!CMath.Bigger(FallSpeed, 0f))
				{
					FallStartHeight = this.ast.y;
					FallSpeed = 2f;
					base.d = 0f;
				}
				FallSpeed += 9.81f * 0.016666668f;
				this.ast.y = this.ast.y - FallSpeed * 0.016666668f;
				if (!CMath.Bigger(this.ast.y, exactHeightAndFall))
				{
					this.ast.y = exactHeightAndFall;
					// On landing, d = FallSpeed - 2 starts the dip, which is ignored below 1.5.
					// Each toon takes min(1, 0.1 × (drop / 3)²) times its c attribute as damage,
					// applied only from 0.08 up. Example: a 3-unit drop gives 0.1, while 2.5 gives
					// about 0.069 and no damage.
					base.d = Mathf.Max(0f, (FallSpeed - 2f) * 1f);
					if (base.d < 1.5f)
					{
						base.d = 0f;
					}
					float num4 = Mathf.Min(1f, 0.1f * CMath.Squarred((FallStartHeight - exactHeightAndFall) / 3f));
					if (num4 >= 0.08f)
					{
						foreach (CToon toon in bvt)
						{
							toon.ApplyDamage(null, num4 * (float)toon.GetAttribute(global::B.i.c), global::B.j.d);
						}
					}
					FallSpeed = 0f;
					FallStartHeight = exactHeightAndFall;
				}
				this.SetPos(this.ast);
			}
		}
		// Fighting is true when any toon's cig list is non-empty, and it is passed to Regen below.
		Fighting = false;
		for (int i = 0; i < bvt.Length; i++)
		{
			if (bvt[i].cig.Count > 0)
			{
				Fighting = true;
				break;
			}
		}
		for (int j = 0; j < bvt.Length; j++)
		{
			bvt[j].Process();
		}
		// NbAlive is recounted only while flag M is set and someone is alive (or m_DevMode is set), so
		// an all-dead party stays at 0.
		if (CGroup.asl.M && (NbAlive > 0 || CGame.m_DevMode))
		{
			NbAlive = 0;
			for (int k = 0; k < bvt.Length; k++)
			{
				bvt[k].Regen(Fighting);
				if (!bvt[k].IsDead())
				{
					NbAlive++;
				}
			}
		}
	}

	/// <summary>
	/// Counts the keys whose location axo.bej equals Level.
	/// </summary>
	internal int GetNbKeyInLevel(int Level)
	{
		int num = 0;
		for (CItem entity = KeyRing.A as CItem; entity != null; entity = (((CChainElement)entity).a as CItem))
		{
			if (entity.axo.bej == Level)
			{
				num++;
			}
		}
		return num;
	}
	/// <summary>
	/// Keys of kind cc.a are used up on pickup for level Key.B - 1: if that level's azn is clear it
	/// is set, otherwise SetAllAutoMapped runs, each with its own notification. Other keys go onto
	/// KeyRing. The key's world object is destroyed in both cases.
	/// </summary>
	internal void AddToKeyRing(CItem Key)
	{
		Key.DestroyObj();
		if ((Key.axi as CKeyDesc).ayp == CKeyDesc.cc.a)
		{
			CLevel level = CGroup.asm.GetLevel(Key.B - 1);
			if (level != null)
			{
				if (level.azn)
				{
					level.SetAllAutoMapped();
					CGroup.asl.akq.AddNotification("LevelFullMapped", new string[]
					{
						Key.B.ToString()
					});
				}
				else
				{
					level.azn = true;
					CGroup.asl.akq.AddNotification("LevelAutoMapped", new string[]
					{
						Key.B.ToString()
					});
				}
			}
			CSoundEngine.Play2D(Key.axi.axu, "Pickup", "Action", 1f, true);
			return;
		}
		KeyRing.Add(Key);
		CGroup.asl.akq.AddNotification("AddedToKeyRing", new string[]
		{
			Key.axi.axu
		});
		CSoundEngine.Play2D(Key.axi.axu, "KeyPickup", "Action", 1f, true);
	}
	/// <summary>
	/// Returns the first slot holding a stack that isn't full, with the same description, B and
	/// axl, or -1 if there is none; items whose axx is 1 or less never stack.
	/// </summary>
	internal int GetInventoryStackIndex(CItem Item)
	{
		if (Item.axi.axx > 1)
		{
			for (int i = 0; i < InventorySlots.Length; i++)
			{
				if (InventorySlots[i].A != null)
				{
					if (InventorySlots[i].A.axi == Item.axi)
					{
						if (InventorySlots[i].A.B == Item.B)
						{
							if (InventorySlots[i].A.axl == Item.axl)
							{
								if (InventorySlots[i].xy < Item.axi.axx)
								{
									return i;
								}
							}
						}
					}
				}
			}
		}
		return -1;
	}
	internal int GetInventorySmallestStackIndex(CItem Item)
	{
		return GetInventorySmallestStackIndex(Item.axi, Item.B, (int)Item.axl);
	}
	/// <summary>
	/// Returns the smallest stack with exactly this description, B and SubId, or -1. Unlike
	/// GetInventoryStackIndex, it ignores axx, so full stacks also count.
	/// </summary>
	internal int GetInventorySmallestStackIndex(CItemDesc Item, int Level, int SubId)
	{
		int num = -1;
		for (int i = 0; i < InventorySlots.Length; i++)
		{
			if (InventorySlots[i].A != null)
			{
				if (InventorySlots[i].A.axi == Item)
				{
					if (InventorySlots[i].A.B == Level)
					{
						if (InventorySlots[i].A.axl == SubId)
						{
							if (num == -1 || InventorySlots[i].xy < InventorySlots[num].xy)
							{
								num = i;
							}
						}
					}
				}
			}
		}
		return num;
	}
	/// <summary>
	/// Destroys the world object of an item that is now held and plays feedback; when the item
	/// joined an existing stack, only that stack's count records it.
	/// </summary>
	internal void AddedToInventory(CItem Item, bool Notify = true)
	{
		Item.DestroyObj();
		if (Notify)
		{
			CGroup.asl.akq.AddNotification("PutInInventory", new string[]
			{
				Item.GetName()
			});
		}
		CSoundEngine.Play2D(Item.axi.axu, "Pickup", "Action", 1f, true);
	}
	/// <summary>
	/// Adds the item to the first partial stack, or else to the first empty slot; when the
	/// inventory is full it returns false and leaves the item as it was.
	/// </summary>
	internal bool AddToInventory(CItem Item, bool Notify = true)
	{
		int inventoryStackIndex = GetInventoryStackIndex(Item);
		if (Item.axj == CItemDesc.cb.c && Item.axi.axt == CItemDesc.Z.b && Item.axi.ayn == global::b.c.e && (Item.axi as CGearDesc).Kind == CGearDesc.GearKind.Cloth)
		{
			CAchievements.UnlockAchievement(global::B.l.f);
		}
		if (inventoryStackIndex >= 0)
		{
			InventorySlots[inventoryStackIndex].xy++;
			AddedToInventory(Item, Notify);
			return true;
		}
		if (NbFreeInventorySlot > 0)
		{
			for (int i = 0; i < InventorySlots.Length; i++)
			{
				if (InventorySlots[i].A == null)
				{
					PutInInventory(Item, i);
					AddedToInventory(Item, Notify);
					return true;
				}
			}
		}
		Debug.Log("Inventory Full ; can't add '" + Item.axi.axu + "'");
		return false;
	}
	/// <summary>
	/// Sets a stack of one and fills an empty quick slot: consumables with aei 0 go to
	/// QuickConsumableA, and those with aei ca.a go to QuickConsumableB. The slot must be empty,
	/// since NbFreeInventorySlot is decremented regardless.
	/// </summary>
	internal void PutInInventory(CItem Item, int Slot)
	{
		InventorySlots[Slot].A = Item;
		InventorySlots[Slot].xy = 1;
		NbFreeInventorySlot--;
		if (Item.axi.axt == CItemDesc.Z.C)
		{
			CConsumableDesc cConsumableDesc = Item.axi as CConsumableDesc;
			if ((int)cConsumableDesc.aei == 0)
			{
				if (QuickConsumableA == null)
				{
					QuickConsumableA = Item;
					return;
				}
			}
			else if (cConsumableDesc.aei == CConsumableDesc.ca.a && QuickConsumableB == null)
			{
				QuickConsumableB = Item;
				return;
			}
		}
	}
	/// <summary>
	/// Takes one item from a stack. For the last one, it returns the stored object, frees the slot
	/// and, if that object was a quick item, picks a replacement, preferring the same description
	/// and B. Otherwise it returns a copy with a fresh Num from CEntity.afo, and the stored object
	/// stays in the slot.
	/// </summary>
	internal CItem RemoveFromInventory(int Slot)
	{
		CItem cItem = InventorySlots[Slot].A;
		if (--InventorySlots[Slot].xy <= 0)
		{
			InventorySlots[Slot].A = null;
			NbFreeInventorySlot++;
			if (cItem == QuickConsumableA)
			{
				QuickConsumableA = this.FindBestConsumable(CConsumableDesc.ca.A, QuickConsumableA);
			}
			else if (cItem == QuickConsumableB)
			{
				QuickConsumableB = this.FindBestConsumable(CConsumableDesc.ca.a, QuickConsumableB);
			}
		}
		else
		{
			cItem = new CItem(cItem);
			cItem.Num = ++CEntity.afo;
		}
		return cItem;
	}
	/// <summary>
	/// Returns a remaining item with Current's description and B as soon as one is reached.
	/// Otherwise it returns the consumable of Kind with the highest B, breaking ties by the larger
	/// axw, or null when there is none.
	/// </summary>
	CItem FindBestConsumable(CConsumableDesc.ca Kind, CItem Current = null)
	{
		CItem cItem = null;
		for (int i = 0; i < InventorySlots.Length; i++)
		{
			if (InventorySlots[i].A != null)
			{
				if (Current != null && InventorySlots[i].A.axi == Current.axi && InventorySlots[i].A.B == Current.B)
				{
					return InventorySlots[i].A;
				}
				if (InventorySlots[i].A.axi.axt == CItemDesc.Z.C)
				{
					CConsumableDesc cConsumableDesc = InventorySlots[i].A.axi as CConsumableDesc;
					if (cConsumableDesc.aei == Kind)
					{
						if (cItem == null || InventorySlots[i].A.B > cItem.B || (InventorySlots[i].A.B == cItem.B && cConsumableDesc.axw > cItem.axi.axw))
						{
							cItem = InventorySlots[i].A;
						}
					}
				}
			}
		}
		return cItem;
	}
	/// <summary>
	/// Sums the stack counts of every slot with MatchItem's description, whatever their B.
	/// </summary>
	internal int GetNbItem(CItem MatchItem)
	{
		int num = 0;
		CItemDesc axi = MatchItem.axi;
		for (int i = 0; i < InventorySlots.Length; i++)
		{
			if (InventorySlots[i].A != null)
			{
				CItem a = InventorySlots[i].A;
				CItemDesc axi2 = a.axi;
				if (axi2 == axi)
				{
					num += InventorySlots[i].xy;
				}
			}
		}
		return num;
	}
	/// <summary>
	/// Fills Selection with consumables of MatchItem's aei kind, one entry per description and B
	/// with their counts merged, leaving out MatchItem's own description and B. It returns the
	/// number of entries, and Selection must have room for all of them.
	/// </summary>
	internal int GetAllMatchingConsumable(CItem MatchItem, ref CGame.ItemStack[] Selection)
	{
		int num = 0;
		CConsumableDesc cConsumableDesc = MatchItem.axi as CConsumableDesc;
		for (int i = 0; i < InventorySlots.Length; i++)
		{
			if (InventorySlots[i].A != null)
			{
				CItem a = InventorySlots[i].A;
				CConsumableDesc cConsumableDesc2 = a.axi as CConsumableDesc;
				if (cConsumableDesc2 != null)
				{
					if (cConsumableDesc2.aei == cConsumableDesc.aei)
					{
						if (cConsumableDesc2 != cConsumableDesc || a.B != MatchItem.B)
						{
							int j;
							for (j = 0; j < num; j++)
							{
								if (Selection[j].A.axi == cConsumableDesc2 && (int)Selection[j].A.B == (int)a.B)
								{
									Selection[j].aqg += InventorySlots[i].xy;
									break;
								}
							}
							if (j >= num)
							{
								Selection[num].A = a;
								Selection[num].aqg = InventorySlots[i].xy;
								num++;
							}
						}
					}
				}
			}
		}
		return num;
	}

	/// <summary>
	/// Negative Xp does nothing. A null MobName gives a plain GotXp notification; any other value
	/// gives the mob-kill message with the mob's name and level.
	/// </summary>
	internal void AddXp(int Xp, string MobName = "\0\0", int MobLevel = 0)
	{
		if (Xp < 0)
		{
			return;
		}
		if (MobName != null)
		{
			CGroup.asl.akq.AddNotification("XpMobKill", new string[]
			{
				Xp.ToString(),
				CMenuSys.GetText(MobName, true, 0),
				MobLevel.ToString()
			});
		}
		else
		{
			CGroup.asl.akq.AddNotification("GotXp", new string[]
			{
				Xp.ToString()
			});
		}
		foreach (CToon toon in bvt)
		{
			// When this toon's B plus Xp reaches its b and no toon has a higher CEntity level,
			// each toon copies cjv into cjx at its current CEntity level, if that index is in
			// range.
			if (toon.B + Xp >= toon.b)
			{
				bool flag = true;
				foreach (CToon toon2 in bvt)
				{
					if (((CEntity)toon2).B > ((CEntity)toon).B)
					{
						flag = false;
						break;
					}
				}
				if (flag)
				{
					foreach (CToon toon3 in bvt)
					{
						if (((CEntity)toon3).B < toon3.cjx.Length)
						{
							toon3.cjx[((CEntity)toon3).B].Copy(toon3.cjv);
						}
					}
				}
			}
			// When AddXp reports true and the toon is now at CEntity level 2 while every other
			// toon is at 1, the Event-1stLevelUp dialog plays for it.
			if (toon.AddXp(Xp) && ((CEntity)toon).B == 2)
			{
				bool flag2 = true;
				foreach (CToon toon4 in bvt)
				{
					if (toon4.cij != toon.cij && ((CEntity)toon4).B != 1)
					{
						flag2 = false;
						break;
					}
				}
				if (flag2)
				{
					CGroup.asl.akq.LoadDialog("Event-1stLevelUp", this.aso, toon.cij, 0f, true);
				}
			}
		}
	}
	/// <summary>
	/// Sums count × ayi over all 84 slots, plus the ayi of every item in each toon's cih.
	/// GetCarryWeight reads this cached total, so it must be rerun after inventory or equipment
	/// changes.
	/// </summary>
	internal void CalculateCarryWeight()
	{
		InventoryWeight = 0f;
		for (int i = 0; i < 84; i++)
		{
			if (InventorySlots[i].A != null)
			{
				InventoryWeight += (float)InventorySlots[i].xy * InventorySlots[i].A.axi.ayi;
			}
		}
		foreach (CToon toon in bvt)
		{
			foreach (CItem cItem in toon.cih)
			{
				if (cItem != null)
				{
					InventoryWeight += cItem.axi.ayi;
				}
			}
		}
	}
	/// <summary>
	/// Adds the weight of the item held by CGuiItem.A when it is an item (T.a), so holding an item
	/// counts toward the move limit.
	/// </summary>
	internal float GetCarryWeight()
	{
		if (CGuiItem.A != null && CGuiItem.A.avz.afr == CEntity.T.a)
		{
			return InventoryWeight + (CGuiItem.A.avz as CItem).axi.ayi;
		}
		return InventoryWeight;
	}
	/// <summary>
	/// Each toon contributes the square root of its attribute A plus its base A, and the sum is
	/// scaled by MaxWeightX. Example: 10 + 6 for all four toons gives 4 × 4 = 16 × MaxWeightX.
	/// </summary>
	internal float GetMaxWeight()
	{
		float num = 0f;
		for (int i = 0; i < bvt.Length; i++)
		{
			num += Mathf.Sqrt((float)(bvt[i].GetAttribute(global::B.i.A) + bvt[i].GetBaseAttribute(global::B.i.A)));
		}
		return num * CGame.ajd.MaxWeightX;
	}
	/// <summary>
	/// Sorts the living toons, minus Exclude, in ascending order by abo, or by abo - m_MaxHp with
	/// SortByLostHealth. Num &gt; 0 picks the Num-th highest and Num &lt; 0 the -Num-th lowest,
	/// both clamped to the count; Num 0 returns null unless only one toon qualifies. Example: for
	/// values 10, 30, 50, Num 1 gives 50, Num -1 gives 10, and Num 5 gives 10. The count relies on
	/// NbAlive being current and on Exclude being alive.
	/// </summary>
	internal CToon GetToonByHealth(int Num, CToon Exclude, bool SortByLostHealth = false)
	{
		int num = NbAlive;
		if (Exclude != null)
		{
			num--;
		}
		if (num <= 0)
		{
			return null;
		}
		int[] array = new int[num];
		CToon[] array2 = new CToon[num];
		int num2 = 0;
		foreach (CToon cToon in bvt)
		{
			if (!(cToon == Exclude) && !cToon.IsDead())
			{
				if (SortByLostHealth)
				{
					array[num2] = (int)(cToon.abo - cToon.m_MaxHp);
				}
				else
				{
					array[num2] = cToon.abo;
				}
				array2[num2++] = cToon;
			}
		}
		CAssert.Check(num2 == num);
		if (num == 1)
		{
			return array2[0];
		}
		System.Array.Sort<int, CToon>(array, array2);
		if (Num > 0)
		{
			Num = Mathf.Min(Num, num);
			return array2[num - Num];
		}
		if (Num < 0)
		{
			Num = Mathf.Max(Num, -num);
			return array2[-Num - 1];
		}
		return null;
	}
	/// <summary>
	/// True when the facing wall's bax.bar is D.C with baz set, and the cell's bdp list holds an
	/// item whose afs equals twice the facing value.
	/// </summary>
	internal bool IsFacingOccupiedHolder()
	{
		if (this.asr.bdn[(int)this.aso.bek].bax.bar == CLevel.c.D.C && this.asr.bdn[(int)this.aso.bek].baz != null)
		{
			if (this.asr.bdp != null)
			{
				for (CItem entity = this.asr.bdp.A as CItem; entity != null; entity = (((CChainElement)entity).a as CItem))
				{
					if ((int)entity.afs == (int)this.aso.bek * 2)
					{
						return true;
					}
				}
			}
		}
		return false;
	}
	internal void Attacked(AttackDirection Direction)
	{
		AttackedTime[(int)Direction] = CGroup.asl.ale + 1.5;
	}
	/// <summary>
	/// The eye point is 1.7 above ast, lowered by the landing dip D, with the offset scaled by
	/// Coeff.
	/// </summary>
	internal Vector3 GetViewPos(float Coeff = 1f)
	{
		Vector3 result = this.ast;
		result.y += (1.7f - base.D) * Coeff;
		return result;
	}
	/// <summary>
	/// Gives each toon with cit set the first voice of its cis group (bzc[1] if cis, else bzc[0])
	/// that isn't used by a toon without cit in that group or already handed out earlier in this
	/// call. A group's used table is built once, when it is first needed, and a toon gets no voice
	/// when all are taken.
	/// </summary>
	internal void AutoAssignVoices()
	{
		bool[][] array = null;
		for (int i = 0; i < bvt.Length; i++)
		{
			CToon cToon = bvt[i];
			if (cToon.cit)
			{
				if (array == null)
				{
					array = new bool[2][];
				}
				int num2 = cToon.cis ? 1 : 0;
				if (array[num2] == null)
				{
					array[num2] = new bool[CSoundEngine.bzc[num2].Length];
					for (int j = 0; j < bvt.Length; j++)
					{
						CToon cToon2 = bvt[j];
						if (!cToon2.cit && cToon2.cis == cToon.cis)
						{
							for (int k = 0; k < CSoundEngine.bzc[num2].Length; k++)
							{
								if (CSoundEngine.bzc[num2][k] == cToon2.ciq)
								{
									array[num2][k] = true;
									break;
								}
							}
						}
					}
				}
				for (int k = 0; k < CSoundEngine.bzc[num2].Length; k++)
				{
					if (!array[num2][k])
					{
						cToon.AssignVoice(CSoundEngine.bzc[num2][k]);
						array[num2][k] = true;
						break;
					}
				}
			}
		}
	}
}
