/*
 * Tracks one group on the grid map: its current location aso and cell asr, the location asp and
 * cell ass it is leaving, its world position ast, rotation asu, current command asv and state
 * flags, and moves it between cells. GetNextReachableCell decides whether a neighbouring cell can
 * be entered or attacked and, if not, which test refused it; SetLocation, MoveToNewCell and
 * Teleport then place the group, leave and enter cells through asm.Clicked and apply cell effects.
 * A family of height helpers turns cell floors, ceilings and bridges into world heights and keeps
 * flag L.c in step with whether the group stands on a bridge in its own cell. The static asl and
 * asm must be assigned before any instance method runs, and Save and Load must keep the same field
 * order.
 */
using UnityEngine;
using System;


class CGroup : CChainElement
{
	internal const float Gravity = 9.81f;
	internal const float InitialFallSpeed = 2f;
	internal const float MaxClimbHeight = 3f;
	const float StepTolerance = .5f;

	/// <summary>
	/// Fourteen single-bit flags stored in a short; Is reports true when any of the passed bits is
	/// set. The height helpers set and clear L.c only for the group's own cell, as it stands on or
	/// above a bridge there.
	/// </summary>
	[Flags]
	internal enum L : short { A = 1 << 0, a = 1 << 1, B = 1 << 2, b = 1 << 3, C = 1 << 4, c = 1 << 5, D = 1 << 6, d = 1 << 7, E = 1 << 8, e = 1 << 9, F = 1 << 10, f = 1 << 11, G = 1 << 12, g = 1 << 13 }
	/// <summary>
	/// Byte values 0 to 3 written by SaveCell and read back by LoadCell.
	/// </summary>
	enum CellSlot { None, Current, Previous, Unknown }
	
	
	/// <summary>
	/// Shared by every group and read by nearly every method, so both must be set before any group
	/// is used.
	/// </summary>
	internal static CGame asl;
	internal static CMap asm;

	/// <summary>
	/// Current location; SetLocation derives asq, asr, position and rotation from it.
	/// </summary>
	internal CLocation aso;
	/// <summary>
	/// Location being left during a move, with ass as its cell. SetLocation also uses it as
	/// scratch, so afterwards it equals aso.
	/// </summary>
	internal CLocation asp;
	internal CLevel asq;
	internal CLevel.m asr;

	/// <summary>
	/// Cell at asp while moving; IsOn counts the group on it during the first half of Progress, and
	/// Teleport resets it to null.
	/// </summary>
	internal CLevel.m ass;

	internal Vector3 ast;
	internal Quaternion asu;
	internal c.j asv;

	internal double asw;
	/// <summary>
	/// Progress feeds IsOn's .5 threshold; GroupHeight is the clearance the group needs and also
	/// scales the bridge step tolerance.
	/// </summary>
	internal float Progress, GroupHeight;
	internal float D, d;

	/// <summary>
	/// Largest drop allowed when walking; any value not above zero, such as the default -1, turns
	/// the drop test off.
	/// </summary>
	internal float E = -1f;

	internal L StateFlags;

	/// <summary>
	/// The order must match the values of c.j, since GetCommand casts the found index straight to
	/// c.j.
	/// </summary>
	internal static string[] CommandNames = new string[] { "None", "Forward", "Right", "Backward", "Left", "TurnLeft", "TurnRight", "Attack", "AttackStop", "FlyUpDown", "RepositionMob", "WaitaBit" };
	internal static c.j GetCommand(string Name) { return (c.j)CToo.GetIndex(Name, CommandNames, "GroupCommand", null); }


	/// <summary>
	/// Both locations exist from the start so SetLocation can copy into asp; Load replaces them
	/// with new ones.
	/// </summary>
	internal CGroup() { aso = new CLocation(); asp = new CLocation(); }
	
	/// <summary>
	/// Writes fields in a fixed order that Load reads back one for one; the level goes out as its
	/// index aza, and both cells come after both locations so LoadCell can resolve them.
	/// </summary>
	internal void Save(CTooFile Fp)
	{
		aso.Save(Fp);
		asp.Save(Fp);
		Fp.WriteShort((short)asq.aza);
		SaveCell(Fp, asr);
		SaveCell(Fp, ass);
		Fp.Write(ast);
		Fp.Write(asu);
		Fp.WriteByte((byte)asv);
		Fp.WriteDouble(asw);
		Fp.WriteFloat(Progress);
		Fp.WriteFloat(GroupHeight);
		Fp.WriteFloat(D);
		Fp.WriteFloat(d);

		Fp.WriteShort((short)StateFlags);
	}
	/// <summary>
	/// Cell is the cell the caller expects the group on; null skips that check. The level index is
	/// looked up in asm.m_Levels, so the map must be loaded first.
	/// </summary>
	internal void Load(CTooFile Fp, CLevel.m Cell)
	{
		aso = new CLocation(Fp);
		asp = new CLocation(Fp);
		asq = asm.m_Levels[Fp.ReadShort()];
		asr = LoadCell(Fp);
		ass = LoadCell(Fp);
		ast = Fp.ReadVector3();
		asu = Fp.ReadQuaternion();
		asv = (c.j)Fp.ReadByte();
		asw = Fp.ReadDouble();
		Progress = Fp.ReadFloat();
		GroupHeight = Fp.ReadFloat();
		D = Fp.ReadFloat();
		d = Fp.ReadFloat();

		StateFlags = (L)Fp.ReadShort();

		CAssert.Check((Cell == null || Cell == asr), "Group on Wrong Cell ?!");
	}
	/// <summary>
	/// The cell is stored as a slot byte rather than an index: 0 is null, 1 is the cell at
	/// aso, 2 is the cell at asp, 3 is not found. This depends on both locations
	/// being saved before the cells.
	/// </summary>
	internal void SaveCell(CTooFile Fp, CLevel.m Cell)
	{
		// If aso and asp resolve to the same cell, slot 1 is written.
		if (Cell == null) { Fp.WriteByte(0); return; }
		if (asm.GetCell(aso) == Cell) { Fp.WriteByte(1); return; }
		if (asm.GetCell(asp) == Cell) { Fp.WriteByte(2); return; }
		CAssert.Check(false, "CGroup.SaveCell : Unknown Cell Location!");
		{ Fp.WriteByte(3); return; }
	}
	/// <summary>
	/// Must run after aso and asp are read. Slot 3 and any unknown byte load as
	/// null.
	/// </summary>
	internal CLevel.m LoadCell(CTooFile Fp)
	{
		CellSlot loc = (CellSlot)Fp.ReadByte();
		switch (loc)
		{
			case CellSlot.None: return null;
			// Cells are resolved from the current map through asm, not read from the file.
			case CellSlot.Current: return asm.GetCell(aso);
			case CellSlot.Previous: return asm.GetCell(asp);
			default: return null;
		}
	}

