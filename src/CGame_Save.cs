/*
 * Writes and reads a saved game as a sequence of chunks, each made of a short chunk ID, an int
 * body size and the body. WriteChunk and LoadChunkWithPos pick the per-subsystem Save or Load
 * method from the ID, and some of those methods nest further chunks. The stored size lets the
 * reader seek to the chunk end however many bytes the body consumed. Load(string) picks and opens
 * a file, checks its header, resets lookup state unless a party is imported, and hands the file to
 * the SequentialLoad coroutine. Each Save method writes its fields in the order its Load
 * counterpart reads them.
 */
using UnityEngine;
using System.Collections.Generic;

partial class CGame : MonoBehaviour
{ //Handles Saving & Load of the game
	/// <summary>
	/// Chunk IDs are written as shorts taken from the implicit values of this declaration order, so
	/// inserting or reordering members changes the IDs that existing save files carry.
	/// </summary>
	public enum EChunk {
		None = 0,

		Game,//General game variables
		Map,//Map
		MobGroup,//m_MobGroup in level's cells
		Party,//Party
		Music,//Music

		Dying,//Mob dying

		Generators,//Generator
		History,//History
		EnchantNames,//EnchantmentDesc list

		XMob,//XMob params
		Entity,//Entity base params
		Projectiles,//Projectile

		MovingLifts,//MovingLift to save

		Cell,//Cell data
		Level,//Level
		SwitchTarget,//SwitchTarget
		Switchable,//Switchable
		WallSwitchable,//WallSwitchable
		WallSwitchTarget,//WallSwitchTarget
		ClickableItem,//GuiClickable Item
		LevelItem,//LevelItem
		ClickableMessage,//GuiClickable Message
		Field,//Field

		ItemNames,//ItemDesc list
		CombatEvents,//CombatEvent list
		DelayedSwitches,//DelayedSwitch list
		Dots,//Dot list
		GeneralParameters,//GeneralParameters
		Animation,//Animation
		MobNames//MobDesc
	}

	/// <summary>
	/// Each member is a bit position in a saved combat event's option byte: Entity is bit 0,
	/// Ancestor bit 1, Desc bit 2 and Item bit 3.
	/// </summary>
	public enum ECombatEventFlag { Entity, Ancestor, Desc, Item }//Flags for Saving CombatEvent

	/// <summary>
	/// Writes the chunk ID and a placeholder size, then the body chosen by Chunk, and finally seeks
	/// back to patch the size. Obj and Param are only used by chunk kinds that save one specific
	/// object. Bodies may call WriteChunk again, as the dying and projectile lists do, and the
	/// outer size then includes the nested chunks' headers.
	/// </summary>
	internal void WriteChunk(CTooFile Fp, EChunk Chunk, object Obj = null, int Param = 0)
	{
		Fp.WriteShort((short)Chunk); //Chunk ID
		// Position of the size field, remembered so it can be overwritten once the body length is
		// known.
		long FirstPos = Fp.GetPosition();
		Fp.WriteInt(0); //Chunk size saved at end

		switch (Chunk)
		{
			case EChunk.MobNames: SaveMobName(Fp); break;
			case EChunk.ItemNames: SaveItemName(Fp); break;
			case EChunk.EnchantNames: SaveEnchantName(Fp); break;
			case EChunk.Game: Save(Fp); break;
			case EChunk.Map: akp.Save(Fp); break;
			case EChunk.Level: (Obj as CLevel).Save(Fp, Param); break;
			case EChunk.MobGroup: (Obj as CMobGroup).Save(Fp); break;
			case EChunk.Party: ako.Save(Fp, false); break;
			case EChunk.Music: CSoundEngine.Save(Fp); break;
			case EChunk.CombatEvents: SaveCombatEvent(Fp); break;
			case EChunk.Dying: SaveDying(Fp); break;
			case EChunk.DelayedSwitches: SaveDelayedSwitch(Fp); break;
			case EChunk.MovingLifts: SaveMovingLift(Fp); break;
			case EChunk.Generators: SaveGenerator(Fp); break;
			// The global dot list comes first, then each toon's own dot list and dot target in
			// party order; the Dots case of LoadChunkWithPos reads them back in the same order.
			case EChunk.Dots: 
				amf.Save(Fp);
				//Toons Dot List
				foreach(CToon Toon in ako.bvt)
				{
					Toon.cjm.Save(Fp);
					Toon.SaveDotTarget(Fp);
				}
				break;
			case EChunk.Projectiles: SaveProjectile(Fp); break;
			case EChunk.Entity: (Obj as CEntity).Save(Fp); break;
			case EChunk.History: CStory.ChatLog.SaveAll(Fp); break;
			case EChunk.GeneralParameters: anb.Save(Fp); break;
			case EChunk.Animation: CPropAnim.Save(Obj as Animation, Fp); break;
			case EChunk.XMob: (Obj as CMob.Mecanim).WriteChunk(Fp); break;
			case EChunk.Cell: (Obj as CLevel.m).Save(Fp, Param); break;
			case EChunk.LevelItem: (Obj as CLevel.m).SaveItem(Fp); break;
			case EChunk.Switchable: (Obj as CLevel.m).SaveSwitchable(Fp); break;
			case EChunk.SwitchTarget: (Obj as CLevel.m).SaveSwitchTarget(Fp); break;
			case EChunk.WallSwitchable: (Obj as CLevel.m).SaveWallSwitchable(Fp, Param); break;
			case EChunk.WallSwitchTarget: (Obj as CLevel.m).SaveWallSwitchTarget(Fp, Param); break;
			case EChunk.ClickableItem:
			// Both clickable kinds share one static writer; the loader tells them apart by the
			// chunk ID it reads.
			case EChunk.ClickableMessage: CLevel.m.SaveGuiClickable(Fp, Param, Obj as CGuiClickable); break;
			case EChunk.Field: (Obj as CLevel.g).Save(Fp); break;
			default: CAssert.Check(false, "WriteChunk : Unknown Chunk #" + Chunk); break;
		}

		//Chunk size saving
		long Backup = Fp.GetPosition();
		Fp.SetPosition(FirstPos);
		// Subtracting 4 leaves out the size field itself, so the value counts only body bytes.
		// Example: a size field at position 10 and a body ending at 30 give 30 - 10 - 4 = 16.
		int ChunkSize = (int)(Backup - FirstPos - 4);
		Fp.WriteInt(ChunkSize);
		// Returns the write position to the body end so the next chunk follows this one.
		Fp.SetPosition(Backup);
	}

