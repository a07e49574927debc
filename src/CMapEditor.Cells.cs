/*
 * Editor-side cell handling for the map editor: it keeps a fixed array of selection slots (bme)
 * that store cells in shifted level coordinates, and copies, cuts or re-heights every occupied
 * slot. It also builds the multi-line tooltip text for cells and fields, and loads a clicked
 * field's settings back into the editor's current values. Contains hit-tests which wall triangle
 * of a cell rectangle a point falls in. Selection, copy and height edits all read the same slot
 * array, so a slot's stored location must stay in the shifted form that SelectCell writes.
 */
using System;
using System.IO;

using UnityEngine;
using Object = UnityEngine.Object;

#region Map editor
// Map editor
internal partial class CMapEditor : MonoBehaviour
{
	#region Properties

	/// <summary>
	/// Checks a cell in one of three modes: mob targeting (only the D wall value qualifies),
	/// picking a switch device, or picking a triggered position. Values below 4 index the cell's
	/// own Walls array. In the trigger-position mode, any wall value that is not below 4 and not C,
	/// c or D falls through to true.
	/// </summary>
	private bool IsTargetable(CLevel.m Cell, bool ForMob, bool TargetSwitch, b.v Wall)
	{
		if (!CLevel.Valid(Cell))
			return false;

		if (ForMob)
		{
			// Rejects any wall other than D, and also rejects an empty cell while bkh is set.
			if (Wall != global::b.v.D || (Cell.Mob == null && bkh))
				return false;
		}
		else if (TargetSwitch)
		{
			// Switch device
			if ((int) Wall < 4)
			{
				if (Cell.Walls[(int) Wall].Switch == null)
					return false;
			}
			else if (Wall == global::b.v.C)
			{
				if (Cell.Switch == null)
					return false;
			}
			else if (Wall == global::b.v.c)
			{
				// Only a field of type B counts as a switch device here.
				if (Cell.Field == null || Cell.Field.Type != CLevel.g.H.B)
					return false;
			}
			else
				return false;
		}
		else
		{
			// Trigger switch position
			if ((int) Wall < 4)
			{
				if (!Cell.Walls[(int) Wall].Triggerable())
					return false;
			}
			else if (Wall == global::b.v.C)
			{
				if (!Cell.Triggerable())
					return false;
			}
			else if (Wall == global::b.v.c)
			{
				if (Cell.Field == null)
					return false;
			}
			else if (Wall == global::b.v.D)
			{
				return false;
			}
		}

		return true;
	}

	#endregion

	#region Get path name (Path == null: specify route of mob)

	// Path == null: Specify route
	internal static string GetPathName(CPath Path)
	{
		// A null path gets the bracketed localized label instead of a name, so callers can list it
		// next to real paths.
		return Path == null ? "<" + CMenuSys.GetText(global::c.b.A) + ">" : Path.Name;
	}

	#endregion

	#region Cell selection

	// Unselect all
	private void UnselectAllCell()
	{
		for (int i = 0; i < bme.Length; i++)
			bme[i].Unselect();
		// Clears the counter along with the slots so that later increments and decrements in
		// SelectCell and UnselectCell stay in step.
		aA = 0;
	}

	// Returns whether a cell is already selected with a beginning index of 0
	private int GetSelectedCellIndex(CLevel Level, int Row, int Col)
	{
		// Slots hold shifted coordinates, so the lookup has to add the same shifts that SelectCell
		// adds. The level argument only supplies those shifts. The result is -1 when no slot
		// matches.
		Row += Level.m_RowShift;
		Col += Level.m_ColShift;
		for (int i = 0; i < bme.Length; i++)
		{
			if (bme[i].Selected(C, Row, Col))
				return i;
		}
		return -1;
	}

	private bool CellFilteredOut(CLevel.m Cell)
	{
		// With Z.B, valid cells are filtered out; with Z.a, invalid ones are. Any other Border
		// value lets every cell through.
		switch (Border)
		{
			case Z.B:
				if (CLevel.Valid(Cell))
					return true;
				break;

			case Z.a:
				if (!CLevel.Valid(Cell))
					return true;
				break;
		}
		return false;
	}