	internal bool Is(L Flag) { return ((StateFlags & Flag) != 0); }
	/// <summary>
	/// The complement is taken on the short value and cast back so only the other bits remain.
	/// </summary>
	internal void Clear(L Flag) { StateFlags &= (L)(short)~(short)Flag; }
	internal void Set(L Flag) { StateFlags |= Flag; }


	/// <summary>
	/// Passed to asm.Clicked and compared against teleporter and trigger masks: L.A groups use
	/// C.P.A, all others C.P.a.
	/// </summary>
	internal C.P NoTriggerType() { return Is(L.A) ? C.P.A : C.P.a; }

	internal virtual float GetCurrentSpeed() { return 0f; }

	/// <summary>
	/// Whether sound plays is judged by the cell at aso, not at Loc: an object of kind CLevel.g.H.b
	/// whose A.bau name contains "Invisible" mutes it. L.A groups hear it unpositioned, others at
	/// Loc's world height.
	/// </summary>
	internal void TeleportSound(CLocation Loc)
	{
		CLevel.m Cell = asm.GetCell(aso);
		if (Cell != null)
		{
			bool Audible = true;

			if (Cell.bds != null)
				if (Cell.bds.bbj == CLevel.g.H.b)
					if (((CLevel.g)(Cell.bds as CLevel.i)).A.bau.name.Contains("Invisible"))
						Audible = false;

			if (Audible)
				if (Is(L.A))
					CSoundEngine.Play2D("Party", "Teleport", null, 1f, true);
				else
					CSoundEngine.Play("Party", "Teleport", asm.GetPosHeight(Loc), null, null, 1f, true, true);
		}
	}
	/// <summary>
	/// Sound plays only when a teleporter just fired or an L.A group teleports, and never while the
	/// game is loading.
	/// </summary>
	internal virtual void SetLocation(CLocation Loc, bool Teleport = false, int Turn = 0, bool TeleporterJustActivated = false)
	{
		// Location -> (Level, Cell) + Party Pos & Rot & Height

		if (TeleporterJustActivated || (Teleport && Is(L.A)))
			if (!asl.Loading())
				TeleportSound(Loc);


		// asp is used as scratch space. The relative facings C, c, D and d are
		// resolved against the current facing before aso is overwritten. Any other facing is
		// turned by Turn steps.
		asp.Set(Loc);

		// Example: with aso facing b.v.A, a Loc facing b.v.c yields the opposite wall of A; Turn
		// is ignored for all four relative facings.
		if (asp.bek == b.v.C) asp.bek = aso.bek;
		else if (asp.bek == b.v.c) asp.bek = CLevel.GetOppositeWall(aso.bek);
		else if (asp.bek == b.v.D) asp.bek = CLevel.Turn(aso.bek, -1);
		else if (asp.bek == b.v.d) asp.bek = CLevel.Turn(aso.bek, 1);
		else asp.bek = CLevel.Turn(asp.bek, Turn);

		// After this copy asp equals aso, so the location being left is no longer kept.
		aso.Set(asp);

		asq = asm.m_Levels[aso.bej];
		asr = asq.GetCell(aso);
		SetRotation(CLevel.GetRotation(aso.bek));

		Vector3 Pos = asm.GetPos(aso);
		// The y coordinate comes from the map's exact height at aso instead of the previous ast.y.
		Pos.y = asm.GetExactHeight(aso, b.W.E);
		SetPos(Pos);

		// Cell effects and triggers are skipped while asl.aks is set or a game is loading, so
		// restoring a save does not fire them again.
		if (!asl.aks)
			if (!asl.Loading())
				ActivateMyCell();
	}

	/// <summary>
	/// asr must already be set, as SetLocation does before calling this.
	/// </summary>
	internal void ActivateMyCell()
	{
		asm.Clicked(aso, true, NoTriggerType(), Is(L.a), false);
		asr.ApplyEffect(this);
	}

	/// <summary>
	/// Virtual so subclasses can extend them; SetLocation and SetDir route through these.
	/// </summary>
	internal virtual void SetPos(Vector3 Pos) { ast = Pos; }
	internal virtual void SetRotation(Quaternion Rot) { asu = Rot; }


	/// <summary>
	/// These overloads discard the out values they do not return; the last one always tests
	/// walking, not attacks.
	/// </summary>
	internal CLevel.m GetNextReachableCell(b.v WallDir, bool ForAttack) { int GoalRow; int GoalCol; CLevel GoalLevel; c.K Reachable; float BorderHeight; return GetNextReachableCell(WallDir, out GoalRow, out GoalCol, out GoalLevel, out Reachable, out BorderHeight, ForAttack); }
	internal CLevel.m GetNextReachableCell(b.v WallDir, out float BorderHeight, bool ForAttack) { int GoalRow; int GoalCol; CLevel GoalLevel; c.K Reachable; return GetNextReachableCell(WallDir, out GoalRow, out GoalCol, out GoalLevel, out Reachable, out BorderHeight, ForAttack); }
	internal CLevel.m GetNextReachableCell(b.v WallDir, out int GoalRow, out int GoalCol, out CLevel NextLevel) { c.K Reachable; float BorderDeltaHeight; return GetNextReachableCell(WallDir, out GoalRow, out GoalCol, out NextLevel, out Reachable, out BorderDeltaHeight); }