	/// <summary>
	/// Saves mob names in current table order; LoadMobName turns them into a map from saved index
	/// to current index.
	/// </summary>
	void SaveMobName(CTooFile Fp)
	{
		Fp.WriteShort((short)ajd.aqz.Length);
		for (int i = 0; i < ajd.aqz.Length; i++)
				Fp.WriteString(ajd.aqz[i].bsl);
	}

	/// <summary>
	/// Seven item categories, each saved as a count followed by the names in that category's order.
	/// </summary>
	void SaveItemName(CTooFile Fp)
	{
		for (int i = 0; i < 7; i++)
		{
			Fp.WriteShort((short)ajd.arf[i].Length);
			for (int j = 0; j < ajd.arf[i].Length; j++)
				Fp.WriteString(ajd.arf[i][j].axu);
		}
	}

	void SaveEnchantName(CTooFile Fp)
	{
		Fp.WriteShort((short)ajd.Enchantments.Length);
		for (int i = 0; i < ajd.Enchantments.Length; i++)
			Fp.WriteString(ajd.Enchantments[i].afh);
	}

	/// <summary>
	/// The order of fields here is the layout of the Game chunk and has to match Load(CTooFile)
	/// step for step, including the constant bool and the trailing padding.
	/// </summary>
	void Save(CTooFile Fp)
	{
		Fp.WriteDouble(ale);
		Fp.WriteDouble(alf);
		Fp.WriteDouble(ali);
		Fp.WriteDouble(alg);
		Fp.WriteDouble(alj);
		Fp.WriteFloat(aln);
		Fp.WriteFloat(alo);

		Fp.WriteByte((byte)alm);
		Fp.WriteShort((short)alv);

		for (int i = 0; i < amg.Length; i++)
			Fp.WriteBool(amg[i]);

		//Targeted & Active toons
		Fp.WriteByte((byte)(amh != null ? amh.cij : -1));
		Fp.WriteByte((byte)anv.cij);

		Fp.WriteBool(m_ShowPrimaryHp);

		Fp.WriteInt(CEntity.afo);
		Fp.WriteInt(CLevel.J.A);

		Fp.WriteBool(false);
		ako.aso.Save(Fp);

		Fp.WriteByte((byte)anc);
		// Stored offset by one, so an ako.B of -1 is written as 0; Load subtracts 1 again.
		Fp.WriteShort((short)(ako.B + 1));

		// Load checks this bool before reading anf, so the anf block is only read when the bool is
		// true.
		Fp.WriteBool(true);
		anf.Save(Fp);

		// A dialog flag, followed by the dialog name only while a dialog runs; Load stores that
		// name in aqf.
		Fp.WriteBool(akq.IsDialogRunning());
		if (akq.IsDialogRunning())
			Fp.WriteString(akq.dialog.dialogName);

		Fp.WriteBool(ajl);

		// 249 zero bytes of padding that Load reads and discards; turning some of them into new
		// fields leaves the chunk size unchanged.
		for (int i = 0; i < 249; i++)
			Fp.WriteByte(0);
	}

	/// <summary>
	/// Sets the bit numbered by the flag; for example, Item (3) ORs in 8. IsFlag tests the same
	/// bit.
	/// </summary>
	void SetFlag(ref int Flag, ECombatEventFlag BitFlag) { Flag |= 1 << ((int)BitFlag & 31); }
	bool IsFlag(int Flag, ECombatEventFlag BitFlag) { return ((Flag & (1 << (int)BitFlag)) != 0); }