	private void SelectCell(CLevel Level, int Row, int Col, CLevel.m Cell, bool AlwaysSelect = false)
	{
		if (!AlwaysSelect && CellFilteredOut(Cell))
			return;

		// Deselect all cells at next select when selecting a different level than the one last selected
		if (Level.Level != aa)
		{
			UnselectAllCell();
			aa = Level.Level;
		}

		// Refuse more than max selection
		for (int i = 0; i < bme.Length; i++)
		{
			if (!bme[i].Selected())
			{
				bme[i].Select(C, Row + Level.m_RowShift, Col + Level.m_ColShift);
				aA++;
				// Changing the selection resets bmj, which CopyCells sets to true.
				bmj = false;
				break;
			}
		}
	}

	private void UnselectCell(int Index)
	{
		CLevel.m Cell = bhu.GetCell(bme[Index].boh);
		// The same Border filter guards removal, so a filtered cell stays selected.
		if (CellFilteredOut(Cell))
			return;

		bme[Index].Unselect();
		aA--;
		bmj = false;
	}

	#endregion

	#region Copy & Cut cells

	private void CopyCells(bool Cut = false)
	{
		if (aA == 0)
			return;

		// Each occupied slot takes its own copy. The first one seeds the bounding box and the
		// level, and later ones widen the min/max row (aB/aC) and column (ab/ac). Example: cells
		// at rows 3 and 7 and columns 5 and 2 give aB=3, aC=7, ab=2, ac=5. The else-if is enough
		// because min never exceeds max.
		t = 1;

		// Copy cells
		bmj = true;
		bmk = Cut;
		x.A = x.Y.a;
		bool FirstCopy = true;
		for (int i = 0; i < bme.Length; i++)
		{
			if (bme[i].Selected())
			{
				bme[i].Copy();

				CLocation Location = bme[i].boh;
				if (FirstCopy)
				{
					// The first
					FirstCopy = false;
					aD = Location.bej;
					aC = aB = Location.a;
					ac = ab = Location.B;
				}
				else
				{
					if (aB > Location.a)
						aB = Location.a;
					else if (aC < Location.a)
						aC = Location.a;

					if (ab > Location.B)
						ab = Location.B;
					else if (ac < Location.B)
						ac = Location.B;
				}

				// Erase the source of cut
				if (Cut)
				{
					// Stored rows and columns include the level shift, so the shift is subtracted
					// back and the cell is erased only when it lies inside the level's current
					// bounds.
					int Level = Location.bej, Row, Col;
					CLevel LevelData = bhu.GetLevel(Level);

					if ((Row = Location.a - LevelData.m_RowShift) >= 0 && Row < LevelData.nbRows &&
						(Col = Location.B - LevelData.m_ColShift) >= 0 && Col < LevelData.nbCols)
					{
						LevelData.SetCell(Row, Col, CEnv.p.A, bjo.age, 0, 0, global::b.Y.a);
					}
				}
			}
		}

		x.A = x.Y.A;
	}

	#endregion
	
	#region Ceiling and floor height setting