	/// <summary>
	/// Returns the cell next to the start in WallDir, or null, with Reachable naming the test that
	/// decided and BorderDeltaHeight ending as neighbour floor minus own floor. For attacks some
	/// refusals (C, D within 3, B, b) still return the cell. FromLocation replaces aso as the start
	/// when given.
	/// </summary>
	internal CLevel.m GetNextReachableCell(b.v WallDir, out int GoalRow, out int GoalCol, out CLevel GoalLevel, out c.K Reachable, out float BorderDeltaHeight, bool ForAttack = false, CLocation FromLocation = null)
	{
		// For example, if I'm at cell (5, 7) and the wall I want to move to is at coord (3, 3, Forward), then [WallDir] = forward

		Vector3 Dir = CLevel.GetDir(WallDir);

		CLevel.m FromCell;
		CLevel FromLevel;
		if (FromLocation == null)		{ FromLevel = asq;						FromLocation = aso;	FromCell = asr; }
		else							{ FromLevel = asm.GetLevel(FromLocation.bej);	FromCell = asm.GetCell(FromLocation); }
		GoalLevel = FromLevel;

		// Rows follow the z axis and columns the x axis: Dir (0,0,1) from (5,7) gives goal (6,7).
		GoalRow = FromLocation.a + (int)Dir.z;
		GoalCol = FromLocation.B + (int)Dir.x;
		CAssert.Check(FromCell != null, "Group isn't in a valid cell ?!");

		float MyHeight;
		// Only L.A groups in ghost mode get this, and never for attacks.
		bool FreeToIgnore3DWalls = (CGame.m_GhostMode) && Is(L.A) && !ForAttack;

		if (FromCell != null)
		{
			BorderDeltaHeight = MyHeight = 0f;
			Reachable = c.K.e;

			// Second pass: if the wall test fails and FromCell.B is not 65535 and the group stands
			// at or above this cell's top (ayx+bdt+bdu) minus .5, the test reruns on the cell at
			// the same place in level FromCell.B. Example: ayx 0, bdt 1, bdu 3 reruns at y 3.5 or
			// more.
			for (int i = 0; i < 2; i++)
			{
				CLevel.e.F WallType = FromCell.bdn[(int)WallDir].GetType();
				BorderDeltaHeight = MyHeight = GetExactHeight(FromLevel, FromCell, ast.y, WallDir, 1f);

				// && binds tighter than || in the last test: it blocks when the wall type is
				// neither a nor d (unless ghost mode and flag e), or, outside ghost mode, when the
				// 3D wall at bdo[WallDir*2] blocks. A wall of type B only switches GoalLevel.
				if (CLevel.IsDoor(WallType, true))				{ if (!FreeToIgnore3DWalls && (FromCell.bdn[(int)WallDir].bay.GetState() == global::b.X.A)) Reachable = c.K.E; }
				else if (WallType == CLevel.e.F.B)				GoalLevel = FromCell.GetNextLevel(WallDir);
				else if (FromCell.bdn[(int)WallDir].IsFlag(CLevel.e.F.E))
				{ if (!ForAttack && !FreeToIgnore3DWalls) Reachable = c.K.a; }
				else if (((WallType != CLevel.e.F.a) && (WallType != CLevel.e.F.d)) && ((!FreeToIgnore3DWalls) || !FromCell.bdn[(int)WallDir].IsFlag(CLevel.e.F.e))		|| (!FreeToIgnore3DWalls) && FromCell.bdo[(int)WallDir * 2].IsBlocking())
																						Reachable = c.K.a;

				// An open result ends the loop before the second pass.
				if (Reachable == c.K.e)	break;

				if (i == 0)
				{
					if (FromCell.B == 65535 || ast.y < (FromCell.bdt + FromCell.bdu + FromLevel.ayx) - .5f)
						break;

					FromLevel = asm.GetLevel(FromCell.B);
					FromCell = FromLevel.GetCell(FromLocation);
					GoalLevel = FromLevel;

					// Reset so the second pass starts from open.
					Reachable = c.K.e;
				}
			}

			if (Reachable != c.K.e)
				return null;

		}
		else
		{
			BorderDeltaHeight = MyHeight = ast.y;
		}

		// Goal row and column are global; subtracting ayz and d gives the goal level's local
		// indices.
		CLevel.m ngb = GoalLevel.GetCell(GoalRow - GoalLevel.ayz, GoalCol - GoalLevel.d);
		CAssert.Check(ngb != null, "Group could go into an invalid cell => Missing Blocking Wall ?!");

		if (ngb == null)
		{
			BorderDeltaHeight = 0;
			Reachable = c.K.A;
			return null;
		}

		// With m_GhostMode set the party walks through 3D walls and height rules. Attacks never get this.
		if (FreeToIgnore3DWalls)
			{ Reachable = c.K.e; return ngb; }

		b.v OppositeWallDir = CLevel.GetOppositeWall(WallDir);

		// The neighbour's 3D wall on the side facing us.
		if (ngb.bdo[(int)OppositeWallDir * 2].IsBlocking())
			{ Reachable = c.K.a; return null; }		// If Blocking('3D-wall') -> so IsFlag('3D-wall')=1 -> so GetType()=Nothing/Normal/Door -> so Reachable = c.K.a

		// For attacks the neighbour floor is measured for the defender: an L.A attacker uses the
		// group in ngb if any, any other attacker uses asl.ako, so bridge tolerance follows their
		// GroupHeight.
		CGroup agent = this;
		if (ForAttack)
			if (Is(L.A))
				{ if (ngb.bdz != null) agent = ngb.bdz; }
			else
				agent = asl.ako;

		// CanChangeAboveBridgeFlag is false so measuring a neighbour never alters L.c. Example:
		// MyHeight 2.0 and NgbHeight 2.4 leave BorderDeltaHeight 0.4.
		float NgbHeight = agent.GetExactHeight(GoalLevel, ngb, BorderDeltaHeight, OppositeWallDir, 1f, false);
		BorderDeltaHeight = NgbHeight - BorderDeltaHeight;

		if (FromCell == null) { Reachable = c.K.e; return ngb; }

		// Free room in ngb from floor to ceiling; walking is refused when it is below GroupHeight,
		// attacks skip this.
		float MyRoomHeight = GoalLevel.GetRelativeCeilingHeight(ngb, b.W.E) - GoalLevel.GetRelativeHeight(ngb, b.W.E);
			
		if ((!ForAttack) && (MyRoomHeight < GroupHeight))
			{ Reachable = c.K.c; return null; }

		// Same wall rules as above, applied to the neighbour's wall facing back toward us.
		CLevel.e.F NgbWallType = ngb.bdn[(int)OppositeWallDir].GetType();
		if (CLevel.IsDoor(NgbWallType, true))		{ if (!FreeToIgnore3DWalls && (ngb.bdn[(int)OppositeWallDir].bay.GetState() == global::b.X.A)) { Reachable = c.K.E;  return null; } }
		else
		{
			if (ngb.bdn[(int)OppositeWallDir].IsFlag(CLevel.e.F.E))		{ if ((!ForAttack) && (!FreeToIgnore3DWalls)) { Reachable = c.K.a; return null; } }
			else
			if (ngb.bdn[(int)OppositeWallDir].Blocking() && ((!FreeToIgnore3DWalls) || !ngb.bdn[(int)OppositeWallDir].IsFlag(CLevel.e.F.e))		|| (!FreeToIgnore3DWalls) && ngb.bdo[(int)OppositeWallDir * 2].IsBlocking())
											{ Reachable = c.K.a;  return null; }
		}

		// Explication du prochain test : on veut eviter de faire un trou dans le plafond
		float MyCeilingHeight = GetExactCeilingHeight(FromLevel, FromCell, ast.y, WallDir, 1f);
		float NgbCeilingHeight = GetExactCeilingHeight(GoalLevel, ngb, NgbHeight, OppositeWallDir, 1f);


		// Groups without L.A judge a fall-through neighbour by the floor of the cell below it in
		// level bdy, so the tests below see the landing height.
		if (!Is(L.A))
			if (ngb.FallThrough())
				if (ngb.bdy != 65535)
					{ CLocation loc = new CLocation(ngb.bdy, GoalRow, GoalCol, FromLocation.bek); CLevel.m LowerCell = asm.GetCell(loc); if (LowerCell != null) { CLevel LowerLevel = asm.GetLevel(loc.bej); NgbHeight = LowerLevel.GetWorldHeight(LowerCell, OppositeWallDir); } }


		// With GroupHeight 2: the neighbour ceiling must be at least 1.4 above our floor, our
		// ceiling at least 1.4 above its floor, and its own room at least 2; otherwise C, though
		// attacks still get the cell.
		if ((NgbCeilingHeight - MyHeight < (GroupHeight * .7f)) || (MyCeilingHeight - NgbHeight < (GroupHeight * .7f)) || (NgbCeilingHeight - NgbHeight < GroupHeight))
			{ Reachable = c.K.C; return ForAttack ? ngb : null; }


		// More than .5 up is refused unless L.a is set; attacks may still reach up to 3 above:
		// MyHeight 1 with NgbHeight 2.2 returns the cell, with 4.5 null.
		if (NgbHeight > MyHeight + .5f)
			if (!Is(L.a))
				{ Reachable = c.K.D;  if (!ForAttack) { return null; } else { return NgbHeight > (MyHeight + 3f) ? null : ngb; } }

		if (ForAttack)
		{
			// Attackers without L.A or L.a cannot hit a cell more than 3 below them.
			if (!Is(L.A))
				if (MyHeight > NgbHeight + 3f)
					if (!Is(L.a))
						{ Reachable = c.K.d; return null; }
		}
		else
		{
			// Walking drops greater than E, or onto a fall-through cell with a lower level, give
			// d.
			if (!Is(L.a))
				if (E > 0f)
					if ((NgbHeight < MyHeight - E) || (ngb.FallThrough() && ngb.bdy != 65535))
						{ Reachable = c.K.d; return null; }
		}


		// asl.ako's cell and cells with a blocking bdo[8] are refused for walking but still
		// returned as attack targets.
		if (ngb == asl.ako.asr)
			{ Reachable = c.K.B; return (ForAttack ? ngb : null); }
		if (ngb.bdo[8].IsBlocking())
			{ Reachable = c.K.b; return (ForAttack ? ngb : null); }

		// An untriggered trigger of kind c blocks unless its mask A includes this group's kind.
		if ((ngb.bds != null) && (ngb.bds.bbj == CLevel.g.H.c) && (!ngb.bds.Triggered()))
		{
			CLevel.K Trigger = ngb.bds as CLevel.K;
			if ((Is(L.A) && ((Trigger.A & C.P.A) == 0)) || ((!Is(L.A)) && ((Trigger.A & C.P.a) == 0))) { Reachable = c.K.b; return (ForAttack ? ngb : null); }
		}

		if (ngb.bdz != null)
		{
			if (Is(L.A))
			{
				// An L.A group may share a cell with another group only when they are on opposite
				// sides of its bridge: one above it and the other, by its L.c flag, not.
				bool IsAbove = IsAboveBridge(GoalLevel, ngb, MyHeight, OppositeWallDir);
				if (((!IsAbove) && ngb.bdz.Is(L.c)) || ((IsAbove) && !ngb.bdz.Is(L.c)))
				{
					Reachable = c.K.e;
					return ngb;
				}
			}

			Reachable = c.K.B; return (ForAttack ? ngb : null);
		}


		Reachable = c.K.e;
		return ngb;
	}
	/// <summary>
	/// Both locations get the facing so asp does not disagree with aso.
	/// </summary>
	internal void SetDir(b.v Dir)
	{
		asp.bek = aso.bek = Dir;
		SetRotation(CLevel.GetRotation(Dir));
	}
	/// <summary>
	/// Runs once the group has arrived at aso from asp: leaves asp, then either takes a teleporter
	/// in the new cell or enters aso, and finally applies asr's effect. Returns true if it
	/// teleported.
	/// </summary>
	internal bool MoveToNewCell(b.v Dir)
	{
		C.P NoTrigger = NoTriggerType();
		bool TeleportationOccurred = false;

		// The cell being left is exited above the bridge when L.a is set or when ast.y is over its
		// bridge at the wall opposite Dir.
		bool IsAbove = Is(L.a);
		if (!IsAbove)
		{
			CLevel Level = asm.GetLevel(asp.bej);
			CLevel.m Cell = Level.GetCell(asp);
			IsAbove = IsAboveBridge(Level, Cell, ast.y, CLevel.GetOppositeWall(Dir));
		}

			asm.Clicked(asp, false, NoTrigger, IsAbove, false);

			// The teleporter fires only when the group has no L.c, the teleporter is active for
			// its kind, and ast.y is under 3 above aso's exact height.
			if ((!Is (L.c)) && Teleporting (NoTrigger) && (ast.y < asm.GetExactHeight(aso, b.W.E) + 3f))
				{
				TeleportationOccurred = true;
				CLocation loc = ((asr.bds as CLevel.i).A);

				if (!Is(L.A))
					loc = AvoidOccupiedCell(loc);

				// asv is kept here, unlike in Teleport; the facing is turned by 1 - (int)asv
				// steps, but not when AvoidOccupiedCell substituted a neighbour, since its facing
				// b.v.C is relative.
				SetLocation(loc, true, 1 - (int)asv);
				}
			else
				asm.Clicked(aso, true, NoTrigger, (Is(L.a | L.c)));

		// After a teleport asr is already the destination cell, so its effect is the one applied.
		asr.ApplyEffect(this);
		return TeleportationOccurred;
	}
	/// <summary>
	/// Returns TargetLoc itself when its cell is free; otherwise the first neighbour reachable on
	/// foot from TargetLoc with no object bds, written into the shared CGame.aki with facing b.v.C.
	/// If none qualifies the occupied TargetLoc comes back.
	/// </summary>
	internal CLocation AvoidOccupiedCell(CLocation TargetLoc)
	{
	// If we must teleport into a cell that already contains a group, try to teleport into a free neighbouring cell.

		CLevel.m Cell = asm.GetCell(TargetLoc);
		if ((Cell == asl.ako.asr) || (Cell.bdz != null))
		{
			// Random start turn so neighbours are not always tried in the same order.
			int Rand = CGame.GetRand(4);
			for (b.v i = b.v.A; i < b.v.C; i++)
			{
				int GoalRow, GoalCol; CLevel GoalLevel; c.K Reachable; float BorderDeltaHeight;
				CLevel.m FreeCell = GetNextReachableCell(CLevel.Turn(i, Rand), out GoalRow, out GoalCol, out GoalLevel, out Reachable, out BorderDeltaHeight, false, TargetLoc);
				if ((FreeCell != null) && (FreeCell.bds == null)) { CGame.aki.Set(GoalLevel.aza, GoalRow, GoalCol, b.v.C); return CGame.aki; }
			}
		}

		return TargetLoc;
	}