	/// <summary>
	/// Saves every slot of the fixed-size alu array. Each event starts with an option byte that
	/// tells which optional references follow, and only those references are written, as IDs.
	/// Example: an event with A and adx set but no adv or adw gets Opt = 1 | 8 = 9, followed by
	/// A.Num, then the item's axt byte and axw short.
	/// </summary>
	void SaveCombatEvent(CTooFile Fp)
	{
		Fp.WriteShort((short)alu.Length);
		foreach (CCombatEvent Ev in alu)
		{
			int Opt = 0;
			if (Ev.A != null) SetFlag(ref Opt, ECombatEventFlag.Entity);
			if (Ev.adv != null) SetFlag(ref Opt, ECombatEventFlag.Ancestor);
			if (Ev.adw != null) SetFlag(ref Opt, ECombatEventFlag.Desc);
			if (Ev.adx != null) SetFlag(ref Opt, ECombatEventFlag.Item);
			Fp.WriteByte((byte)Opt);

			if (IsFlag(Opt, ECombatEventFlag.Entity)) Fp.WriteInt(Ev.A.Num);
			if (IsFlag(Opt, ECombatEventFlag.Ancestor)) Fp.WriteInt(Ev.adv.Num);
			if (IsFlag(Opt, ECombatEventFlag.Desc)) Fp.WriteInt(Ev.adw.yt);
			if (IsFlag(Opt, ECombatEventFlag.Item))
			{
				Fp.WriteByte((byte)Ev.adx.axt);
				Fp.WriteShort((short)Ev.adx.axw);
			}

			Fp.WriteByte((byte)Ev.ady);
			Fp.WriteByte((byte)Ev.adz);

			Fp.WriteInt(Ev.aea);
			Fp.WriteInt(Ev.a);

			// aeb is saved without a count, so the reader relies on its new event's aeb array
			// having the same length.
			for (int i = 0; i < Ev.aeb.Length; i++)
				Fp.WriteInt(Ev.aeb[i]);

			Fp.WriteFloat(Ev.aec);
			Fp.WriteDouble(Ev.aed);
			Fp.WriteBool(Ev.aee);
			Fp.WriteBool(Ev.aef);
			Fp.Write(Ev.aeg);
		}
	}

	/// <summary>
	/// Each dying mob is saved as a nested Entity chunk, followed by a bool that LoadDying reads
	/// and ignores.
	/// </summary>
	void SaveDying(CTooFile Fp)
	{
		Fp.WriteShort((short)ama.Count);
		foreach (CDying Dying in ama)
		{
			WriteChunk(Fp, EChunk.Entity, Dying.Mob);
			Fp.WriteBool(false);
		}
	}

	/// <summary>
	/// The source and target locations write their own data; the counter, action, delay and flags
	/// follow in the order LoadDelayedSwitch reads them.
	/// </summary>
	void SaveDelayedSwitch(CTooFile Fp)
	{
		Fp.WriteShort((short)m_SwitchList.Count);
		foreach (CDelayedSwitch Ev in m_SwitchList)
		{
			Ev.Source.Save(Fp);
			Ev.TargetLocation.Save(Fp);
			Fp.WriteInt(Ev.Counter);
			Fp.WriteByte((byte)Ev.Action);
			Fp.WriteDouble(Ev.Delay);
			Fp.WriteBool(Ev.FlagA);
			Fp.WriteBool(Ev.FlagB);
			Fp.WriteBool(Ev.FlagC);
		}
	}

	/// <summary>
	/// Saves each moving lift as its location plus the bej value, which LoadMovingLift uses to find
	/// the lift again.
	/// </summary>
	void SaveMovingLift(CTooFile Fp)
	{
		Fp.WriteShort((short)m_MovingLiftList.Count);
		foreach (CMovingLift Ev in m_MovingLiftList)
		{
			Ev.Lift.bbe.Save(Fp);
			Fp.WriteShort((short)Ev.Lift.bbe.bej);
		}
	}

	/// <summary>
	/// Generators are saved only by ID; LoadGenerator resolves them through FindGenerator.
	/// </summary>
	void SaveGenerator(CTooFile Fp)
	{
		Fp.WriteShort((short)m_GeneratorList.Count);
		foreach (CAGenerator Ev in m_GeneratorList)
			Fp.WriteInt(Ev.m_GeneratorData.a);
	}

	/// <summary>
	/// Each active entity's CProjectile component data is written before the entity chunk itself,
	/// and LoadProjectile reads them in that order.
	/// </summary>
	void SaveProjectile(CTooFile Fp)
	{
		Fp.WriteShort((short)m_ActiveList.Count);
		foreach (CEntity Ev in m_ActiveList)
		{
			CProjectile Proj = Ev.afp.GetComponent<CProjectile>();
			Proj.Save(Fp);
			WriteChunk(Fp, EChunk.Entity, Ev, 0); // save as simple entity
		}
	}

	/// <summary>
	/// Writes the count as a short, then a key and a value for each pair; LoadDic reads the same
	/// layout.
	/// </summary>
	static internal void WriteDic(CTooFile Fp, Dictionary<string, double> Var)
	{
		Fp.WriteShort((short)Var.Count);
		foreach (KeyValuePair<string, double> Pair in Var)
		{
			Fp.WriteString(Pair.Key);
			Fp.WriteDouble(Pair.Value);
		}
	}

	/// <summary>
	/// True whenever aqb is positive, which covers the sequential load itself (aqb == 100) and the
	/// values set by SequentialLoadingFinished.
	/// </summary>
	internal bool Loading() { return (aqb > 0); }

	/// <summary>
	/// Sets aqb to exactly 100, the value SequentialLoadingInProgress tests, and a culling mask of
	/// 0 so that no layers are drawn.
	/// </summary>
	internal void StartSequentialLoading() { aqb = 100; ald.cullingMask = 0; } //Flag to signal SeqLoad is about to start
	/// <summary>
	/// With the default argument aqb becomes 101, so SequentialLoadingInProgress turns false while
	/// Loading stays true; the mask of -1 enables every layer again.
	/// </summary>
	internal void SequentialLoadingFinished(int NbFrameLoading = 100 + 1) { aqb = NbFrameLoading; ald.cullingMask = -1; } //Add Nb frames with flag = 0 to limit flickering
	internal bool SequentialLoadingInProgress() { return aqb == 100; }