	/// <summary>
	/// Set the height of the selected cells
	/// </summary>
	/// <param name="Translate">True: add the offset; False: set the value</param>
	/// <param name="Ceiling">True: Ceiling height; False: Bottom height</param>
	private void SetCellsHeight(bool Translate = false, bool Ceiling = false)
	{
		x.A = x.Y.a;

		// Set the height
		bool UndoPushed = bmy;
		// bmy is held false while the loop records undo entries and is restored afterwards.
		bmy = false;

		for (int i = 0; i < bme.Length; i++)
		{
			if (bme[i].Selected())
			{
				CLevel.m Cell = bhu.GetCell(bme[i].boh);
				if (Cell != null)
				{
					// undo
					CLocation Location = bme[i].boh;
					CLevel Level = bhu.GetLevel(Location.bej);
					// The undo entry is recorded before the height changes, so it holds the old
					// value.
					AddUndo(Level, Location.a - Level.m_RowShift, Location.B - Level.m_ColShift, Cell);

					// height
					if (Ceiling)
					{
						if (Translate)
							Cell.Height2 += bmp;
						else
							Cell.Height2 = Mathf.Max(0.1f, bmp);
					}
					else
					{
						if (Translate)
							Cell.Height1 += bmo;
						else
							Cell.Height1 = bmo;
					}
				}
			}
		}

		// Redisplay
		for (int i = 0; i < bme.Length; i++)
		{
			if (bme[i].Selected())
			{
				CLevel.m Cell = bhu.GetCell(bme[i].boh);
				if (Cell != null)
				{
					CLocation Location = bme[i].boh;
					CLevel Level = bhu.GetLevel(Location.bej);
					Level.SetCell(Location.a - Level.m_RowShift, Location.B - Level.m_ColShift,
						CEnv.p.A, Cell.Tile.EnvNum, (int)Cell.TileOrientation == 0 ? 0 : Cell.Tile.AssetNum + 1,
						0, global::b.Y.B);
				}
			}
		}

		bmy = UndoPushed;

		x.A = x.Y.A;
	}

	#endregion

	#region Understand to (Int + Here).(Fraction)

	private string HeightToString(float f)
	{
		// Because float error occurs,
		int i = Mathf.RoundToInt(f * 10.0f);
		int Int = i / 10;
		int Frac = Mathf.Abs(i) % 10;

		return Int + "." + Frac;
	}

	#endregion

	#region Switch target(s) display judgment

	private string GetEnvTip(int EnvNum, char End = ' ')
	{
		// Environment 0 yields no prefix. Any other number yields its bracketed name followed by
		// End, which is a space by default.
		return EnvNum == 0 ? string.Empty : "[" + bhu.GetEnv(EnvNum).mName + "]" + End;
	}

	// Get cell description for cell setting or filtering tips
	private string GetCellTip(CLevel.m Cell, CLevel Level)
	{
		string Tip = GetEnvTip(Cell.Tile.EnvNum) + Cell.Tile.GetEdName(Level, CEnv.p.A) + " - " +
			GetEnvTip(Cell.Grnd.EnvNum) + Cell.Grnd.GetEdName(Level, CEnv.p.a);

		// A ceiling of 3.0 and a floor of 0.0 are left out of the tip. Example: floor 0.5 with
		// ceiling 2.5 shows "0.5 + 2.5" and then "= 3.0" with the unit text.
		if (Cell.Height2 != 3.0f)
		{
			if (Cell.Height1 != 0.0f)
				Tip += "\n" + HeightToString(Cell.Height1) + " + " + HeightToString(Cell.Height2) + "\n= " + HeightToString(Cell.Height1 + Cell.Height2) + CMenuSys.GetText(global::c.b.av);
			else
				Tip += "\n+" + HeightToString(Cell.Height2) + CMenuSys.GetText(global::c.b.av);
		}
		else if (Cell.Height1 != 0.0f)
		{
			Tip += "\n" + HeightToString(Cell.Height1) + CMenuSys.GetText(global::c.b.av);
		}

		if (Cell.Triggerable())
		{
			Tip += "\n" + CMenuSys.GetText(global::c.b.aX) + ": " + Cell.Triggered.SwitchPositionIndex + "\n" +
				(Cell.Triggered.InitialState == global::b.X.B ? CMenuSys.GetText(global::c.b.Bb) : CMenuSys.GetText(global::c.b.BC));
		}

		if (Cell.Triggering() && Cell.Switch != null)
			Tip += Cell.Switch.GetOtherLevelTip(C);

		// Wall lines appear only when the target or passive switch is not C. The Is flag picks
		// which of two labels is shown.
		if (Cell.TriggerTarget != global::b.v.C)
			Tip += "\n" + CMenuSys.GetText(Cell.Is(CLevel.m.N.A) ? global::c.b.ax : global::c.b.ay) + ": " + CMenuSys.GetText(CLevel.Wall[(int) Cell.TriggerTarget]);
		if (Cell.PassiveSwitch != global::b.v.C)
			Tip += "\n" + CMenuSys.GetText(global::c.b.BU) + ' ' + CMenuSys.GetText(Cell.Is(CLevel.m.N.a) ? global::c.b.ax : global::c.b.ay) + ": " + CMenuSys.GetText(CLevel.Wall[(int) Cell.PassiveSwitch]);

		return Tip;
	}