	/// <summary>
	/// Kills each mob in Cell's group whose abo is above zero, timing each death by how long a body
	/// starting at speed 2 under gravity 9.81 takes to fall Delta.
	/// </summary>
	internal virtual void Crush(CLevel.m Cell)
	{
		if (Cell.bdz == null) return;

		if (Is(L.A))
		{
			// The party crushes only a group on the same side of the bridge, and never while m_GhostMode
			// is set.
			if ((Is(L.c) != Cell.bdz.Is(L.c)) || CGame.m_GhostMode) return;
		}

		if (Cell.bdz.RunAway()) return;

		CMob Mob = Cell.bdz.bun.A as CMob;
		while (Mob != null)
		{
			// The next link is read before Killed so the walk does not depend on Mob's link
			// afterward.
			CMob NextMob = ((CChainElement)Mob).a as CMob;
			if (Mob.abo > 0)
			{
				// Delta is this group's height above 95% of the mob's bsz over its position. Time
				// solves Delta = 2t + 4.905t²: Delta 1 gives sqrt(23.62) ≈ 4.86, so t ≈ (4.86 - 2)
				// / 9.81 ≈ 0.29.
				float Delta = ast.y - (Mob.afp.position.y + Mob.brb.bsz * .95f);
				float Discriminant = 2f * 2f + 2 * 9.81f * Delta;
				float time = (-2f + Mathf.Sqrt(Discriminant)) / 9.81f;
				Mob.Killed(time);
			}
			Mob = NextMob;
		}

		// Expects killing the mobs to remove the group from the cell.
		CAssert.Check(Cell.bdz == null, "MobGroup hasn't been destroyed?!?");
	}
	/// <summary>
	/// A solid bridge, taken 0.2 below its height, is the ceiling only when at or above MyHeight;
	/// for the own cell this also updates L.c. Otherwise the level ceiling is used: Coeff 0 the
	/// cell's, 1 at wall Dir, other values passed on.
	/// </summary>
	internal float GetExactCeilingHeight(CLevel Level, CLevel.m Cell, float MyHeight, b.v Dir = global::b.v.C, float Coeff = 0f)
	{
		float BridgeHeight = GetBridgeHeight(Cell, Dir, Coeff);
		if (BridgeHeight >= 0)
		{
			float CeilingHeight = Level.ayx + Cell.bdt + BridgeHeight - .2f;
			if (CMath.GreaterOrEqual(CeilingHeight, MyHeight))
			{
				if (Cell == asr) Clear(L.c);
				return CeilingHeight;
			}
			else if (Cell == asr) Set(L.c);
		}
		else if (Cell == asr) Clear(L.c);

		if (CMath.IsZero(Coeff))		return Level.ayx + Level.GetExactCeilingHeight(Cell);
		if (CMath.Same(Coeff, 1f))		return Level.ayx + Level.GetExactCeilingHeight(Cell, Dir);
		return Level.ayx + Level.GetExactCeilingHeight(Cell, Dir, Coeff);
	}
	/// <summary>
	/// Own cell at the current height, Coeff 0.
	/// </summary>
	internal float GetExactCeilingHeight() { return GetExactCeilingHeight(asq, asr, ast.y); }