	/// <summary>
	/// Returns true once the coroutine has started, not when loading is done. When LoadIfMoreRecent
	/// is non-null, that file is used instead if its last write time is later. With ImportParty
	/// set, the current lists are kept, and LoadChunkWithPos applies only Party, Entity, ItemNames
	/// and EnchantNames chunks.
	/// </summary>
	internal bool Load(string Name, bool ImportParty = false, string LoadIfMoreRecent = "\0\0")
	{
		s = false;

		Name = "Saves/" + CTooFile.PutExt(Name, ".sav");
		if (LoadIfMoreRecent != null)
		{
			string Name2 = "Saves/" + CTooFile.PutExt(LoadIfMoreRecent, ".sav");
			if (CTooFile.GetLastWriteTime(Name2) > CTooFile.GetLastWriteTime(Name) )
				Name = Name2;
		}

		CTooFile Fp = CTooFile.Open(Name, System.IO.FileAccess.Read);
		if(Fp == null)
		{
			Debug.LogError("Error: can't find Saved Game '" + Name + "'");
			return false;
		}

		Debug.Log("Loading game from " + Name);

		string Str = Fp.ReadString();
		// The first string of a save has to equal this header, so any other file is rejected
		// before any state is reset.
		if(Str != "DungeonBreaker1-c")
		{
			Debug.LogError("Saved game '" + Name + "' has wrong header!");
			return false;
		}
		// T keeps the import mode, and LoadChunkWithPos consults it for every chunk read
		// afterwards.
		T = ImportParty;

		if(ImportParty == false)
		{
			// New lookup lists for generators and entities; FindGenerator and FindEntity search
			// these while chunks are read.
			apz = new LinkedList<CLevel.J>();
			aqa = new LinkedList<CEntity>();

			Uninit();
			apx = apy = -1;
		}

		StartCoroutine(SequentialLoad(Fp, Name));
		return true;
	}

	/// <summary>
	/// Reads the next chunk's header and seeks past its body without interpreting it.
	/// </summary>
	internal void SkipChunk(CTooFile Fp)
	{
		Fp.ReadShort(); //Skip Chunk ID
		int ChunkSize = Fp.ReadInt();
		long Pos = Fp.GetPosition();
		Fp.SetPosition(Pos + ChunkSize);
	}

	internal void LoadChunk(CTooFile Fp, EChunk WantedChunk = EChunk.None, object Obj = null, object Parent = null, EChunk WantedOldChunk = EChunk.None, int Param = 0)
	{
			long EndPos;
			LoadChunkWithPos(Fp, out EndPos, WantedChunk, Obj, Parent, WantedOldChunk, Param);
	}