	// Whether the switch target contains the last assigned switch location
	private bool SwitchTargetToLastAssigned(CSwitchTarget SwitchTarget)
	{
		if (SwitchTarget == null)
			return false;

		// A match needs all four values to agree: the level (bej), row (a), column (B) and wall
		// (bek) must equal O, o, P and p.
		foreach (CSwitchLocation Target in SwitchTarget)
		{
			if (Target.bej == O &&
				((CLocation)Target).a == o && ((CLocation)Target).B == P &&
				(int) Target.bek == p)
			{
				return true;
			}
		}
		return false;
	}

	private void AddFieldTip(CStringBuilder Tip, CLevel.g Field, CLevel Level)
	{
		// Every field gets its body name, its switch position index and a state line. Closed-state
		// fields use the BD/BE texts and the rest use BB/BC. Lines specific to the field type are
		// appended after that.
		Tip += GetEnvTip(Field.Body.EnvNum) + Field.Body.GetEdName(Level, CEnv.p.c);
		if (Field.Type == CLevel.g.H.a)
			Tip += " \"" + ((CLevel.h) Field).m_Name + '"';
		Tip += "\n" + CMenuSys.GetText(global::c.b.aX) + ": " + Field.SwitchPositionIndex;
		if (Field.TriggeredStateIsClosed())
			Tip += "\n" + CMenuSys.GetText(Field.Triggered() ? global::c.b.BD : global::c.b.BE);
		else
			Tip += "\n" + CMenuSys.GetText(Field.Triggered() ? global::c.b.BB : global::c.b.BC);

		switch (Field.Type)
		{
			case CLevel.g.H.b:
				CLevel.i Teleporter = (CLevel.i) Field;
				if (Teleporter.m_Target != null)
					Tip += "\n-> " + Teleporter.m_Target.TipForTeleporter();
				break;

			case CLevel.g.H.B:
				CLevel.I Trap = (CLevel.I) Field;
				// The tip for triggering wall specification has already been removed because it is removed when the Switch is set with the CellTile.
				Tip += "\n" + CMenuSys.GetText(global::c.b.aq) + ": " + GetTriggerWall(Trap.m_Switch.ceh);
				Tip += "\n" + CMenuSys.GetText(Trap.RemoteTrigger ? "TriggerRemote" : "TriggerNoRemote");
				if (Trap.m_Switch != null &&
					Trap.m_Switch.triggItemTp != CItemDesc.Z.A) // Trap has Switch set
				{
					Tip += "\n" + Trap.m_Switch.GetTriggeringItemTip();
				}
				Tip += Trap.m_Switch.GetOtherLevelTip(C);
				break;

			case CLevel.g.H.C:
				Tip += "\n";
				((CLevel.J) Field).GetTip(Tip);
				break;

			case CLevel.g.H.c:
			{
				CLevel.K Gravity = (CLevel.K) Field;
				// The Gravity and ability flags work in reverse: a clear bit means the target
				// group is affected, so a line is added.
				if ((Gravity.m_Object & global::C.P.A) == 0)
					Tip += "\n" + CMenuSys.GetText("AffectParty");
				if ((Gravity.m_Object & global::C.P.a) == 0)
					Tip += "\n" + CMenuSys.GetText("AffectMob");
				if ((Gravity.m_Object & global::C.P.B) == 0)
					Tip += "\n" + CMenuSys.GetText("AffectItem");
				break;
			}

			case CLevel.g.H.D:
			{
				CLevel.k AbilityField = (CLevel.k) Field;
				Tip += "\n" + CMenuSys.GetText(global::c.b.bK) + ": " + AbilityField.m_Ability;
				Tip += "\n" + CMenuSys.GetText(global::c.b.bk) + ": " + AbilityField.m_Level;
				// A negative duration is shown as the text for c.b.a instead of a number.
				Tip += "\n" + CMenuSys.GetText(global::c.b.BE) + ": " + (AbilityField.m_Duration >= 0 ? AbilityField.m_Duration.ToString() : CMenuSys.GetText(global::c.b.a));
				if ((AbilityField.m_Object & global::C.P.A) == 0)
					Tip += "\n" + CMenuSys.GetText("AffectParty");
				if ((AbilityField.m_Object & global::C.P.a) == 0)
					Tip += "\n" + CMenuSys.GetText("AffectMob");
				break;
			}

			case CLevel.g.H.d:
			case CLevel.g.H.e:
			{
				CLevel.L Lift = (CLevel.L) Field;
				Tip += "\n" + CMenuSys.GetText(global::c.b.aY) + ": " + Lift.m_Height + CMenuSys.GetText(global::c.b.av);
				Tip += "\n" + CMenuSys.GetText(global::c.b.Bt) + ": " + GetEnvTip(Lift.m_PassableAssetEnvNum) + GetAssetName(CEnv.p.A, Lift.m_PassableAssetNum);
				if (Field.Type == CLevel.g.H.e)
				{
					CLevel.l ElevationLift = (CLevel.l) Field;
					Tip += "\n" + CMenuSys.GetText("LiftSpeed") + ": " + ElevationLift.m_WalkSpeed + CMenuSys.GetText(global::c.b.av) + '/' + CMenuSys.GetText(global::c.b.aL);
					if (ElevationLift.m_Elevations != null)
					{
						// Each elevation is listed as its index, its value and the unit text.
						for (int i = 0; i < ElevationLift.m_Elevations.Length; i++)
							Tip += "\n" + i + ": " + ElevationLift.m_Elevations[i] + CMenuSys.GetText(global::c.b.av);
					}
				}
				break;
			}

			case CLevel.g.H.E:
				Tip += "\n" + ((CLevel.M) Field).m_Path;
				break;
		}
	}