	/// <summary>
	/// True only with a solid bridge and FromHeight at or above its world height.
	/// </summary>
	internal bool IsAboveBridge(CLevel Level, CLevel.m Cell, float FromHeight, b.v Dir, float Coeff = 1f)
	{
		float BridgeHeight = GetBridgeHeight(Cell, Dir, Coeff);
		return ((BridgeHeight >= 0) && CMath.GreaterOrEqual(FromHeight, Level.ayx + Cell.bdt + BridgeHeight));
	}
	/// <summary>
	/// -1 means no usable bridge: none, not a bridge, or a fall-through one. Callers test &gt;= 0
	/// so a bridge at height 0 still counts.
	/// </summary>
	internal float GetBridgeHeight(CLevel.m Cell, b.v Dir, float Coeff)
	{
		if ((Cell.bds != null) && Cell.bds.IsBridge()) { CLevel.L Bridge = Cell.bds as CLevel.L; if (!CLevel.FallThrough(Bridge.bck)) return Bridge.GetRelativeHeight(Dir, Coeff); }

		return -1f;
	}
	/// <summary>
	/// Returns 0, not -1, when there is no usable bridge.
	/// </summary>
	internal float GetBridgeHeightAsCeiling(CLevel.m Cell)
	{
		if ((Cell.bds != null) && Cell.bds.IsBridge()) { CLevel.L Bridge = Cell.bds as CLevel.L; if (!CLevel.FallThrough(Bridge.bck)) return (Bridge.a - Bridge.B - .2f); }

		return 0f;
	}