	/// <summary>
	/// Reads one chunk header, loads the body through the handler for the ID found in the file, and
	/// leaves the file at the chunk end. WantedChunk and WantedOldChunk only drive the assertion.
	/// EndPos returns the position just past the body.
	/// </summary>
	internal void LoadChunkWithPos(CTooFile Fp, out long EndPos, EChunk WantedChunk = EChunk.None, object Obj = null, object Parent = null, EChunk WantedOldChunk = EChunk.None, int Param = 0)
	{
		EChunk Chunk = (EChunk)Fp.ReadShort(); //Read Chunk ID
		int Size = Fp.ReadInt(); //Read Chunk size

		long Pos = Fp.GetPosition(); //File Position needs to be aligned on Chunk Start + Size so that if Chunk Save/Load are not synced
								//correctly, this is a second chance to be at correct file position.
		bool SaveSequentialFinish = false;
		EndPos = Pos + Size;

		CAssert.Check(WantedChunk == EChunk.None || WantedChunk == Chunk || WantedOldChunk == Chunk, "Wanted Chunk " + WantedChunk + " but got Chunk " + Chunk + "!!");

		// In import mode every other chunk is skipped by the final seek, because
		// SaveSequentialFinish stays false.
		if (T == false || Chunk == EChunk.Party || Chunk == EChunk.Entity || Chunk == EChunk.ItemNames || Chunk == EChunk.EnchantNames)
		{
			//Even if ImportParty is On, Party chunk is still loaded.
			SaveSequentialFinish = SequentialLoadingInProgress();

			switch (Chunk)
			{
				case EChunk.MobNames: LoadMobName(Fp); break;
				case EChunk.ItemNames: LoadItemName(Fp); break;
				case EChunk.EnchantNames: LoadEnchantName(Fp); break;
				// apx and apy take the values of the two static counters that Load has just
				// restored.
				case EChunk.Game: Load(Fp); apx = CEntity.afo; apy = CLevel.J.A; break;
				case EChunk.Map: akp.Load(Fp); break;
				// The loaded mob group replaces whatever group the parent cell had.
				case EChunk.MobGroup: 
					CLevel.m Cell = Parent as CLevel.m;
					Cell.bdz = new CMobGroup();
					Cell.bdz.Load(Fp, Cell); 
					break;

				case EChunk.Level: (Obj as CLevel).Load(Fp, Param, Pos + Size); break;
				case EChunk.Entity: (Obj as CEntity).Load(Fp, Parent as CLevel.m); break;

				case EChunk.Party: 
					// T tells the party loader whether it is importing; the targeted item is
					// resolved after the party has been loaded.
					ako.Load(Fp, T);
					akp.FinalizeTargetedItem(true);
					break;
				case EChunk.Music: CSoundEngine.Load(Fp); break;
				case EChunk.CombatEvents: LoadCombatEvent(Fp); break;
				case EChunk.Dying: LoadDying(Fp); break;
				case EChunk.DelayedSwitches: LoadDelayedSwitch(Fp); break;
				case EChunk.MovingLifts: LoadMovingLift(Fp); break;
				case EChunk.Generators: LoadGenerator(Fp); break;
				case EChunk.Dots:
					amf.Load(Fp, null);

					//Toons Dot List
					foreach(CToon Toon in ako.bvt)
					{
						Toon.cjm.Load(Fp, Toon);
						Toon.LoadDotTarget(Fp);
					}

					break;
				case EChunk.Projectiles: LoadProjectile(Fp); break;

				case EChunk.History: CStory.ChatLog.LoadAll(Fp); break;
				case EChunk.GeneralParameters: anb.Load(Fp); UpdateDifficulty(); break;
				case EChunk.Animation: CPropAnim.Load(Obj as Animation, Fp, (Parent as CMob).brb.GetClipName(CMobDesc.AnimType.Die)); break;
				case EChunk.XMob: 
					CMob Xmob = Obj as CMob;
					(Xmob.AnimCtrl as CMob.Mecanim).LoadChunk(Fp, Xmob);
					break;

				// The absolute cell coordinates are kept in the statics CLevel.bae and CLevel.H,
				// which the Field case and GetSavingCellLocation use later; subtracting ayz and d
				// turns them into indices within this level. A missing cell only warns, and the
				// seek after the switch skips its data.
				case EChunk.Cell:
					CLevel Level = Parent as CLevel;
					CLevel.bae = Fp.ReadShort();
					CLevel.H = Fp.ReadShort();
					CLevel.m LevelCell = Level.GetCell(CLevel.bae - Level.ayz, CLevel.H - Level.d);
					if (LevelCell != null) LevelCell.Load(Fp, Param, Pos + Size);
					else Debug.LogWarning(string.Format("{0} has been deleted !", CLevel.GetSavingCellLocation()));
					break;
				case EChunk.LevelItem: (Parent as CLevel.m).LoadItem(Fp); break;
				case EChunk.Switchable: (Parent as CLevel.m).LoadSwitchable(Fp); break;
				case EChunk.SwitchTarget: (Parent as CLevel.m).LoadSwitchTarget(Fp); break;
				case EChunk.WallSwitchable: (Parent as CLevel.m).LoadWallSwitchable(Fp); break;
				case EChunk.WallSwitchTarget: (Parent as CLevel.m).LoadWallSwitchTarget(Fp); break;
				case EChunk.ClickableItem:
				case EChunk.ClickableMessage: (Parent as CLevel.m).LoadGuiClickable(Fp, Chunk == EChunk.ClickableMessage); break;
				case EChunk.Field:
					CLevel.m CellToLoad = Parent as CLevel.m;
					CLevel.g.H Type = (CLevel.g.H)Fp.ReadByte();
					CLevel.g Field = CellToLoad.bds;
					// A cell without a field whose saved type is H.e is looked up through
					// akp.FindLift, with aki filled from the static cell coordinates and
					// CLevel.baf.aza.
					if (Field == null && Type == CLevel.g.H.e)
					{
						aki.bej = CLevel.baf.aza;
						aki.a = CLevel.bae;
						aki.B = CLevel.H;
						Field = akp.FindLift(aki, CellToLoad);
					}
					// When no field is found, its bytes stay unread and the seek to the chunk end
					// skips them.
					if (Field != null) Field.Load(Fp, CellToLoad, Type);
					else Debug.Log(string.Format("m_Field at {0} has been deleted", CLevel.GetSavingCellLocation()));
					break;
				default: Debug.LogError("Unknown Chunk #" + (int)Chunk + " of size " + Size + " bytes"); break;
			}

			// The size error is only reported outside import mode, and only when the body left the
			// sequential-load state unchanged.
			long RealSize = Fp.GetPosition();
			// XOR with the value taken before the body makes SaveSequentialFinish true only if the
			// body started or finished sequential loading. Example: false before and true after
			// gives true, so neither the size check nor the seek runs for this chunk.
			SaveSequentialFinish ^= SequentialLoadingInProgress();
			if (SaveSequentialFinish == false && RealSize - Pos != Size && !T)
				Debug.LogError("Chunk " + Chunk + " should have a size of " + Size + " bytes, but instead " + (RealSize - Pos) + " were loaded!");
		}

		if (SaveSequentialFinish == false)
			Fp.SetPosition(Pos + Size); //Fast Forward to next Chunk
	}

	/// <summary>
	/// Returns null for -1 without searching; an ID missing from apz logs an error and also returns
	/// null.
	/// </summary>
	internal CLevel.J FindGenerator(int Id)
	{//Find generator by Id in CGame.apz
		if (Id == -1) return null;

		foreach (CLevel.J Next in apz)
			if (Next.a == Id) return Next;

		Debug.LogError("Couldn't find Generator ID #" + Id);
		return null;
	}

	internal CEntity FindEntity(int Id, CEntity.T Type = CEntity.T.Level, bool Needed = true)
	{//Find entity by Id in CGame.aqa
		//Can be OPtional (dying mob) or Needed (projectile's source)

		if (Id == -1) return null;

		// A match needs the same ID and either the same type, Type 0 (which accepts any type), or
		// Type T.b (which also accepts T.C and T.c).
		foreach (CEntity Next in aqa)
			if (Next.Num == Id)
				if (Next.afr == Type || Type == 0 || (Type == CEntity.T.b && (Next.afr == CEntity.T.C || Next.afr == CEntity.T.c)))
					return Next;

		if (Needed == true)
			Debug.LogError("Couldn't find Entity ID #" + Id);

		return null;
	}
	/// <summary>
	/// -1 means no toon; any other value indexes ako.bvt directly.
	/// </summary>
	internal CToon GetToon(int Num) { if (Num == -1) return null; else return ako.bvt[Num]; }