	#endregion

	#region Copy field settings

	private void CopyFieldSetting(CLevel.m Cell)
	{
		// Common
		SetAssetSelectionNum(Cell.Field.Body.EnvNum, Cell.Field.Body.AssetNum, CEnv.p.f);

		// J is reset first; only trap and passage fields overwrite it below.
		J = 0;
		if (Cell.Field.Type != CLevel.g.H.a)
		{
			// Closed-state fields store the inverted triggered flag in bnb, while the rest store
			// it as is in bna.
			if (Cell.Field.TriggeredStateIsClosed())
				bnb = !Cell.Field.Triggered();
			else
				bna = Cell.Field.Triggered();

			ae = Cell.Field.SwitchPositionIndex;
		}

		switch (Cell.Field.Type)
		{
			case CLevel.g.H.B:
			{
				CLevel.I Trap = (CLevel.I) Cell.Field;
				J = (int) Trap.m_Switch.ceh;
				if (Trap.m_Switch != null)
				{
					if (Trap.m_Switch.triggItemTp != CItemDesc.Z.A)
					{
						// Switch settings
						bkn = true;
						// Trigger-item settings are copied only when the trap's switch names an
						// item type other than Z.A. Otherwise bkn is cleared.
						CopySettings(Trap.m_Switch);
					}
					else // Field condition
					{
						bkn = false;
					}
				}
				bnh = Trap.RemoteTrigger;
				break;
			}

			case CLevel.g.H.a:
				bni = ((CLevel.h) Cell.Field).m_Name;
				break;

			case CLevel.g.H.C:
			{
				CLevel.J PassageField = (CLevel.J) Cell.Field;
				J = (int) PassageField.m_PassageType;
				blg = PassageField.m_StartDirection;
				blj = PassageField.m_MaxNbMob;
				blk = PassageField.m_MinNbMob;
				// The creation time is stored in tenths of a second: 2.5 s becomes 25.
				blm = Mathf.RoundToInt(PassageField.m_MaxCreationSeconds * 10.0f);
				blo = PassageField.m_AutoActivation;
				blp = PassageField.m_OnlyIfNoMobs;

				switch (blg)
				{
					#region Item

					case CLevel.J.j.A:
						bln = PassageField.m_Count;
						m_ItemType = PassageField.m_ItemType;
						m_ItemLevel = PassageField.m_Level;
						bly = PassageField.m_GenUpgrade;
						m_ItemNum = PassageField.m_Num;
						CopyRandomSubId(PassageField.m_RandomSubId);
						blh = PassageField.m_GenerationChance;
						bll = PassageField.m_ItemUsage;
						bli = PassageField.m_ItemUsageValue;
						break;

					#endregion

					#region Mob

					default:
						m_NbMob = PassageField.m_Count;
						m_MobLevel = PassageField.m_Level;
						// When biv is D, t takes the passage level. Otherwise the total XP for the
						// current level is recalculated.
						if (biv == CEnv.p.D)
							t = PassageField.m_Level;
						else
							CalculateTotalXpInCurrentLevel(-1);
						SetAssetSelectionNum(bjo.age, PassageField.m_Num, CEnv.p.D);
						N = PassageField.m_MobSpeedNum;
						n = PassageField.m_SpeedOverLevel;
						blf = PassageField.m_MobGroupType;
						MobCanFall = PassageField.m_CanFall;
						// The passage's mob path is selected on the level only when bjs is the B
						// group type.
						if (bjs == CMobGroup.e.B) // mob route
							bhu.GetLevel(C).SelectPath(PassageField.m_PathToMobGroup);
						blq = PassageField.m_AtLocationFix;
						break;

					#endregion
				}
				break;
			}

			case CLevel.g.H.c:
			{
				CLevel.K Gravity = (CLevel.K) Cell.Field;
				bne = (Gravity.m_Object & global::C.P.A) == 0;
				bnf = (Gravity.m_Object & global::C.P.a) == 0;
				bng = (Gravity.m_Object & global::C.P.B) == 0;
				break;
			}

			case CLevel.g.H.D:
			{
				CLevel.k Abi = (CLevel.k) Cell.Field;
				af = Abi.m_Duration;
				bnj = Abi.m_Ability;
				aG = CGame.ajd.GetFieldEffectContentIndex(Abi.m_Level);
				bnc = (Abi.m_Object & global::C.P.A) == 0;
				bnd = (Abi.m_Object & global::C.P.a) == 0;
				break;
			}

			case CLevel.g.H.d:
			case CLevel.g.H.e:
			{
				CLevel.L Lift = (CLevel.L) Cell.Field;
				// Type d lifts keep their height in bnm and type e lifts in bnn, so the two kinds
				// keep separate values.
				if (Cell.Field.Type == CLevel.g.H.d)
					bnm = Lift.m_Height;
				else
					bnn = Lift.m_Height;

				SetAssetSelectionNum(Lift.m_PassableAssetEnvNum, Lift.m_PassableAssetNum, CEnv.p.A);
				bms = Lift.m_TransitionType;
				if (Cell.Field.Type == CLevel.g.H.e)
				{
					CLevel.l ElevationLift = (CLevel.l) Cell.Field;
					bno = ElevationLift.m_WalkSpeed;
					// ag becomes zero when the lift has no elevation array, which skips the copy
					// loop.
					ag = ElevationLift.m_Elevations == null ? 0 : ElevationLift.m_Elevations.Length;
					// ScriptParams must hold at least as many entries as the lift has elevations.
					for (int i = 0; i < ag; i++)
						ScriptParams[i] = ElevationLift.m_Elevations[i].ToString();
				}
				break;
			}

			case CLevel.g.H.E:
				bnl = ((CLevel.M) Cell.Field).m_Path;
				break;
		}
	}