	internal float GetBridgeHeight(CLevel.m Cell, Vector3 DeltaPos)
	{
		if ((Cell.bds != null) && Cell.bds.IsBridge()) { CLevel.L Bridge = Cell.bds as CLevel.L; if (!CLevel.FallThrough(Bridge.bck)) return Bridge.GetRelativeHeight(DeltaPos); }

		return 0f;
	}

	/// <summary>
	/// Only a group with L.c stands on the bridge; a bridge height of 0 or less falls back to the
	/// floor.
	/// </summary>
	internal float GetExactHeight(Vector3 DeltaPos)
	{
		if (Is(L.c)) { float BridgeHeight = GetBridgeHeight(asr, DeltaPos); if (BridgeHeight > 0f) return asq.ayx + asr.bdt + BridgeHeight; }

		return asq.GetRelativeHeight(asr, DeltaPos) + asq.ayx + asr.bdt;
	}
	internal float GetRelativeHeight(b.v Dir, float MyHeight, float Coeff = 1f, bool CanChangeAboveBridgeFlag = true) { return GetRelativeHeight(asq, asr, MyHeight, Dir, Coeff, CanChangeAboveBridgeFlag); }

	/// <summary>
	/// Adds the level base ayx and cell floor bdt to the relative height.
	/// </summary>
	internal float GetExactHeight(CLevel Level, CLevel.m Cell, float MyHeight, b.v Dir = global::b.v.C, float Coeff = 0f, bool CanChangeAboveBridgeFlag = true)
	{
		// To be used in GetNextReachableCell()
		return GetRelativeHeight(Level, Cell, MyHeight, Dir, Coeff, CanChangeAboveBridgeFlag) + Level.ayx + Cell.bdt;
	}
	/// <summary>
	/// A bridge is taken as the floor when it lies no higher than MyHeight + GroupHeight/4 + 0.2:
	/// with GroupHeight 2 and MyHeight 2.0, a bridge at world 2.6 is stood on and L.c set, one at
	/// 2.8 is not.
	/// </summary>
	internal float GetRelativeHeight(CLevel Level, CLevel.m Cell, float MyHeight, b.v Dir = global::b.v.C, float Coeff = 0f, bool CanChangeAboveBridgeFlag = true)
	{
		// Referential = CLevel (if we're between two levels, Level.GetRelativeHeight(...) will depends on coeff)
		// If we're not between two levels (Coeff will rather be -1 or 0) we can't return Bridge definition !! -> just take floor definition.

		float BridgeHeight = GetBridgeHeight(Cell, Dir, Coeff);
		if (BridgeHeight >= 0)
			if (CMath.LowerOrEqual(BridgeHeight + Level.ayx + Cell.bdt, MyHeight + (GroupHeight * .25f + .2f)))
				{ if ((Cell == asr) && (CanChangeAboveBridgeFlag)) Set(L.c); return BridgeHeight; }


		CMobGroup mob = this as CMobGroup;
		if ((mob != null) && (mob.buo == CMobGroup.e.b))
			if (Is (L.c))
			if (Cell == asr)
				mob.buo = CMobGroup.e.b;

		// Cleared only for the own cell and when allowed, matching the Set above.
		if ((Cell == asr) && (CanChangeAboveBridgeFlag)) Clear(L.c);

		if (CMath.IsZero(Coeff))		return Level.GetRelativeHeight(Cell);
		if (CMath.Same(Coeff, 1f))		return Level.GetRelativeHeight(Cell, Dir, 1f);
		return Level.GetRelativeHeight(Cell, Dir, Coeff);
	}
	internal float GetExactHeight() { return GetExactHeight(asq, asr, ast.y); }
	/// <summary>
	/// Returns the floor height and, when the group is low enough over a fall-through cell, drops
	/// it into the level below.
	/// </summary>
	internal float GetExactHeightAndFall(float FallSpeed)
	{
		float Height = GetExactHeight();

		if (Is(L.c))
		{
			// Above a bridge the group is only pushed up to it here, never down.
			if (ast.y < Height) ast.y = Height;
		}
		else if ((asr.bdy != 65535) && (ast.y - .0001f <= asq.ayx + asr.bdt + .1f + FallSpeed * (1f / 60f)))
		{
			Vector3 myCenter = asq.GetPos(aso.a, aso.B);
			if ((Mathf.Abs(ast.x - myCenter.x) < 1.5f) && (Mathf.Abs(ast.z - myCenter.z) < 1.5f))
				if (asr.FallThrough())
				{
					// Only the level changes; row, column and facing stay, and any group in the
					// landing cell is crushed.
					aso.bej = asr.bdy;
					asq = asm.m_Levels[asr.bdy];
					asr = asm.GetCell(aso);
					Height = GetExactHeight();

					Crush(asr);
				}
		}
		return Height;
	}
	/// <summary>
	/// Coeff runs from From (0) to To (1); the first half is measured in From toward Dir, the
	/// second in To with Dir turned two steps, each rescaled to 0..1: Coeff .25 gives From at .5,
	/// .75 gives To at .5.
	/// </summary>
	internal float GetExactHeight(CLocation From, CLocation To, float MyHeight, b.v Dir, float Coeff)
	{
		// Referential = 2 different levels
		
		if (Coeff < .5f) return GetExactHeight(From,						Dir				, MyHeight, Coeff * 2f);	else
						 return GetExactHeight(To	, CLevel.Turn(Dir, 2)	, MyHeight, (1f - Coeff) * 2f);
	}
	internal float GetExactHeight(CLocation Loc, b.v Dir, float MyHeight, float Coeff = 1f)
	{
		CLevel Level = asm.GetLevel(Loc.bej);
		CLevel.m Cell = Level.GetCell(Loc);
		// Falls back to the level base when the location has no valid cell.
		if (!CLevel.Valid(Cell))		return Level.ayx;		// It's likely Loc = Cell(Level)

		return GetExactHeight(Level, Cell, MyHeight, Dir, Coeff);
	}