	/// <summary>
	/// Builds aqe, which maps each saved mob index to an index in the current mob table. A name
	/// still at the same index maps to itself; otherwise the current entry is looked up by name.
	/// Example: saved index 5 names a mob now stored at 7, so aqe[5] = 7.
	/// </summary>
	void LoadMobName(CTooFile Fp)
	{
		// The ushort cast keeps counts above 32767 positive.
		int Size = (ushort)Fp.ReadShort();
		aqe = new int[Size];

		for (int i = 0; i < Size; i++)
		{
			string MobName = Fp.ReadString();
			if (MobName != ajd.aqz[i].bsl)
			{
				CMobDesc Desc = ajd.GetMob(MobName);
				aqe[i] = Desc.bsp;
			}
			else
			{
				aqe[i] = i;
			}
		}
	}

	/// <summary>
	/// Applies LoadMobName's remapping to each item category, giving aqc[category][saved index];
	/// the category number is cast to CItemDesc.Z for the lookup by name.
	/// </summary>
	void LoadItemName(CTooFile Fp)
	{
		aqc = new int[7][];
		for (int i = 0; i < 7; i++)
		{
			int Size = (ushort)Fp.ReadShort();
			aqc[i] = new int[Size];

			for (int j = 0; j < Size; j++)
			{
				string ItemName = Fp.ReadString();
				if (ItemName != ajd.arf[i][j].axu)
				{
					CItemDesc Desc = ajd.GetItem((CItemDesc.Z)i, ItemName, null, false);
					aqc[i][j] = Desc.axw;
				}
				else
				{
					aqc[i][j] = j;
				}
			}
		}
	}

	void LoadEnchantName(CTooFile Fp)
	{
		int Size = (ushort)Fp.ReadShort();
		aqd = new int[Size];

		for (int i = 0; i < Size; i++)
		{
			string EnchantName = Fp.ReadString();
			if (EnchantName != ajd.Enchantments[i].afh)
			{
				CEnchantmentDesc Desc = ajd.GetEnchantment(EnchantName);
				aqd[i] = Desc.afg;
			}
			else
			{
				aqd[i] = i;
			}
		}

		// Entry 0 is set to map to 0 whatever the names compared above.
		aqd[0] = 0;
	}

	/// <summary>
	/// Mirrors Save(CTooFile) field by field, so any change to one needs the same change in the
	/// other.
	/// </summary>
	void Load(CTooFile Fp)
	{
		ale = Fp.ReadDouble();
		alf = Fp.ReadDouble();
		ali = Fp.ReadDouble();
		alg = Fp.ReadDouble();
		alj = Fp.ReadDouble();
		aln = Fp.ReadFloat();
		alo = Fp.ReadFloat();

		alm = (global::a.z)Fp.ReadByte();
		alv = Fp.ReadShort();

		for (int i = 0; i < amg.Length; i++)
			amg[i] = Fp.ReadBool();

		// Read through sbyte so that the 255 written for no target becomes -1.
		sbyte ToonTargetedNum = (sbyte)Fp.ReadByte();
		if (ToonTargetedNum != -1) amh = ako.bvt[ToonTargetedNum]; else amh = null;
		// The active toon's byte is used as an index without any -1 check.
		anv = ako.bvt[Fp.ReadByte()];

		m_ShowPrimaryHp = Fp.ReadBool();

		CEntity.afo = Fp.ReadInt();
		CLevel.J.A = Fp.ReadInt();
		Fp.ReadBool();
		ako.aso = new CLocation(Fp);

		anc = Fp.ReadByte();
		// A saved value of 0 is replaced by 4 when anb.A equals 1.
		if (anc == 0 && CMath.Same(anb.A, 1.0f)) anc = 4;
		ako.B = Fp.ReadShort() - 1;

		if (Fp.ReadBool())
			anf.Load(Fp);

		if (Fp.ReadBool())
			aqf = Fp.ReadString();

		ajl = Fp.ReadBool();

		for (int i = 0; i < 249; i++)
			Fp.ReadByte();
	}