	private void CopySettings(CSwitchTarget SwitchTarget)
	{
		// The item type is always copied. The other item values change only when the type is not
		// Z.A, so for Z.A their earlier values stay.
		m_ItemType = SwitchTarget.triggItemTp;
		if (SwitchTarget.triggItemTp != CItemDesc.Z.A) // Item is a switch
		{
			// deposit
			m_ItemNum = SwitchTarget.triggKind;
			ae = SwitchTarget.Hold;

			// item
			m_ItemLevel = SwitchTarget.triggItemIndex;
			blr = SwitchTarget.triggSubId;
		}
	}
	#endregion

	// Determine if in range
	internal static bool Contains(Vector2 Center, Rect WallRect, Vector2 p, b.v Wall)
	{
		if (!WallRect.Contains(p)) // When there is a decimal point in the click position, the function.xMax == function.x + function.width;Do not include ponits that
			return false;

		// The point counts as in the wall when it lies inside the triangle formed by the
		// rectangle's center and that wall's edge. Any wall value other than A, a, B or b accepts
		// any point inside the rectangle.
		Vector2 v = Center;
		Vector2 v1 = Vector2.zero, v2 = Vector2.zero;
		switch (Wall)
		{
			case global::b.v.A:
				v1.y = v2.y = WallRect.y;
				v1.x = WallRect.x;
				v2.x = WallRect.xMax;
				break;
			case global::b.v.a:
				v1.x = v2.x = WallRect.xMax;
				v1.y = WallRect.y;
				v2.y = WallRect.yMax;
				break;
			case global::b.v.B:
				v1.y = v2.y = WallRect.yMax;
				v1.x = WallRect.x;
				v2.x = WallRect.xMax;
				break;
			case global::b.v.b:
				v1.x = v2.x = WallRect.x;
				v1.y = WallRect.y;
				v2.y = WallRect.yMax;
				break;
			default:
				return true;
		}

		// A point is inside the triangle when the cross products for all three edges have the same
		// sign, that is, 0 or 3 positive. Example: rect (0,0,10,10) with center (5,5), wall A
		// (edge (0,0)-(10,0)) and point (5,1) gives z values 20, 10 and 20, so the count is 3 and
		// the result is true.
		int CCW = 0;
		for (int i = 0; i < 3; i++)
		{
			Vector2 v3, v4;
			switch (i)
			{
				default:
					v3 = v;
					v4 = v1;
					break;
				case 1:
					v3 = v1;
					v4 = v2;
					break;
				case 2:
					v3 = v2;
					v4 = v;
					break;
			}
			if (Vector3.Cross(v4 - v3, p - v3).z > 0.0f)
				CCW++;
		}
		if (CCW == 0 || CCW == 3)
			return true;
		return false;
	}

	private string GetRoamDistValue(int Dist, bool Level = false)
	{
		// -2 shows the c.b.D text with 1 when Level is set and 4 otherwise. Every other negative
		// value shows the no-limit text. Zero and positive values are shown as numbers.
		if (Dist < 0)
		{
			if (Dist == -2)
				return CMenuSys.GetText(global::c.b.D) + " (" + (Level ? 1 : 4) + ")";
			else
				return CMenuSys.GetText(global::c.b.bu); // No limit
		}
		return Dist.ToString();
	}

	private void SetOverMode(w OverMode, CLevel.m Cell, int Row, int Col, int SubNum = 0, bool AssignWaitButtonUp = false, int Level = -1)
	{
		// Save position of mouse
		bjg = OverMode;
		bji = Cell;
		bjh = Row;
		f = Col;
		G = SubNum;
		// A negative Level falls back to C.
		g = Level < 0 ? C : Level;
		bjz = AssignWaitButtonUp;
	}
}
#endregion
