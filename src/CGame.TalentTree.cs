/*
 * Draws the talent-tree screen each frame in immediate-mode GUI and turns clicks into edits of the
 * pending talent set anv.cjw, which is compared against the applied set anv.cjv. A header shows
 * the portrait, name and level, unspent points and a reroll button; confirm and cancel buttons
 * appear only while cjw and cjv differ. Each specialization then gets a column holding an info
 * block, an ability grid unlocked by points, a row of abilities granted by talents already
 * applied, and a talent tree laid out in rows by PointRequired. Right-click removals are held
 * until a whole tree has been drawn, then applied along with any dependent ranks. GetRatingRates
 * builds tooltip text of hit or rating percentages for a range of opponent levels.
 */
using UnityEngine;
using B;

partial class CGame : MonoBehaviour
{
	//-----------------------------------------------------------------------------------
	void GuiTalentTree(Vector2 Pos, float Scale)
	{
		// The panel starts 30 wide and 615 tall; the loop adds each column's width, and y is then
		// moved up by the height so the panel ends at the origin.
		Rect _Zone = new Rect(0,0, 30, 615);

		CSpecialization[] Specs = anv.cia.adq;
		CSpecialization MainSpec = anv.cjw.GetMainSpecialization();
		int nbTalents = 0;
		for (int i = 0; i < Specs.Length; i++)
		{
			CSpecialization Spec = Specs[i];
			// Column width for caf columns of talents: with caf = 3 this is 52.5 + 60*4 + 15*2 =
			// 322.5, the same formula used when each column is drawn.
			_Zone.width += 52.5f + 60 * (1 + Spec.caf) + 15 * (Spec.caf - 1);
			// Points in every tree are summed; a total of zero greys out the reroll button.
			nbTalents += anv.cjw.ckm[i];
		}
		_Zone.y -= _Zone.height;

		Rect HelpZone = new Rect(0, _Zone.y, 0, 97.5f);
		// Keeps the header artwork's 964:193 aspect ratio: 97.5 * 964 / 193 = 487 wide, centred on
		// x = 0 and placed 30 above the panel.
		HelpZone.width = HelpZone.height * 964 / 193;
		HelpZone.x = -HelpZone.width * 0.5f;
		HelpZone.y -= HelpZone.height + 30;

		// The height from the header's top down to the origin is passed by reference with Scale
		// and Pos.y, and Pos.y is then increased by half that height at the final scale.
		BindScaleAndGetCenterY(Mathf.Abs(HelpZone.y), ref Scale, ref Pos.y, G.a, G.A);
		Pos.y += Mathf.Abs(HelpZone.y) * 0.5f * Scale;
		CGui.SetRelativeGuiMatrix(Pos, Scale);
		CGui.SetFontSize(16);
		CGui.DrawTexture(HelpZone, CGui.q.ai, CGui.r.a);
		CGui.DeclareZone(HelpZone, null);


		// GetFitRect maps a rectangle given in the 964x193 artwork's pixel space into HelpZone, so
		// the portrait, text and reroll slots line up with the texture at any scale.
		Rect FaceZone = CGui.GetFitRect(58, 42, 111, 111, 964, 193, ref HelpZone);
		CGui.DrawTexture(FaceZone, anv.cju);

		Rect TextZone = CGui.GetFitRect(194, 28, 576, 135, 964, 193, ref HelpZone);
		string Text = anv.cio + "\n" + anv.cia.GetName(anv.cis) + " " + CMenuSys.GetText("ToonLevel") + " " + ((CEntity)anv).B + "\n" + CMenuSys.GetText("NbTalentPoint") + ": " + anv.cjw.ckl;
		CGui.Text(Text, TextZone.center.x, TextZone.center.y, CGui.S.A);

		
		// Worked example: with B = 10 and C = 1, (10 + 3) / 4 - 1 = 2 rerolls; integer division
		// rounds the first term down.
		int nbRR = (((CEntity)anv).B + 3) / 4 - anv.C;
		Rect RR_Zone = CGui.GetFitRect(803, 42, 111, 111, 964, 193, ref HelpZone);
		Vector2 RR_Center = RR_Zone.center;
		RR_Center.x -= 30; RR_Center.y -= 30;
		RR_Zone = new Rect(RR_Center.x, RR_Center.y, 60, 60);
		// With no rerolls or no spent points the button is drawn as a plain texture, so it cannot
		// be clicked.
		if (nbRR == 0 || nbTalents == 0)
		{
			CGui.DrawTexture(RR_Zone, CGui.GetTexture(CGui.q.aI, CGui.r.b));
		}
		else if (CGui.Icon(CGui.q.aI, RR_Center, 60))
		{
			anv.cjw.Reroll();
		}

		if (CGui.IsMouseIn(RR_Zone))
		{
			string tt = CMenuSys.GetText("TalentReroll");
			// A count of zero or below shows the "no reroll" text instead of a number.
			tt += "\n\n" + (nbRR > 0 ? string.Format(CMenuSys.GetText("TalentNbReroll"), CGui.ColorTag(nbRR.ToString())) : CGui.ColorTag(CMenuSys.GetText("TalentNoReroll"), false));
			SetToolTip(tt);
		}


		// Confirm
		if (!anv.cjw.IsSame(anv.cjv))
		{
			// The confirm icon reuses the reroll icon's y and sits 15 units to the right of the
			// header.
			RR_Center.x = HelpZone.xMax + 15;
			RR_Center.y = RR_Center.y;

			if (CGui.Icon(CGui.q.aG, RR_Center, 60, "ConfirmChanges"))
			{
				// When cjw.ckn is set, confirming increments anv.C before applying, which lowers
				// nbRR by one on later frames.
				if (anv.cjw.ckn)
					anv.C++;
				anv.ApplyNewTalent();

				// Achievement (15 points in a tree, Dual-Specialisation)
				bool byPrevious = false;
				// Reads the just-applied cjv counts: any tree with 15 or more points unlocks l.c,
				// and a second tree with 7 or more unlocks l.C, e.g. counts {8, 3, 7} unlock it at
				// the third tree.
				for (int i = 0; i < anv.cjv.ckm.Length; i++)
				{
					int nb = anv.cjv.ckm[i];
					if (nb >= 15)
						CAchievements.UnlockAchievement(global::B.l.c);
					if (nb >= 7)
						if (byPrevious)
							CAchievements.UnlockAchievement(global::B.l.C);
						else
							byPrevious = true;
				}
			}

			// The cancel icon sits left of the header, with a 15-unit gap plus its own 60 width.
			RR_Center.x = HelpZone.x - 15 - 60;
			if (CGui.Icon(CGui.q.ag, RR_Center, 60, "CancelChanges"))
			{
				if (anv.cjw.ckn)
					anv.cjw.ckn = false;
				// Cancelling clears ckn and copies the applied set back over the pending one,
				// discarding every edit.
				anv.cjw.Copy(anv.cjv);
			}

		}




		// With no specializations only the header and a red notice are drawn.
		if (Specs.Length == 0)
		{
			GUI.color = Color.red;
			CGui.SetFontSize(25);
			CGui.Text(CMenuSys.GetText("NoSpec"), 0, -384, CGui.S.A);
			GUI.color = Color.white;
			return;
		}


		//-----------
		_Zone.x-= _Zone.width * 0.5f;

		anv.SetWeaponVariables(global::b.c.F);
		// anv.c is zeroed here, then raised once per unlocked grid ability and by each
		// quick-access row's count across all columns.
		anv.c = 0;
		for(int iS = 0; iS < Specs.Length; iS++)
		{
			CSpecialization Spec = Specs[iS];
			// isDual is true only when a main specialization exists and this is a different one;
			// it changes GetPointRequired and the tooltip.
			bool isDual = MainSpec != null && MainSpec != Spec;

			_Zone.width = 52.5f + 60 * (1 + Spec.caf) + 15 * (Spec.caf - 1);
			CGui.Draw9Cell(_Zone, akl);
			CGui.DeclareZone(_Zone, null);

			Rect Zone = _Zone;
			Zone.y += 15;
			string info = CMenuSys.GetText("Specialization") + ": " + Spec.GetName(anv.cis) + "\n";
			info += CMenuSys.GetText("Role") + ": " + CMenuSys.GetText("Role" + CClassDesc.a[(int)Spec.cab]) + "\n";
			info += CMenuSys.GetText("SpecPoint") + ": " + anv.cjw.ckm[iS];
			CGui.Text(info, _Zone.center.x, Zone.y, CGui.S.A, CGui.S.a);


			Zone.x += 7.5f;
			Zone.width = 75;
			Zone.y += 7.5f + 60;
			// The grid's height leaves room beneath it for the 60-high quick-access row and its
			// margins.
			Zone.height = _Zone.yMax - 15 - 60 - 7.5f - Zone.y;
			CGui.Draw9Cell(Zone, akk);


			Rect AssociatedAbZone = Zone;
			AssociatedAbZone.x += Zone.width + 7.5f;
			AssociatedAbZone.width = 60 * Spec.caf + 15 * (Spec.caf - 1) + 15;
			CGui.Draw9Cell(AssociatedAbZone, akk);
			float GridMaxY = Zone.yMax;

			Zone.x += 7.5f;
			Zone.y += 7.5f;
			float h = 60;
			Zone.height = h;
			Zone.width = h;



			for (int i = 0; i < Spec.Abilities.Length; i++)
			{
				// Unlocking is judged on pending points, but dragging below needs the ability to
				// be unlocked by applied cjv points.
				bool UnLock = Spec.Abilities[i].Point <= anv.cjw.ckm[iS];
				Graphics.DrawTexture(CGui.AutoGetLocal(Zone), Spec.Abilities[i].Ability.zm, UnLock ? CGui.aty : CGui.atz);

				if (CGui.IsMouseIn(Zone))
				{
					bool ToonHave = Spec.Abilities[i].Point <= anv.cjv.ckm[iS];
					if (ToonHave)
						DraggableAbility(Spec.Abilities[i].Ability, Zone);

					CGui.SetToolTip(Spec.Abilities[i].Ability.GetToolTip(anv) + "\n\n" + string.Format(CMenuSys.GetText("RequireInTree"), Spec.Abilities[i].Point, Spec.GetName(anv.cis)));
				}

				Zone.y += Zone.height + 15;

				if (UnLock)
					anv.c++;
			}


			// Abilities quick access
			int NbAbs = 0;
			// Walks a linked list from cjv.ckk.A through each node's a; the "as" cast ends the
			// walk at null or at any node that is not a CToon.i.
			for (CToon.i p = anv.cjv.ckk.A as CToon.i; p != null; p = p.a as CToon.i)
			{
				if (p.cke == Spec)
				{
					if (p.A.Abilities != null)
					{
						// When a talent upgrades abilities (ReplacedAbilities), matching entries already in the
						// buffer are replaced in place instead of appended. Only the first
						// matching entry is replaced.
						if(p.A.ReplacedAbilities!=null)
						{
							int ia;
							for(ia = 0; ia < NbAbs; ia++)
							{
								int j;
								for (j = 0; j < p.A.ReplacedAbilities.Length; j++)
								{
									if (aov[ia] == p.A.ReplacedAbilities[j])
									{
										aov[ia] = p.A.Abilities[j];
										break;
									}
								}
								if(j < p.A.ReplacedAbilities.Length)
									break;
							}
							// ia < NbAbs means an entry was replaced in place, so this talent's
							// abilities are not appended.
							if (ia < NbAbs)
								continue;
						}

						// On overflow the warning is logged and the walk for this specialization
						// stops, dropping any later entries.
						if (NbAbs >= aov.Length)
						{
							Debug.LogWarning(string.Format("Too much Unlocked Abilities for Spec Tree '{0}' (Max = {1})", Spec.Name, aov.Length));
							break;
						}

						for (int j = 0; j < p.A.Abilities.Length; j++)
						{
							aov[NbAbs++] = p.A.Abilities[j];
						}
					}
				}
			}
			anv.c += NbAbs;

			// The quick-access row starts below the grid and advances 75 per icon.
			Zone.y = GridMaxY + 7.5f;

			for(int j = 0; j < NbAbs; j++)
			{
				Graphics.DrawTexture(CGui.AutoGetLocal(Zone), aov[j].zm, CGui.aty);
				if (CGui.IsMouseIn(Zone))
				{
					DraggableAbility(aov[j], Zone);
					CGui.SetToolTip(aov[j].GetToolTip(anv));
				}
				Zone.x += 75;
			}


			// Talent tree
			Zone = AssociatedAbZone;
			Zone.x += 7.5f;
			Zone.y += 7.5f;
			h = 60;
			Zone.height = h;
			Zone.width = h;

			Rect NbPointZone = new Rect(0, 0, 30, 21);

			float _Zone_X = Zone.x;
			float XOffset = Zone.width+15;

			// Row state: LastRank is the current row's PointRequired, NbRankSummary the points in
			// rows above, NbRankInLine the points in this row, and [nbPreviousLine, iPrevious) the
			// indices of the previous row.
			int LastRank = 0;
			int NbRankSummary = 0;
			int NbRankInLine = 0;

			int nbPreviousLine = -1;
			int NbColumn = 0;

			int iPrevious = 0;

			CSpecialization.Talent TalentWichCannotHaveTheAbove = null;
			Rect CurveZone = Zone;
			CurveZone.width *= 0.5f;
			CurveZone.height *= 0.5f;
			CGui.q CurveTexType = CGui.q.aH;

			for (int iAz = 0; iAz < Spec.Talents.Length; iAz++)
			{
				CSpecialization.Talent CurAz = Spec.Talents[iAz];


				// A new row begins whenever PointRequired changes, so talents sharing a value must
				// be adjacent; a first talent with PointRequired 0 stays on the initial row.
				if(CurAz.PointRequired != LastRank)
				{
					LastRank = CurAz.PointRequired;
					Zone.y += Zone.height + 15;
					Zone.x = _Zone_X;

					NbRankSummary += NbRankInLine;
					NbColumn = NbRankInLine = 0;

					nbPreviousLine = iPrevious;
					iPrevious = iAz;
				}

				// At a row's start, the row is shifted so a talent sits under its parent in the
				// previous row; without a parent, the row is centred with (caf - count) / 2, e.g.
				// caf 3 and one talent gives offset 1.
				if(NbColumn == 0)
				{
					int NbVLine = 0;
					int i;
					for (i = iAz; i < Spec.Talents.Length; i++)
					{
						if (Spec.Talents[i].RequiredTalent != null)
						{
							int j;
							for (j = nbPreviousLine; j < iPrevious; j++)
							{
								if (Spec.Talents[j] == Spec.Talents[i].RequiredTalent)
								{
									// Example: parent at column 2 of the previous row, child
									// second in this row, gives 2 - 1 = 1 column of offset.
									NbVLine = j - nbPreviousLine - (i - iAz);
									break;
								}
							}
							if (j < iPrevious)
								break;
						}

						if (Spec.Talents[i].PointRequired != LastRank)
						{
							int remainNbCol = i - iAz;
							NbVLine = (Spec.caf - remainNbCol) / 2;
							break;
						}
					}

					if (i == Spec.Talents.Length)
					{
						int remainNbCol = i - iAz;
						NbVLine = (Spec.caf - remainNbCol) / 2;
					}
	
					Zone.x += (Zone.width + 15) * NbVLine;
				}

				// A negative point requirement makes the talent unavailable, since isOk requires
				// zero or more.
				int rank = anv.cjw.GetRank(CurAz);
				int nbPointRequired = CurAz.GetPointRequired(isDual);
				
				// A removal marked by right click can be vetoed later in the same pass: if it
				// would starve a ranked talent of row points, or drop a parent below a ranked
				// child's RequiredRank, it is cancelled and the point count restored.
				if (TalentWichCannotHaveTheAbove != null)
				{
					if(rank > 0 && nbPointRequired > NbRankSummary)
					{
						TalentWichCannotHaveTheAbove = null;
						NbRankSummary++;
					}
					else if (CurAz.RequiredTalent == TalentWichCannotHaveTheAbove && rank > 0 && anv.cjw.GetRank(CurAz.RequiredTalent) - 1 < CurAz.RequiredRank)
					{
						if (TalentWichCannotHaveTheAbove.GetPointRequired(isDual) < nbPointRequired)
							NbRankSummary++;
						else
							NbRankInLine++;

						TalentWichCannotHaveTheAbove = null;
					}
				}

				// Example: with 5 points in earlier rows, a talent requiring 5 is allowed if
				// points remain unspent or it already has ranks.
				bool isOk = nbPointRequired >= 0 && nbPointRequired <= NbRankSummary && (anv.cjw.ckl > 0 || rank > 0);

				CSpecialization.Talent HeritedTalent = null;
				if (CurAz.RequiredTalent != null)
				{
					// A parent immediately to the left in the same row gets a horizontal curve to
					// the icon's left.
					if (NbColumn > 0 && CurAz.RequiredTalent == Spec.Talents[iAz-1])
					{
						CurveZone.x = Zone.x - 15 - 2;
						CurveZone.y = Zone.y + (Zone.height - CurveZone.height) * 0.5f;
						HeritedTalent = Spec.Talents[iAz - 1];
						CurveTexType = CGui.q.aH;
					}
					else if (nbPreviousLine >= 0) // Small curve
					{
						// A parent in the previous row pushes this talent to the parent's column
						// and draws a vertical curve above it.
						for (int i = nbPreviousLine; i < iPrevious; i++)
						{
							if (Spec.Talents[i] == CurAz.RequiredTalent)
							{
								HeritedTalent = Spec.Talents[i];

								if (NbColumn < i - nbPreviousLine)
								{
									int NbToAdd = i - nbPreviousLine - NbColumn;
									NbColumn += NbToAdd;
									Zone.x += XOffset * NbToAdd;
								}
			
								CurveZone.x = Zone.x + (Zone.width - CurveZone.width) * 0.5f;
								CurveZone.y = Zone.y - 15 - 2;
								CurveTexType = CGui.q.ah;
								break;
							}
						}
					}
				}

				if (isOk && CurAz.RequiredTalent != null && anv.cjw.GetRank(CurAz.RequiredTalent) < CurAz.RequiredRank)
					isOk = false;
				// The first talent shows the specialization's icon.
				Graphics.DrawTexture(CGui.AutoGetLocal(Zone), iAz == 0 ? Spec.GetIcon() : CurAz.GetIcon(), isOk ? CGui.aty : CGui.atz);

				NbPointZone.x = Zone.xMax - NbPointZone.width*0.75f;
				NbPointZone.y = Zone.yMax - NbPointZone.height*0.75f;
				GUI.Box(CGui.AutoGetLocal(NbPointZone), string.Empty);
				// White when not available, att at full rank, green otherwise.
				GUI.color = isOk ? rank == CurAz.NbRank ? CGui.att : Color.green : Color.white;
				// Ranks are added only after isOk is judged, so talents in one row never count
				// each other's points.
				NbRankInLine += rank;
				CGui.Text(CGui.Bold(rank + "/" + CurAz.GetNbRank()), NbPointZone, true, CGui.S.A);
				GUI.color = Color.white;


				if (CGui.IsMouseIn(Zone))
				{
					string tt = CurAz.GetToolTip(anv, Spec, rank, isDual);

					bool CanIMoreForThis = rank < CurAz.NbRank;
					// Ranks above the applied rank can be removed, or any rank while ckn is set.
					bool CanIRemoveForThis = rank > anv.cjv.GetRank(CurAz) || (anv.cjw.ckn && rank > 0);

					if (isOk)
					{
						if (CanIMoreForThis || CanIRemoveForThis)
						{
							if (CInput.UsePressedUp())
							{
								anv.cjw.Increase(Spec, CurAz.Index);
							}
							

							if (CInput.B)
								CGui.DrawTexture(Zone, CGui.q.V, CGui.r.B);
							else
								CGui.DrawTexture(Zone, CGui.q.V, CGui.r.A);
								
							
							// Right click does not decrease at once; it marks the talent and
							// lowers the row total so later talents in this pass can veto it.
							if (CInput.UseRightButtonUp() && CanIRemoveForThis)
							{
								NbRankInLine--;
								TalentWichCannotHaveTheAbove = CurAz;
							}

							if (CanIMoreForThis || CanIRemoveForThis)
							{
								tt += "\n";
								if (CanIMoreForThis)
								{
									tt += CMenuSys.GetText("TalentLearn");
								}
								if (CanIRemoveForThis)
								{
									if (CanIMoreForThis)
										tt += " - ";
									tt += CMenuSys.GetText("TalentUnlearn");
								}
							}
						}
					}

					CGui.SetToolTip(tt);
				}


				if(HeritedTalent != null)
				{
					int heritedNbPoint = anv.cjw.GetRank(HeritedTalent);
					// Grey when the parent is below the required rank, yellow when this talent has
					// ranks, green otherwise.
					GUI.color = heritedNbPoint < CurAz.RequiredRank ? Color.grey :  rank > 0 ? Color.yellow : Color.green;
					CGui.DrawTexture(CurveZone, CurveTexType, CGui.r.A);
					GUI.color = Color.white;
				}

				Zone.x += XOffset;

				NbColumn++;
			}

			if(TalentWichCannotHaveTheAbove != null)
			{
				// After the pass, one rank is removed, then any talent whose parent is now below
				// RequiredRank is emptied, looping until nothing changes, since each removal can
				// break further dependents.
				anv.cjw.Decrease(TalentWichCannotHaveTheAbove, iS);

				// For Each Talent, Verify that its precedent one has the required rank
				bool doZeLoop = true;
				while(doZeLoop)
				{
					doZeLoop = false;

					for(int iAz = 0; iAz < Spec.Talents.Length; iAz++)
					{
						CSpecialization.Talent CurAz = Spec.Talents[iAz];
						if(CurAz.RequiredTalent != null && anv.cjw.GetRank(CurAz.RequiredTalent) < CurAz.RequiredRank)
						{
							while(anv.cjw.GetRank(CurAz) > 0)
							{
								anv.cjw.Decrease(CurAz, iS);
								doZeLoop = true;
							}
						}
					}
				}
			}

			// Columns are separated by a 30-unit gap.
			_Zone.x += _Zone.width + 30;
		}


		// While something is being dragged, its icon follows CGui.avj, and the drag is cleared
		// when the press is released.
		if(!aow.IsEmpty())
		{
			Rect Zone = new Rect();
			Zone.x = CGui.avj.x;
			Zone.y = CGui.avj.y;
			float h = 60;
			Zone.height = h;
			Zone.width = h;

			Graphics.DrawTexture(CGui.AutoGetLocal(Zone), aow.A != CAncestor.t.A ? aox.GetAbility(aow.A).zm : aow.cjz.GetIcon(aow.ckb), CGui.aty);
			CGui.MouseIsOnGui();
			if (CInput.UsePressedUp())
				aow.Clear();
		}
	}