	/// <summary>
	/// Same split as the floor version.
	/// </summary>
	internal float GetExactCeilingHeight(CLocation From, CLocation To, float MyHeight, b.v Dir, float Coeff)
	{
		if (Coeff < .5f) return GetExactCeilingHeight(From,			Dir,			MyHeight, Coeff * 2f);	else
						 return GetExactCeilingHeight(To, CLevel.Turn(Dir, 2),		MyHeight, (1f - Coeff) * 2f);
	}
	internal float GetExactCeilingHeight(CLocation Loc, b.v Dir, float MyHeight, float Coeff = 1f)
	{
		CLevel Level = asm.GetLevel(Loc.bej);
		CLevel.m Cell = Level.GetCell(Loc);
		if (!CLevel.Valid(Cell))		return Level.ayx;		// It's likely Loc = Cell(Level)

		return GetExactCeilingHeight(Level, Cell, MyHeight, Dir, Coeff);
	}



	/// <summary>
	/// While moving, the group counts on ass before Progress .5 and on asr after it; at exactly .5
	/// it is on neither. Progress .3 means ass.
	/// </summary>
	internal bool IsOn(CLevel.m TargetCell)
	{
		if (TargetCell == asr)								{ if ((!IsMoving()) || (Progress > .5f)) return true; }
		else if ((TargetCell == ass) && IsMoving())			{ if (Progress < .5f) return true; }
		return false;
	}
	/// <summary>
	/// Leaves the cell the group counts as on, moves with SetLocation without its Teleport flag,
	/// then stops any move by resetting asv to c.j.A and ass to null.
	/// </summary>
	internal void Teleport(CLocation Target, CLocation From = null, bool Sound = true)
	{
		if (From == null)
		{
			// ass is checked first, so during the first half of a move the group leaves asp.
			if ((ass != null) && IsOn(ass))				From = asp;
			else if (IsOn(asr))							From = aso;
			else Debug.LogWarning("Group is not on any cell ?!? (teleported to => " + Target.ToString() + " ; from " + aso.ToString());
		}
		
		if (From != null)
			asm.Clicked(From, false, (Is(L.A)) ? C.P.A : C.P.a, Is(L.a));

		if (Sound) TeleportSound(Target);
		SetLocation(Target);
		asv = c.j.A;
		ass = null;
	}

	/// <summary>
	/// Active when asr has a teleporter in state X.B whose mask bbk excludes this group's kind.
	/// </summary>
	internal bool Teleporting(C.P NoTrigger)
	{
		CLevel.i Tp = asr.GetTeleporter();
		return ((Tp != null) && (Tp.bbb == global::b.X.B) && ((Tp.bbk & (int)NoTrigger) == 0));
	}

	/// <summary>
	/// Tries the cell behind Target, then the cells turned by 1 and -1 from there, using Target's
	/// attack reachability; the first open one with a floor within 0.3 of Target's is used. If none
	/// qualifies nothing changes.
	/// </summary>
	internal void TeleportToBack(CGroup Target)
	{
		b.v BackDir = CLevel.GetOppositeWall(Target.aso.bek);
		for (int dy = 0; dy < 3; dy++)
		{
			b.v Dir;
				switch (dy)
			{
				default:	Dir = BackDir;						break;
				case 1:		Dir = CLevel.Turn(BackDir, 1);		break;
				case 2:		Dir = CLevel.Turn(BackDir, -1);		break;
			}

			int dr, dc;
			CLevel Level;
			c.K Reachable; float DeltaHeight;
			if (Target.GetNextReachableCell(Dir, out dr, out dc, out Level, out Reachable, out DeltaHeight, true) != null)
				if ((Reachable == c.K.e) && (Mathf.Abs(DeltaHeight) < .3f))
					{
					C.P NoTrigger = NoTriggerType();

					asm.Clicked(aso, false, NoTrigger, Is(L.a));

					// Facing is the opposite of Dir, toward Target; SetLocation copies aso into
					// asp before overwriting it, so passing aso itself works.
					aso.Set(Level.aza, dr, dc, CLevel.GetOppositeWall(Dir));
					SetLocation(aso, true);

					return;
					}
		}
	}