	/// <summary>
	/// Rebuilds alu slot by slot with new events. The count is asserted to match the array length
	/// and then clamped to it, so a longer saved list stops early and the seek in LoadChunkWithPos
	/// skips its remaining bytes. Entities are resolved through FindEntity with Needed false, so an
	/// ID missing from aqa gives null; abilities and items are taken by direct index.
	/// </summary>
	void LoadCombatEvent(CTooFile Fp)
	{
		int Size = Fp.ReadShort();
		CAssert.Check(alu.Length == Size, "Wrong CombatEvent List size in Loaded Saved Game!");
		Size = Mathf.Min(Size, alu.Length);
		for (int i = 0; i < Size; i++)
		{
			CCombatEvent Ev = new CCombatEvent();
			int Opt = Fp.ReadByte();
			if (IsFlag(Opt, ECombatEventFlag.Entity)) Ev.A = FindEntity(Fp.ReadInt(), CEntity.T.Level, false);
			if (IsFlag(Opt, ECombatEventFlag.Ancestor)) Ev.adv = FindEntity(Fp.ReadInt(), CEntity.T.b, false) as CAncestor;
			if (IsFlag(Opt, ECombatEventFlag.Desc)) Ev.adw = ajd.Abilities[Fp.ReadInt()];
			if (IsFlag(Opt, ECombatEventFlag.Item))
			{
				int Type = Fp.ReadByte();
				int Id = Fp.ReadShort();
				Ev.adx = ajd.arf[Type][Id];
			}

			Ev.ady = (global::B.K)Fp.ReadByte();
			Ev.adz = (global::B.j)Fp.ReadByte();

			Ev.aea = Fp.ReadInt();
			Ev.a = Fp.ReadInt();

			for (int j = 0; j < Ev.aeb.Length; j++)
				Ev.aeb[j] = Fp.ReadInt();

			Ev.aec = Fp.ReadFloat();
			Ev.aed = Fp.ReadDouble();
			Ev.aee = Fp.ReadBool();
			Ev.aef = Fp.ReadBool();
			Ev.aeg = Fp.ReadVector3();
			alu[i] = Ev;
		}
	}

	/// <summary>
	/// Expects an empty dying list; each saved mob is loaded into a new CMob from its nested Entity
	/// chunk and re-added with its saved delay to death.
	/// </summary>
	void LoadDying(CTooFile Fp)
	{
		CAssert.Check(ama.Count == 0, "Dying List should be empty when Loading Saved Game!");
		int Size = Fp.ReadShort();
		for (int i = 0; i < Size; i++)
		{
			CMob Mob = new CMob();
			LoadChunk(Fp, EChunk.Entity, Mob);
			Fp.ReadBool(); //SkipDie
			AddDying(Mob, Mob.m_DelayToDeath);
		}
	}

	/// <summary>
	/// The target is only resolved for location types other than E, e and G, the same test the
	/// CDelayedSwitch constructor uses; a missing target only warns, and the switch is still added.
	/// </summary>
	void LoadDelayedSwitch(CTooFile Fp)
	{
		CAssert.Check(m_SwitchList.Count == 0, "DelayedSwitch List should be empty when Loading Saved Game!");
		int Size = Fp.ReadShort();
		for (int i = 0; i < Size; i++)
		{
			CDelayedSwitch Ev = new CDelayedSwitch();
			Ev.Source = new CSwitchLocation(Fp);
			Ev.TargetLocation = new CLocation(Fp);
			if (Ev.TargetLocation.bek != global::b.v.E && Ev.TargetLocation.bek != global::b.v.e && Ev.TargetLocation.bek != global::b.v.G)
			{
				Ev.Target = akp.GetSwitchTarget(Ev.TargetLocation);
				if (Ev.Target == null) Debug.LogWarning("Couldn't find SwitchTarget for saved CDelayedSwitch at " + Ev.TargetLocation);
			}
			Ev.Counter = Fp.ReadInt();
			Ev.Action = (global::C.P)Fp.ReadByte();
			Ev.Delay = Fp.ReadDouble();
			Ev.FlagA = Fp.ReadBool();
			Ev.FlagB = Fp.ReadBool();
			Ev.FlagC = Fp.ReadBool();
			AddDelayedSwitch(Ev, false, true);
		}
	}

	/// <summary>
	/// Each lift location is read into aki, which the Field case also fills, before the lookup;
	/// lifts that can no longer be found are dropped.
	/// </summary>
	void LoadMovingLift(CTooFile Fp)
	{
		//Moving Lifts
		int Size = Fp.ReadShort();
		for (int i = 0; i < Size; i++)
		{
			aki.Load(Fp);
			aki.bej = Fp.ReadShort();

			CLevel.l Lift = akp.FindLift(aki, null);

			if (Lift != null)
				m_MovingLiftList.Add(new CMovingLift(Lift));
		}
	}

	/// <summary>
	/// Expects an empty generator list; IDs not found in apz are skipped after FindGenerator logs
	/// them.
	/// </summary>
	void LoadGenerator(CTooFile Fp)
	{
		//Generator
		CAssert.Check(m_GeneratorList.Count == 0, "Generator List should be empty when Loading Saved Game!");
		int Size = Fp.ReadShort();
		for (int i = 0; i < Size; i++)
		{
			CLevel.J Gen = FindGenerator(Fp.ReadInt());
			if (Gen != null) AddGenerator(Gen);
		}
	}

	/// <summary>
	/// Reads in SaveProjectile's order: the projectile data into a new CEntity, then the nested
	/// Entity chunk.
	/// </summary>
	void LoadProjectile(CTooFile Fp)
	{
		//Projectile List
		CAssert.Check(m_ActiveList.Count == 0, "Projectile List should be empty when Loading Saved Game!");
		int Size = Fp.ReadShort();
		for (int i = 0; i < Size; i++)
		{
			CEntity Entity = new CEntity();
			CProjectile.Load(Fp, Entity);
			LoadChunk(Fp, EChunk.Entity, Entity); //Load Projectile as simple entity
		}
	}

	static internal Dictionary<string, double> LoadDic(CTooFile Fp)
	{
		Dictionary<string, double> Var = new Dictionary<string, double>();
		int Size = (int)Fp.ReadShort();
		for (int i = 0; i < Size; i++)
		{
			string Id = Fp.ReadString();
			// The indexer overwrites, so a repeated key keeps the last value read.
			Var[Id] = Fp.ReadDouble();
		}

		return Var;
	}