	//-----------------------------------------------------------------------------------
	string GetRatingRates(global::B.i Att, float Rating, int VsLevel, int MyLevel)
	{
		string info = CMenuSys.GetText("TotalRating") + ": " + Mathf.RoundToInt(Rating) + "\n";
		
		// Despite its name, this flag marks the first emitted line, so newlines go only between
		// lines.
		bool atLeastOneLine = true;
		// Shifts the opponent level by 2 toward MyLevel when it is more than 2 away: MyLevel 20
		// and VsLevel 10 give 12.
		if (VsLevel < MyLevel - 2)
			VsLevel += 2;
		else if (VsLevel > MyLevel + 2)
			VsLevel -= 2;

		for (int i = 0; i < 6; i++)
		{
			bool isBossLvl = i == 5;
			// Five lines cover VsLevel - 2 to VsLevel + 2 and a sixth uses MyLevel + 3; levels of
			// zero or below are skipped.
			int lvl = isBossLvl ? MyLevel + 3 : VsLevel - 2 + i;
			if (lvl <= 0)
				continue;

			if (atLeastOneLine)
				atLeastOneLine = false;
			else
				info += "\n";
			
			// For attribute p, the figure is 100 minus the miss chance; otherwise the rating ratio
			// is scaled to a percentage.
			float percent = Att == global::B.i.p ? 100 - anv.GetMissChance(lvl, anv.Is(CAncestor.U.a)) : CClassDesc.GetRatio(Rating, Att, lvl) * 100;

			info += string.Format(CMenuSys.GetText(isBossLvl ? "RateVsBoss" : "RateVsLvl"), lvl) + ": " + percent.ToString("f1") + "%";
		}

		return info;
	}
}