	/// <summary>
	/// Tests distance (only when JustCheckingLineOfSight is false), facing angle, heights, then
	/// walks a cell-by-cell ray through GetNextGlobalVisibleCell, which may switch RayLevel.
	/// </summary>
	internal bool IsTargetInLOS(CLocation TargetLocation, int MaxAggroDistance = 30, float CosAggroAngle = .26f, bool NoDiagonal = false, bool JustCheckingLineOfSight = true)
	{
		// Check Distance between joins
		int dx = TargetLocation.a - aso.a;
		int dz = TargetLocation.B - aso.B;
		int adx = Mathf.Abs(dx);
		int adz = Mathf.Abs(dz);
		// Largest axis difference: a target (3, -5) away is at distance 5.
		int distance = Mathf.Max(adx, adz);

		if (distance > MaxAggroDistance)
			if (!JustCheckingLineOfSight)		// if we're just checking whether there's someone s.t. in the line of sight
				return false;

		// Check angle between aiming direction & LOS
		Vector3 LOS = new Vector3(dz, 0f, dx);
		// LOS keeps columns on x and rows on z, as in GetNextReachableCell. NoDiagonal rejects any
		// target off both axes.
		if (NoDiagonal)
		{
			if ((adx > 0) && (adz > 0))
				return false;
		}
		else
		{
			Vector3 Dir = CLevel.GetDir(aso.bek);
			// An orthogonally adjacent target is rejected only when behind (dot product below
			// zero); others need a cosine of at least CosAggroAngle.
			if (((dz == 0) && (Mathf.Abs(dx) == 1)) || ((dx == 0) && (Mathf.Abs(dz) == 1)))
			{
				if (Vector3.Dot(Dir, LOS.normalized) < 0f) return false;	// angle is 180 degrees
			}
			else
			{
				float Cos = Vector3.Dot(Dir, LOS.normalized);
				if (Cos < CosAggroAngle) return false;
			}
		}

		// Check Height Diff.
		float myHeight;
		b.v HeightDir = CLevel.GetDir(dx,dz);
		float myLevelHeight = asm.GetExactHeight(aso, out myHeight, HeightDir);

		float heroLevelHeight;
		float heroHeight = asm.GetExactHeight(TargetLocation, out heroLevelHeight, CLevel.GetOppositeWall(HeightDir));


		if (myHeight <= heroHeight+.05f || myLevelHeight >= heroLevelHeight-.05f) 
		    return false;
		

		// Check basic Obstructions
		CLevel RayLevel = asl.akp.GetLevel(aso.bej);
		bool HasLOS = false;
		int i;

		// A target on the same row or column is walked straight, one cell per step.
		if (CMath.IsZero(LOS.x) || CMath.IsZero(LOS.z))
		{
			// Traverse cells without crossing diagonals
			CLevel.m RayCell = asr;
			b.v Dir = CLevel.GetDir(dx, dz);
			Vector3 Delta = CLevel.GetDir(Dir);

			int jx = aso.a, jy = aso.B;
			int adistance = Mathf.RoundToInt(Mathf.Max(Mathf.Abs(LOS.x), Mathf.Abs(LOS.z)));
			for (i = 0; i < adistance; i++)		// allows NoDiagonal
			{
				jx += (int)Delta.z;
				jy += (int)Delta.x;
				RayCell = RayLevel.GetNextGlobalVisibleCell(RayCell, jx, jy, Dir, ref RayLevel);
				if (RayCell == null)
					break;
			}
			// Visible only when every step found a next visible cell.
			HasLOS = i == adistance;
		}
		else
		{
			// Traverse cells crossing diagonals by a small margin
			int j;
			// Two rays, each nudged by .35 on one axis, so a diagonal passes a corner on either
			// side. With JustCheckingLineOfSight false one clear ray suffices; with it true both
			// must be clear.
			for (j = 0; j < 2; j++)
			{
				CLevel.m RayCell = asr;
				float jx = aso.a+.5f, jy = aso.B+.5f;
				Vector3 LOSMargin = LOS;
				if (j == 0) LOSMargin.x += (LOS.x > 0f) ? .35f : -.35f;
						else LOSMargin.z += (LOS.z > 0f) ? .35f : -.35f;
					
				float Length = Mathf.Max(Mathf.Abs(LOSMargin.x), Mathf.Abs(LOSMargin.z));
				// Scales so the major axis moves exactly 1 per step. Example: dx 2, dz 1 gives LOS
				// (1,0,2); ray 0 makes it (1.35,0,2), Length 2, step (.675,0,1), so Dir1 follows
				// z, Dir2 x, over two steps.
				LOSMargin /= Length;

				bool Dir2zFirst = Mathf.Abs(LOSMargin.x) < Mathf.Abs(LOSMargin.z);
				b.v Dir1, Dir2;
				if (Dir2zFirst) { Dir1 = ((LOSMargin.z > 0f) ? b.v.A : b.v.B); Dir2 = ((LOSMargin.x > 0f) ? b.v.a : b.v.b); }
				else { Dir1 = ((LOSMargin.x > 0f) ? b.v.a : b.v.b); Dir2 = ((LOSMargin.z > 0f) ? b.v.A : b.v.B); }

				int adistance = Mathf.FloorToInt(Length);
				for (i = 0; i < adistance; i++)
				{
					float jx2 = jx + LOSMargin.z;
					float jy2 = jy + LOSMargin.x;

					// Where the minor coordinate crosses a cell line, a sideways step in Dir2 is
					// inserted around the major step in Dir1.
					if (Dir2zFirst)
					{
						float jy3 = jy + LOSMargin.x * .5f;
						if (Mathf.FloorToInt(jy3) != Mathf.FloorToInt(jy))
						{
							RayCell = RayLevel.GetNextGlobalVisibleCell(RayCell, Mathf.FloorToInt(jx), Mathf.FloorToInt(jy3), Dir2, ref RayLevel);
							if (RayCell == null)
								break;
						}
					}
					else
					{
						float jx3 = jx + LOSMargin.z * .5f;
						if (Mathf.FloorToInt(jx3) != Mathf.FloorToInt(jx))
						{
							RayCell = RayLevel.GetNextGlobalVisibleCell(RayCell, Mathf.FloorToInt(jx3), Mathf.FloorToInt(jy), Dir2, ref RayLevel);
							if (RayCell == null)
								break;
						}
					}

					if (Dir2zFirst) jx = jx2; else jy = jy2;
					RayCell = RayLevel.GetNextGlobalVisibleCell(RayCell, Mathf.FloorToInt(jx), Mathf.FloorToInt(jy), Dir1, ref RayLevel);
					if (RayCell == null)
						break;

					if (Dir2zFirst)
					{
						if (Mathf.FloorToInt(jy2) != Mathf.FloorToInt(jy))
						{
							RayCell = RayLevel.GetNextGlobalVisibleCell(RayCell, Mathf.FloorToInt(jx), Mathf.FloorToInt(jy2), Dir2, ref RayLevel);
							if (RayCell == null)
								break;
						}
						jy = jy2;
					}
					else
					{
						if (Mathf.FloorToInt(jx2) != Mathf.FloorToInt(jx))
						{
							RayCell = RayLevel.GetNextGlobalVisibleCell(RayCell, Mathf.FloorToInt(jx2), Mathf.FloorToInt(jy), Dir2, ref RayLevel);
							if (RayCell == null)
								break;
						}
						jx = jx2;
					}

				}

				if (!JustCheckingLineOfSight)
				{
					if (i == adistance)
					{
						HasLOS = true;
						break;
					}
				}
				else
				{
					if (i < adistance)		// then the line of sight is obstructed!
						break;
				}
			}

			// j reaches 2 only when neither ray broke.
			if (JustCheckingLineOfSight) if (j == 2) HasLOS = true;
		}

		return HasLOS;
	}

	internal bool IsMoving()
	{
		// Moving means asv lies in the inclusive range c.j.a to c.j.C.
		return (asv >= c.j.a && asv <= c.j.C);
	}
}