	/// <summary>
	/// Keeps the materials returned by SetDyingShader next to the mob so that Uninit can destroy
	/// them.
	/// </summary>
	internal class CDying : CChainElement
	{ //Mob, stays dying for a while
		internal CMob Mob;
		internal Material[][] Materials;

		internal CDying(CMob Mob)
		{
			this.Mob = Mob;
			Materials = Mob.SetDyingShader();
		}

		/// <summary>
		/// Destroys each non-null material and clears its slot, so a second call finds no materials
		/// left to destroy; null arrays and null entries are skipped.
		/// </summary>
		internal void Uninit()
		{
			Mob.Uninit();
			if (Materials != null)
			{
				for (int Side = 0; Side < Materials.Length; Side++)
				{
					if (Materials[Side] == null) continue;
					for (int i = 0; i < Materials[Side].Length; i++)
						if (Materials[Side][i] != null)
						{
							Destroy(Materials[Side][i]);
							Materials[Side][i] = null;
						}
				}
			}
		}
	}

	internal struct CGeneralParams
	{
		internal float A;
		internal float a;
		internal float B;
		internal bool aqi;
		/// <summary>
		/// Different aqi values never match; with aqi set only A is compared, otherwise a and B
		/// must both match.
		/// </summary>
		internal bool IsSame(ref CGame.CGeneralParams Other) { return (aqi != Other.aqi) ? false : (aqi) ? CMath.Same(A, Other.A) : CMath.Same(a, Other.a) && CMath.Same(B, Other.B); }
		internal void Save(CTooFile Fp) {
			Fp.WriteFloat(A);
			Fp.WriteFloat(a);
			Fp.WriteFloat(B);
			Fp.WriteBool(aqi);
		}
		internal void Load(CTooFile Fp) {
			A = Fp.ReadFloat();
			a = Fp.ReadFloat();
			B = Fp.ReadFloat();
			aqi = Fp.ReadBool();
		}
	}

	/// <summary>
	/// Each Update counts a frame, and once Elapsed reaches Period it stores Frames / Elapsed and
	/// restarts the count. Example: 90 frames over 1.5 s give 60. Get returns 0 until the first
	/// period ends.
	/// </summary>
	internal struct CFpsCounter
	{
		internal float Period;
		float Fps;
		float Elapsed;
		int Frames;
		internal CFpsCounter(float Period = 1.5f) { this.Period = Period; Fps = Elapsed = 0f; Frames = 0; }
		internal float Get() { return Fps; }
		internal void Update(float DeltaTime) {
			Elapsed += DeltaTime;
			Frames++;
			if (Elapsed >= Period) {
				Fps = Frames / Elapsed;
				Elapsed = 0f;
				Frames = 0;
			}
		}
	}

	internal class CDelayedSwitch : CChainElement
	{//Represents a Delayed Switch saved to file
		internal CSwitchLocation Source;
		internal CSwitchTarget Target;
		internal CLocation TargetLocation;
		internal int Counter;
		internal global::C.P Action;
		internal double Delay;
		internal bool FlagA;
		internal bool FlagB;
		internal bool FlagC;
		internal CLevel.J m_SourceGen;	// generator whose invocations count this switch (none is set in the code)

		internal CDelayedSwitch() { }
		/// <summary>
		/// TargetLocation is built from Location, with LocationType stored as its bek; Target is
		/// kept only for location types other than E, e and G.
		/// </summary>
		internal CDelayedSwitch(CSwitchLocation Source, CSwitchTarget Target, CLocation Location, global::b.v LocationType, bool FlagA, bool FlagB, bool FlagC, global::C.P Action) {
			this.Source = Source;
			if (LocationType != global::b.v.E && LocationType != global::b.v.e && LocationType != global::b.v.G)   //Switchable (invisible or not used anymore)
				this.Target = Target;
			TargetLocation = new CLocation(Location);
			TargetLocation.bek = LocationType;
			this.FlagA = FlagA;
			this.FlagB = FlagB;
			this.FlagC = FlagC;
			this.Action = Action;
		}
	}

	/// <summary>
	/// Ring buffer of Count samples, and Init has to run before Update or Get. Get returns the
	/// sample count divided by the sum of the samples: samples 0.02, 0.02 and 0.02 give 3 / 0.06 =
	/// 50.
	/// </summary>
	internal struct CAverageRate
	{
		int Index;
		float[] Samples;
		internal void Init(int Count = 3) { Samples = new float[Count]; Index = 0; }
		internal float Get() { float Res = 0f; for (int i = 0; i < Samples.Length; i++) Res += Samples[i]; return Samples.Length / Res; }
		internal void Update(float Value) {
			// The index wraps to 0 after the last slot, so the oldest sample is overwritten next.
			Samples[Index++] = Value;
			if (Index >= Samples.Length)
				Index = 0;
		}
	}

	/// <summary>
	/// List element wrapping one lift; SaveMovingLift reads its Lift field.
	/// </summary>
	internal class CMovingLift : CChainElement { internal CLevel.l Lift; internal CMovingLift(CLevel.l Lift) { this.Lift = Lift; } }
	/// <summary>
	/// List element wrapping one generator's data; SaveGenerator writes its a field as the
	/// generator's ID.
	/// </summary>
	internal class CAGenerator : CChainElement { internal CLevel.J m_GeneratorData; internal CAGenerator(CLevel.J Generator) { this.m_GeneratorData = Generator; } }
	class g : CChainElement { internal Rect A; }
};
