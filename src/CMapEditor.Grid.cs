/*
 * Draws one frame of the map editor's cell grid for level C with Unity's immediate-mode GUI. The
 * same pass over the grid handles hover, clicks and drags and appends hover text to bnu. Each cell
 * is handled by one branch, chosen by the path mode bkc, then by the editing environment env, then
 * by the sub-mode bja; every branch tints the single texture through GUI.color. After the grid, a
 * second pass overlays path steps, the cell selection or a paste preview, and commits a paste when
 * one is requested. Edits go to the level only when Assign approves the cell and slot under the
 * pointer; when CopySetting holds, the cell's settings are read back into the editor fields
 * instead of being written.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

internal partial class CMapEditor : MonoBehaviour
{
	/// <summary>
	/// Panel is the area of the screen that the grid must not react to: a drag, a paste or the
	/// closing orbit call only starts when the press point CGui.aus or the point CGui.aur lies
	/// outside it. When GoOrbiting is true and the pointer is over an editable cell, orbiting
	/// starts on that cell and the cell is not drawn this frame.
	/// </summary>
	private void GuiCell(Rect Panel, bool GoOrbiting)
	{
		// compareLevel stays null when SeeLevel equals C. The floor branch then shows no
		// comparison height for empty cells.
		CLevel level = bhu.m_Levels[this.C];
		CLevel compareLevel = (this.SeeLevel != this.C) ? bhu.m_Levels[this.SeeLevel] : null;
		// The first cell rectangle has width bjq and height bjr and sits at y = 768 - bjr. Each
		// later row moves bjr upward, so higher row indices are drawn higher up. With bjr = 32,
		// row d starts at y = 736 and row d + 1 at y = 704.
		Rect cellRect = new Rect(0f, 768f - this.bjr, this.bjq, this.bjr);
		Rect dragRect = new Rect();
		bool dragging = false;
		// selectedWallType keeps its default F.a unless env B has an asset bnw. In that case the
		// type is parsed from the asset's name and masked with F.G. The wall group mode V.a later
		// uses it to pick the walls that match this type.
		CLevel.e.F selectedWallType = CLevel.e.F.a;
		if (this.biv == CEnv.p.B && this.bnw != null)
		{
			selectedWallType = (CLevel.GetWallTypeFromName(this.bnw.name) & CLevel.e.F.G);
		}
		// j is one-based wherever it indexes an asset list (the code uses j - 1). Later branches
		// test j > 0 before they index, and treat j == -1 as its own case when they colour empty
		// slots red.
		this.j = this.GetSelectedAssetNum(CInput.c);
		CLevel.g.H fieldType = CLevel.g.H.A;
		// groupMode also sets the inset of the mob direction strips and of the group placement
		// grid. With wallScale 0.1 the inner grid covers 1 - 0.2 = 80% of the cell width; with 0.3
		// it covers 40%.
		bool groupMode = this.bja[(int)this.biv] == CMapEditor.V.A;
		float wallScale = groupMode ? 0.1f : 0.3f;
		// Whenever bjg is non-zero, env becomes D no matter which environment biv selects. The
		// per-cell chain tests bjg == w.a before it reaches the D branch, so that branch handles
		// the cells first whenever it matches.
		CEnv.p env = (this.bjg != 0) ? CEnv.p.D : this.biv;
		// aJ is cleared each frame and is then raised once for every mob in a drawn cell whose
		// descriptor index equals j - 1. After the grid it holds the number of matching mobs that
		// were visible.
		this.aJ = 0;
		this.SetFakeItem();
		// fieldType stays H.A unless a field asset is selected in env c. The field branch uses it
		// to choose between the directional layout (types C and B) and the whole-cell layout.
		if (this.biv == CEnv.p.c && this.j > 0)
		{
			fieldType = CLevel.GetFieldTypeFromName(level.GetEnv(this.bjo.age).mAllObjs[(int)this.biv][this.j - 1].name);
		}
		// lightColor and darkColor form the checkerboard used for cells that show nothing special:
		// the parity of row + col picks one of them. emptyColor marks an empty wall, prop or
		// corner slot, and shadowColor marks an auto prop on a wall whose height span is covered
		// by the neighbouring cell.
		Color lightColor = CGui.GetColor(0.8f, 0.8f, 0.8f, 1f);
		Color darkColor = CGui.GetColor(0.6f, 0.6f, 0.6f, 1f);
		Color emptyColor = CGui.GetColor(0.25f, 0.5f, 0.75f, 0.35f);
		Color shadowColor = CGui.GetColor(0.25f, 0.25f, 0.25f, 0.5f);
		Texture2D texture = CGui.GetTexture(CGui.q.A, CGui.r.A);
		// The pointer is turned into grid coordinates relative to the first drawn row d and column
		// E. For example, with bjr = 32, CGui.aur.y = 700 and d = 0: (768 - 700) / 32 = 2.125,
		// which floors to 2, giving mouseRow 2. mouseCol also subtracts the grid's left edge
		// CGui.aun.
		int mouseRow = Mathf.FloorToInt((768f - CGui.aur.y) / this.bjr) + this.d;
		int mouseCol = Mathf.FloorToInt((CGui.aur.x - CGui.aun) / this.bjq) + this.E;
		// Row d and column E hold the headers. A pointer over a header is moved to d - 1 or E - 1
		// so that it never matches a cell. Only the header of the crossing row or column stays
		// highlighted.
		if (mouseRow == this.d)
		{
			mouseRow = this.d - 1;
		}
		if (mouseCol == this.E)
		{
			mouseCol = this.E - 1;
		}
		// While EditorCCamera.acd is set, the point is moved far to the left so that no rectangle
		// contains it. This disables hover, clicks and tips for the rest of the frame. mouseRow
		// and mouseCol were already computed above, so the path and paste overlays still follow
		// the real pointer.
		if (this.EditorCCamera.acd)
		{
			CGui.aur.x = -10000f;
		}
		// The drag rectangle is normalised so that it always has a positive width and height
		// whichever way the pointer moved. For example, a press at (100, 50) with the pointer at
		// (40, 80) gives x 40, width 60, y 50, height 30.
		if (env == CEnv.p.e && this.m_CellEditMode == 0 && (CInput.B || CInput.a) && !Panel.Contains(CGui.aus))
		{
			dragging = true;
			if (CGui.aur.x > CGui.aus.x)
			{
				dragRect.x = CGui.aus.x;
				dragRect.width = CGui.aur.x - CGui.aus.x;
			}
			else
			{
				dragRect.x = CGui.aur.x;
				dragRect.width = CGui.aus.x - CGui.aur.x;
			}
			if (CGui.aur.y > CGui.aus.y)
			{
				dragRect.y = CGui.aus.y;
				dragRect.height = CGui.aur.y - CGui.aus.y;
			}
			else
			{
				dragRect.y = CGui.aur.y;
				dragRect.height = CGui.aus.y - CGui.aur.y;
			}
		}
		// Rows below -1 are skipped but still move the rectangle up (see the end of the loop), so
		// positions stay aligned. Row -1 and the first drawn row d are header rows. Any other row
		// reaching the cell lookup is therefore 0 or more and below ayv, which keeps the index
		// into azb in range.
		int row = this.d;
		while (row <= this.H && row < level.ayv)
		{
			if (row >= -1)
			{
				bool isHeaderRow = row == this.d || row == -1;
				// x is reset at the start of every row. Each column then moves it right by bjq.
				cellRect.x = CGui.aun;
				int col = this.E;
				while (col <= this.h && col < level.ayw)
				{
					if (col >= -1)
					{
						// Columns follow the same rule as rows: E and -1 are header columns, so a
						// cell column is always between 0 and ayw - 1.
						bool isHeaderCol = col == this.E || col == -1;
						if (isHeaderRow && isHeaderCol)
						{
							// The corner cell shows two lines of one-based numbers: C + 1, then
							// SeeLevel + 1, or "--" when no other level is being compared. The
							// font is shrunk to 0.35 of the row height for these lines and
							// restored to 0.5 afterwards, which is the size every other header
							// uses.
							Rect cornerRect = cellRect;
							cornerRect.x += 10f;
							cornerRect.width -= 10f;
							cornerRect.height -= 10f;
							GUI.contentColor = Color.black;
							GUI.backgroundColor = CGui.att;
							CGui.SetFontSize(this.bjr * 0.35f, global::b.p.b);
							GUI.Box(CGui.AutoGet(cornerRect), string.Empty, CGui.ath);
							string levelText = (this.C + 1).ToString() + "\n";
							if (this.SeeLevel != this.C)
							{
								levelText += (this.SeeLevel + 1).ToString();
							}
							else
							{
								levelText += "--";
							}
							CGui.Text(levelText, cornerRect, false, CGui.S.A, CGui.S.A, null, 5f);
							CGui.SetFontSize(this.bjr * 0.5f, global::b.p.b);
							GUI.backgroundColor = Color.white;
							GUI.contentColor = Color.white;
						}
						else if (isHeaderRow || isHeaderCol)
						{
							// The column-header column loses 10 px on its left and the header row
							// loses 10 px of height. This matches the inset of the corner cell.
							Rect headerRect = cellRect;
							GUI.color = Color.white;
							GUIStyle headerStyle;
							if (row == mouseRow || col == mouseCol)
							{
								GUI.contentColor = Color.black;
								GUI.backgroundColor = Color.yellow;
								headerStyle = CGui.ath;
							}
							else
							{
								headerStyle = GUI.skin.box;
							}
							if (isHeaderCol)
							{
								headerRect.x += 10f;
								headerRect.width -= 10f;
							}
							else
							{
								headerRect.height -= 10f;
							}
							GUI.Box(CGui.AutoGet(headerRect), string.Empty, headerStyle);
							string headerText;
							// The header row numbers the columns and the header column numbers the
							// rows. Adding the level offsets d and ayz turns grid indices into
							// level coordinates, and + 1 makes them one-based. For example, col 0
							// with level.d = 5 is shown as 6. Every location built below uses the
							// same row + ayz and col + d conversion.
							if (isHeaderRow)
							{
								headerText = (col + level.d + 1).ToString();
							}
							else
							{
								headerText = (row + level.ayz + 1).ToString();
							}
							CGui.Text(headerText, headerRect, false, CGui.S.A, CGui.S.A, null, 5f);
							if (row == mouseRow || col == mouseCol)
							{
								GUI.backgroundColor = Color.white;
								GUI.contentColor = Color.white;
							}
						}
						else
						{
							// Cells are stored row by row, ayw per row. With ayw = 10, row 2 and
							// column 3 read azb[23].
							CLevel.m cell = level.azb[row * level.ayw + col];
							if (cellRect.Contains(CGui.aur) && GoOrbiting)
							{
								this.StartOrbiting(row, col);
							}
							else if (this.bkc == CMapEditor.X.f)
							{
								bool drawCell = true;
								if (!CLevel.Valid(cell))
								{
									drawCell = false;
								}
								else if (cellRect.Contains(CGui.aur))
								{
									drawCell = false;
									for (int dir = 0; dir <= 4; dir++)
									{
										Rect dirRect = this.ScaleRectForWall(cellRect, (global::b.v)dir, 0.3f);
										if (dirRect.Contains(CGui.aur))
										{
											if (CInput.awi)
											{
												CPath.Z newStep = new CPath.Z(this.C, row + level.ayz, col + level.d, (global::b.v)dir, this.s);
												// S is the insertion position in the step list. When
												// it equals the count acv, the step is appended and
												// S moves past it, so the next click appends again.
												// Otherwise the step goes in before element S and S
												// is left unchanged. BuildPathLocName then refreshes
												// the names after either change.
												if (this.S == level.azk.bxe.acv)
												{
													this.S++;
													level.azk.bxe.AddEnd(newStep);
												}
												else
												{
													level.azk.bxe.AddBefore(newStep, level.azk.bxe.Get(this.S));
												}
												this.BuildPathLocName(level);
											}
											GUI.color = Color.yellow;
										}
										else
										{
											GUI.color = Color.green;
										}
										GUI.DrawTexture(CGui.AutoGet(dirRect), texture);
									}
									GUI.color = Color.yellow;
								}
								else if (this.bkt != null && this.bkt.Match(this.C, row + level.ayz, col + level.d))
								{
									GUI.color = Color.red;
								}
								else
								{
									GUI.color = ((col + row & 1) != 0) ? lightColor : darkColor;
								}
								if (drawCell)
								{
									GUI.DrawTexture(CGui.AutoGet(cellRect), texture);
								}
							}
							else if (this.bkc == 0)
							{
								if (env == CEnv.p.e)
								{
									// A drag paints over every cell that the drag rectangle
									// touches. When bmm is y.B (set while Alt was held at the
									// start of the drag, see the end of the method), touched cells
									// are unselected; otherwise unselected cells are added. A cell
									// already in the wanted state is left alone.
									if (CInput.a && dragging && CGui.Intersect(dragRect, cellRect))
									{
										int dragIndex = this.GetSelectedCellIndex(level, row, col);
										if (this.bmm == CMapEditor.y.B)
										{
											if (dragIndex >= 0)
											{
												this.UnselectCell(dragIndex);
											}
										}
										else if (dragIndex < 0)
										{
											this.SelectCell(level, row, col, cell, false);
										}
									}
									bool isMouseCell = row == mouseRow && col == mouseCol;
									// Valid cells are only overlaid while they are hovered or
									// inside the drag rectangle, so the map below stays visible.
									// Invalid cells always get a checkerboard square.
									bool drawSelection = true;
									if (CLevel.Valid(cell))
									{
										if (isMouseCell)
										{
											this.bnu += this.GetCellTip(cell, level);
										}
										else
										{
											drawSelection = false;
										}
									}
									// Every edit in this method goes through Assign(row, col,
									// slot, flag) and happens only when it returns true. The slot
									// argument tells apart the parts of a cell: a wall or
									// direction index, a corner index, 4 for the whole cell, or 5
									// for the field.
									if (this.m_CellEditMode == 0 && isMouseCell)
									{
										// The first click on a cell decides, through DragSelects, whether
										// the following drag-paints select or unselect. A click on
										// a selected cell sets DragSelects to false so later cells are
										// unselected, and a click on an unselected cell sets it to
										// true.
										if (!CInput.B && this.Assign(row, col, 0, true))
										{
											int cellIndex = this.GetSelectedCellIndex(level, row, col);
											if (cellIndex >= 0)
											{
												if (CInput.b || !this.DragSelects)
												{
													this.UnselectCell(cellIndex);
												}
												if (CInput.b)
												{
													this.DragSelects = false;
												}
											}
											else
											{
												if (CInput.b || this.DragSelects)
												{
													this.SelectCell(level, row, col, cell, false);
												}
												if (CInput.b)
												{
													this.DragSelects = true;
												}
											}
										}
										GUI.color = Color.yellow;
									}
									else if (dragging && CGui.Intersect(dragRect, cellRect))
									{
										GUI.color = Color.yellow;
										drawSelection = true;
									}
									else
									{
										GUI.color = ((col + row & 1) != 0) ? lightColor : darkColor;
									}
									if (drawSelection)
									{
										GUI.DrawTexture(CGui.AutoGet(cellRect), texture);
									}
								}
								else if (env == CEnv.p.F)
								{
									// In env F, the hovered valid cell shows four direction
									// rectangles. The colour priority is: yellow under the
									// pointer, red for the direction stored in bhu.m_PartyStart,
									// blue for the level start azf, and green for the rest. A
									// click copies the new party start into azf, so the two then
									// match.
									bool drawStart = true;
									if (!CLevel.Valid(cell))
									{
										drawStart = false;
									}
									else if (cellRect.Contains(CGui.aur))
									{
										drawStart = false;
										for (int startDir = 0; startDir < 4; startDir++)
										{
											Rect startRect = this.ScaleRectForWall(cellRect, (global::b.v)startDir, 0.3f);
											if (startRect.Contains(CGui.aur))
											{
												// The start is only placed while no asset is
												// selected in the current sub-mode (that entry of
												// SelectedAssets is 0).
												if (CInput.awi && this.SelectedAssets[(int)this.biv][(int)this.biy[(int)this.biv]] == 0)
												{
													bhu.SetPartyStart(this.C, row + level.ayz, col + level.d, (global::b.v)startDir);
													level.azf.Set(bhu.m_PartyStart);
												}
												GUI.color = Color.yellow;
											}
											else if (bhu.m_PartyStart.bej == this.C && row + level.ayz == bhu.m_PartyStart.a && col + level.d == bhu.m_PartyStart.B && startDir == (int)bhu.m_PartyStart.bek)
											{
												GUI.color = Color.red;
											}
											else if (level.azf.bej == this.C && row + level.ayz == level.azf.a && col + level.d == level.azf.B && startDir == (int)level.azf.bek)
											{
												GUI.color = Color.blue;
											}
											else
											{
												GUI.color = Color.green;
											}
											GUI.DrawTexture(CGui.AutoGet(startRect), texture);
										}
										GUI.color = Color.yellow;
									}
									else if (bhu.m_PartyStart.bej == this.C && row + level.ayz == bhu.m_PartyStart.a && col + level.d == bhu.m_PartyStart.B)
									{
										GUI.color = Color.red;
										Rect partyRect = this.ScaleRectForWall(cellRect, bhu.m_PartyStart.bek, 0.3f);
										GUI.DrawTexture(CGui.AutoGet(partyRect), texture);
									}
									else if (level.azf.bej == this.C && row + level.ayz == level.azf.a && col + level.d == level.azf.B)
									{
										GUI.color = Color.blue;
										Rect levelStartRect = this.ScaleRectForWall(cellRect, level.azf.bek, 0.3f);
										GUI.DrawTexture(CGui.AutoGet(levelStartRect), texture);
									}
									else
									{
										GUI.color = ((col + row & 1) != 0) ? lightColor : darkColor;
									}
									if (drawStart)
									{
										GUI.DrawTexture(CGui.AutoGet(cellRect), texture);
									}
								}
								else if (this.bjg == CMapEditor.w.a)
								{
									// Switch-target mode: targets is the list of the object bji on
									// side G. G == 5 is the field slot. A field of type b is
									// treated as a teleporter with a single destination, and a
									// field of type B takes its list from the field itself.
									CChainList targets = this.bji.GetSwitchTarget((global::b.v)this.G);
									bool targettingSwitch = (this.G != 5 || this.bji.bds.bbj == CLevel.g.H.B) && CLevel.IsTargettingSwitch(this.bmq);
									bool teleporter = false;
									bool targettingMob = !targettingSwitch && IsTargettingMob(this.bmq);
									int lastTarget = 4;
									if (this.G == 5)
									{
										if (this.bji.bds.bbj == CLevel.g.H.b)
										{
											teleporter = true;
										}
										else if (this.bji.bds.bbj == CLevel.g.H.B)
										{
											targets = (this.bji.bds as CLevel.I).A;
										}
									}
									// The rectangles drawn run from 0 to lastTarget: 0 to 7
									// (eight) for a teleporter and 0 to 6 (seven) otherwise.
									// Target 4 is halved in width. For a teleporter, target 4 is
									// also halved in height and target 6 is halved in width, so
									// these slots share space inside the cell.
									if (teleporter)
									{
										lastTarget += 3;
									}
									else
									{
										lastTarget += 2;
									}
									for (int target = 0; target <= lastTarget; target++)
									{
										CSwitchLocation switchLoc = null;
										Rect targetRect = this.ScaleRectForWall(cellRect, (global::b.v)target, 0.3f);
										if (target == 4)
										{
											targetRect.width *= 0.5f;
										}
										if (teleporter)
										{
											if (target == 4)
											{
												targetRect.height *= 0.5f;
											}
											else if (target == 6)
											{
												targetRect.width *= 0.5f;
											}
											// The teleporter's single destination is compared by
											// level, level row, level column and direction. On a
											// match, a temporary CSwitchLocation is built to carry
											// the destination and the flag byte bbk in its b
											// field, so the drawing and tip code below can treat
											// both cases the same way.
											CLocation teleportLoc = (this.bji.bds as CLevel.i).A;
											if (teleportLoc != null && teleportLoc.bej == this.C && teleportLoc.a == row + level.ayz && teleportLoc.B == col + level.d && (int)teleportLoc.bek == target)
											{
												switchLoc = new CSwitchLocation();
												((CLocation)switchLoc).Set(teleportLoc);
												switchLoc.b = (this.bji.bds as CLevel.i).bbk;
											}
										}
										else
										{
											// The first entry in targets that matches this cell
											// and side is taken; later duplicates are never looked
											// at.
											foreach (CSwitchLocation existing in targets)
											{
												if (existing.bej == this.C && ((CLocation)existing).a == row + level.ayz && ((CLocation)existing).B == col + level.d && (int)existing.bek == target)
												{
													switchLoc = existing;
													break;
												}
											}
										}
										// A slot is drawn only on a valid cell or where a target
										// already exists. A slot with no existing target is
										// skipped, undrawn, when IsTargetable rejects it, except
										// for a teleporter.
										if (CLevel.Valid(cell) || switchLoc != null)
										{
											if (switchLoc == null && !teleporter && !this.IsTargetable(cell, targettingMob, targettingSwitch, (global::b.v)target))
											{
												continue;
											}
											if (targetRect.Contains(CGui.aur))
											{
												if (this.Assign(row, col, target, this.CopySetting()))
												{
													if (teleporter)
													{
														// Teleporter clicks toggle: an empty slot gets the
														// single destination, and clicking the existing
														// destination clears it. bbk stores the three editor
														// flags inverted. For example, bke true with bkf and
														// bkg false gives bbk = 2 | 4 = 6.
														if (!this.CopySetting())
														{
															CLevel.i teleport = this.bji.GetTeleporter();
															if (teleport != null)
															{
																if (switchLoc == null)
																{
																	teleport.A = new CLocation(this.C, row, col, (global::b.v)target, true);
																	teleport.bbk = 0;
																	if (!this.bke)
																	{
																		teleport.bbk |= 1;
																	}
																	if (!this.bkf)
																	{
																		teleport.bbk |= 2;
																	}
																	if (!this.bkg)
																	{
																		teleport.bbk |= 4;
																	}
																}
																else
																{
																	teleport.A = null;
																}
															}
														}
													}
													else if (this.CopySetting())
													{
														// Copy mode loads an existing target back into the
														// editor fields. The flag bits 1, 4 and 2 are
														// decoded inverted again, so a clear bit means true.
														// For mob targets, bit 16 sets bkh, and the mode
														// picks what to restore: a path from ced, a path
														// from a when ced is 2, or the ability's yv value.
														if (switchLoc != null)
														{
															this.bmq = switchLoc.A;
															this.U = switchLoc.ced;
															this.aE = switchLoc.a;
															this.aF = switchLoc.B;
															this.bmr = switchLoc.cee;
															if (this.G == 4 || this.G == 5)
															{
																this.bke = ((switchLoc.b & 1) == 0);
																this.bkg = ((switchLoc.b & 4) == 0);
																this.bkf = ((switchLoc.b & 2) == 0);
															}
															if (IsTargettingMob(this.bmq))
															{
																this.bkh = ((switchLoc.b & 16) != 0);
																switch (this.bmq)
																{
																case global::b.w.h:
																	level.SelectPath(switchLoc.ced);
																	break;
																case global::b.w.G:
																	if (switchLoc.ced == 2)
																	{
																		level.SelectPath(switchLoc.a);
																	}
																	break;
																case global::b.w.I:
																	this.bnk = CGame.ajd.Abilities[switchLoc.ced].yv;
																	break;
																}
															}
														}
													}
													else if (switchLoc == null)
													{
														// A new target takes its mode and values from the
														// editor fields. Bits 1, 2 and 4 are set for flags
														// that are off, only when G is 4 or 5, and bit 16 is
														// set for a mob target while bkh is on.
														CSwitchLocation newLoc = new CSwitchLocation(this.C, row, col, (global::b.v)target, true);
														newLoc.A = this.bmq;
														newLoc.ced = this.ad;
														newLoc.a = this.aE;
														newLoc.B = this.aF;
														newLoc.cee = this.bmr;
														if (this.G == 4 || this.G == 5)
														{
															if (!this.bke)
															{
																newLoc.b |= 1;
															}
															if (!this.bkf)
															{
																newLoc.b |= 2;
															}
															if (!this.bkg)
															{
																newLoc.b |= 4;
															}
														}
														if (IsTargettingMob(this.bmq) && this.bkh)
														{
															newLoc.b |= 16;
														}
														// A target whose mode is not w.e is placed after the
														// leading run of w.e entries and before the first
														// other entry. If every entry is w.e, it goes after
														// the last one. For example, [e, e, X] becomes [e,
														// e, new, X], and [e, e] becomes [e, e, new]. w.e
														// targets and the first entry of an empty list go
														// through Add.
														if (this.bmq != global::b.w.e && targets.A != null)
														{
															CSwitchLocation next = targets.A as CSwitchLocation;
															while (true)
															{
																if (next.A != global::b.w.e)
																{
																	targets.AddBefore(newLoc, next);
																	break;
																}
																if (((CChainElement)next).a == null)
																{
																	targets.AddAfter(newLoc, next);
																	break;
																}
																next = ((CChainElement)next).a as CSwitchLocation;
															}
														}
														else
														{
															targets.Add(newLoc);
														}
													}
													else
													{
														// Clicking an existing target outside copy mode
														// removes it, so a click toggles the target.
														targets.Remove(switchLoc);
													}
												}
												GUI.color = Color.yellow;
												if (!targettingSwitch)
												{
													if (teleporter)
													{
														// The tip names the slot under the pointer.
														// Teleporter slots 4 to 7 use fixed text ids, and
														// slots below 4 look up their id in CLevel.bag. For
														// target 5, the field's name is shown, with its A
														// value appended for field types a and E. The text
														// is left out entirely when targettingSwitch is
														// true.
														this.bnu += CMenuSys.GetText((global::c.b)((target == 4) ? 184 : ((target == 5) ? 185 : ((target == 6) ? 188 : ((target == 7) ? 189 : (int)CLevel.bag[target])))), 0);
													}
													else if (target == 5)
													{
														this.bnu += CMenuSys.GetText(global::c.b.BX, 0) + ": ";
														if (cell.bds != null)
														{
															this.bnu += cell.bds.A.GetEdName(level, CEnv.p.c);
															if (cell.bds.bbj == CLevel.g.H.a)
															{
																this.bnu += " - " + (cell.bds as CLevel.h).A;
															}
															else if (cell.bds.bbj == CLevel.g.H.E)
															{
																this.bnu += " - " + (cell.bds as CLevel.M).A;
															}
														}
														else
														{
															this.bnu += "<" + CMenuSys.GetText("Deleted", true, 0) + ">";
														}
													}
													else if (target >= 4)
													{
														this.bnu += CMenuSys.GetText((global::c.b)((target == 4) ? 186 : 148), 0);
													}
													else if (CLevel.Valid(cell))
													{
														this.bnu += cell.bdn[target].baw.GetEdName(level, CEnv.p.B);
													}
												}
												if (switchLoc != null)
												{
													if (!teleporter)
													{
														if (this.bnu.Length > 0)
														{
															this.bnu += "\n";
														}
														// Details of an existing target, one per line: the
														// mode name, an add value for modes up to 5, a light
														// text when cee is non-zero, then one or two
														// parameters as CLevel.GetNbNeededVars reports.
														// Repeatable modes instead show a repeat count, or
														// fixed text when a is 0 or less.
														this.bnu += SwitchModeToName(switchLoc.A);
														if ((int)switchLoc.A <= 5)
														{
															this.bnu += " " + CMap.GetAddValue(switchLoc.A);
														}
														if (switchLoc.cee != 0)
														{
															this.bnu += "\n" + LightTexts[(int)switchLoc.cee];
														}
														int neededVars = CLevel.GetNbNeededVars(switchLoc.A);
														if (neededVars > 0)
														{
															switch (switchLoc.A)
															{
															case global::b.w.G:
																this.bnu += "\n" + CMenuSys.GetText(MobTextIds[switchLoc.ced], 0);
																if (switchLoc.ced == 2)
																{
																	CPath path = level.GetPath(switchLoc.a);
																	this.bnu += " -> " + GetPathName(path);
																}
																break;
															case global::b.w.h:
															{
																CPath targetPath = level.GetPath(switchLoc.ced);
																this.bnu += " -> " + GetPathName(targetPath);
																break;
															}
															case global::b.w.I:
																this.bnu += "-> " + CGame.ajd.Abilities[switchLoc.ced];
																break;
															default:
																this.bnu += "\n" + CMenuSys.GetText(global::c.b.aj, 0) + " = " + switchLoc.ced;
																break;
															}
															if (neededVars > 1)
															{
																this.bnu += "\n" + CMenuSys.GetText(global::c.b.aK, 0) + " = " + switchLoc.a;
															}
														}
														else if (CLevel.IsRepeatableSwitch(switchLoc.A))
														{
															string repeatText = (switchLoc.a > 0) ? (switchLoc.a + " " + CMenuSys.GetText(global::c.b.aM, 0)) : CMenuSys.GetText(global::c.b.am, 0);
															this.bnu += "\n" + CMenuSys.GetText(global::c.b.al, 0) + " = " + repeatText;
														}
														if (switchLoc.B > 0)
														{
															// B is stored in tenths. For example, B = 25 is
															// shown as 2.5 followed by the unit text.
															this.bnu += "\n" + CMenuSys.GetText(global::c.b.ak, 0) + " = " + (switchLoc.B / 10f).ToString() + CMenuSys.GetText(global::c.b.aL, 0);
														}
													}
													// For sides 4 and 5, each of bits 1, 2 and 4 that is
													// clear adds one line of text, which matches the
													// inverted storage used when targets are created.
													if (this.G == 4 || this.G == 5)
													{
														if ((switchLoc.b & 1) == 0)
														{
															this.bnu += "\n" + CMenuSys.GetText(global::c.b.aN, 0);
														}
														if ((switchLoc.b & 2) == 0)
														{
															this.bnu += "\n" + CMenuSys.GetText(global::c.b.an, 0);
														}
														if ((switchLoc.b & 4) == 0)
														{
															this.bnu += "\n" + CMenuSys.GetText(global::c.b.aO, 0);
														}
													}
													if ((switchLoc.b & 16) != 0)
													{
														this.bnu += "\n" + CMenuSys.GetText("Track Mob", true, 0);
													}
												}
											}
											else
											{
												// Colours for slots that are not hovered. Blue marks
												// a part that can be acted on: a wall with baz, or a
												// floor with bdr, when targeting switches; otherwise
												// a door wall, or a floor whose bdl is n.b. An
												// existing target is green when it is valid and red
												// when IsTargetable rejects it; an unhighlighted
												// teleporter destination is also red.
												bool highlighted = false;
												if (CLevel.Valid(cell))
												{
													if (targettingSwitch)
													{
														if ((target < 4 && cell.bdn[target].baz != null) || (target == 4 && cell.bdr != null))
														{
															GUI.color = Color.blue;
															highlighted = true;
														}
													}
													else if ((target < 4 && cell.bdn[target].IsDoor(true)) || (target == 4 && cell.bdl == CLevel.m.n.b))
													{
														GUI.color = Color.blue;
														highlighted = true;
													}
												}
												if (switchLoc != null)
												{
													if (this.IsTargetable(cell, targettingMob, targettingSwitch, (global::b.v)target))
													{
														GUI.color = highlighted ? Color.green : (teleporter ? Color.red : Color.green);
													}
													else
													{
														GUI.color = Color.red;
													}
												}
												else if (!highlighted)
												{
													// The slot whose row, column, side and level equal
													// bjh, f, G and g is marked red, unless it is
													// already a target or highlighted, or the object is
													// a teleporter.
													if (row == this.bjh && col == this.f && target == this.G && this.C == this.g && !teleporter)
													{
														GUI.color = Color.red;
													}
													else
													{
														GUI.color = ((col + row & 1) != 0) ? lightColor : darkColor;
													}
												}
											}
											GUI.DrawTexture(CGui.AutoGet(targetRect), texture);
										}
									}
								}
								else if (env == CEnv.p.C || env == CEnv.p.B)
								{
									// Walls and props. Slot 4 is added only in the group modes
									// (bja non-zero) and there acts as the whole-cell handle. In
									// env B with sub-mode v.B or v.a, walls whose a.bau or B.bau
									// is null are skipped entirely, undrawn.
									if (CLevel.Valid(cell))
									{
										int wallCount = 4;
										if (this.bja[(int)this.biv] != 0)
										{
											wallCount++;
										}
										for (int wall = 0; wall < wallCount; wall++)
										{
											if (env == CEnv.p.B && wall != 4 && ((this.biy[(int)env] == CMapEditor.v.B && cell.bdn[wall].a.bau == null) || (this.biy[(int)env] == CMapEditor.v.a && cell.bdn[wall].B.bau == null)))
											{
												continue;
											}
											Rect wallRect = this.ScaleRectForWall(cellRect, (global::b.v)wall, 0.3f);
											bool overWall = wallRect.Contains(CGui.aur);
											bool showTip = false;
											// Single mode (bja 0) acts on the hovered wall itself.
											// In group mode, only slot 4 reacts to a click, and
											// the hovered side walls just show their tip.
											if (overWall && (this.bja[(int)this.biv] == 0 || wall == 4))
											{
												if (this.Assign(row, col, wall, true))
												{
													switch (this.biv)
													{
													case CEnv.p.B:
													case CEnv.p.C:
														if (this.bja[(int)this.biv] == 0)
														{
															if (this.CopySetting())
															{
																if (this.biv == CEnv.p.B)
																{
																	if (this.biy[(int)env] == CMapEditor.v.B)
																	{
																		// When copying, a wall or prop is turned into a
																		// selection number: -1 when its auto flag is set, -2
																		// when its type is the empty value, otherwise its
																		// asset index bat. SetAssetSelectionNum receives
																		// this together with the asset's environment.
																		this.SetAssetSelectionNum(cell.bdn[wall].a.A, cell.bdn[wall].a.bat, CEnv.p.f);
																	}
																	else if (this.biy[(int)env] == CMapEditor.v.a)
																	{
																		this.SetAssetSelectionNum(cell.bdn[wall].B.A, cell.bdn[wall].B.bat, CEnv.p.f);
																	}
																	else
																	{
																		sbyte wallEnv = cell.bdn[wall].baw.A;
																		int wallNum;
																		if (cell.bdn[wall].A)
																		{
																			wallNum = -1;
																		}
																		else if (cell.bdn[wall].bav == CLevel.e.F.a)
																		{
																			wallNum = -2;
																		}
																		else
																		{
																			wallNum = cell.bdn[wall].baw.bat;
																		}
																		this.SetAssetSelectionNum(wallEnv, wallNum, CEnv.p.f);
																		// Copying a wall of type D also copies its trigger
																		// settings when it is triggering. A triggerable wall
																		// with bay copies bay.bbc into ae.
																		if (cell.bdn[wall].GetType() == CLevel.e.F.D)
																		{
																			this.bki = cell.bdn[wall].Triggering(false);
																			if (this.bki)
																			{
																				this.CopySettings(cell.bdn[wall].baz);
																			}
																		}
																		if (cell.bdn[wall].Triggerable() && cell.bdn[wall].bay != null)
																		{
																			this.ae = cell.bdn[wall].bay.bbc;
																		}
																	}
																}
																else
																{
																	sbyte propEnv = cell.bdn[wall].bax.bas.A;
																	int propNum;
																	if (cell.bdn[wall].bax.m_Auto)
																	{
																		propNum = -1;
																	}
																	else if (cell.bdn[wall].bax.bar == CLevel.c.D.A)
																	{
																		propNum = -2;
																	}
																	else
																	{
																		propNum = cell.bdn[wall].bax.bas.bat;
																	}
																	this.SetAssetSelectionNum(propEnv, propNum, CEnv.p.f);
																	// bkm is true only when the prop's switch target
																	// names a triggering item type other than Z.A. The
																	// target settings are copied only in that case.
																	this.bkm = (cell.bdn[wall].baz != null && cell.bdn[wall].baz.triggItemTp != CItemDesc.Z.A);
																	if (this.bkm)
																	{
																		this.CopySettings(cell.bdn[wall].baz);
																	}
																}
																// Item trigger settings are read back: Op bit 8
																// becomes bkj. An index or sub id of -1 means none
																// is set, so bkk or bkl is turned on instead of
																// storing the value. A negative triggKind is stored
																// as -1.
																if (cell.bdn[wall].IsTriggeredByItem(false))
																{
																	CSwitchTarget trigger = cell.bdn[wall].baz;
																	this.bkj = ((trigger.Op & 8) != 0);
																	this.m_ItemType = trigger.triggItemTp;
																	this.m_ItemNum = (trigger.triggKind < 0) ? -1 : trigger.triggKind;
																	this.ae = trigger.Hold;
																	if (trigger.triggItemIndex != -1)
																	{
																		this.m_ItemLevel = trigger.triggItemIndex;
																		this.bkk = false;
																	}
																	else
																	{
																		this.bkk = true;
																	}
																	if (trigger.triggSubId != -1)
																	{
																		this.blr = trigger.triggSubId;
																		this.bkl = false;
																	}
																	else
																	{
																		this.bkl = true;
																	}
																}
																break;
															}
															// Outside copy mode the wall or prop is assigned
															// first. Then, when it turns out to be triggering,
															// the editor switches to switch-target mode for this
															// wall right away. In env B this only happens for
															// sub-mode 0.
															this.AssignWallnProp(env, level, row, col, cell, wall);
															if (this.biv != CEnv.p.B || this.biy[(int)env] == 0)
															{
																if ((this.biv == CEnv.p.B && cell.bdn[wall].Triggering(false)) || (this.biv == CEnv.p.C && (this.bkm || !CLevel.IsTriggeredByItem(cell.bdn[wall].bax.bar)) && cell.bdn[wall].bax.Triggering(false, cell.bdn[wall].baz)))
																{
																	this.SetOverMode(CMapEditor.w.a, cell, row, col, wall, true, -1);
																}
															}
														}
														else
														{
															// Group mode assigns all four walls in one click.
															// CMapEditor.x.A is set to Y.a for the loop and
															// restored to Y.A afterwards. In wall mode V.a only
															// walls whose type equals selectedWallType are
															// changed; an auto wall with a non-empty type counts
															// as type 3 for this test.
															CMapEditor.x.A = CMapEditor.x.Y.a;
															for (int otherWall = 0; otherWall < 4; otherWall++)
															{
																if (env == CEnv.p.B)
																{
																	if ((this.biy[(int)env] == CMapEditor.v.B && cell.bdn[otherWall].a.bau == null) || (this.biy[(int)env] == CMapEditor.v.a && cell.bdn[otherWall].B.bau == null))
																	{
																		continue;
																	}
																	if (this.bja[(int)this.biv] == CMapEditor.V.a)
																	{
																		CLevel.e.F wallType = (cell.bdn[otherWall].A && cell.bdn[otherWall].bav != CLevel.e.F.a) ? (CLevel.e.F)3 : cell.bdn[otherWall].GetType();
																		if (wallType != selectedWallType)
																		{
																			continue;
																		}
																	}
																}
																this.AssignWallnProp(env, level, row, col, cell, otherWall);
															}
															CMapEditor.x.A = CMapEditor.x.Y.A;
														}
														break;
													}
												}
												GUI.color = Color.yellow;
												if (this.bja[(int)this.biv] == 0)
												{
													showTip = true;
												}
											}
											else
											{
												GUI.color = ((col + row & 1) != 0) ? lightColor : darkColor;
												if (this.bja[(int)this.biv] != 0 && overWall)
												{
													showTip = true;
												}
												// Colours for slots that are not hovered. A
												// triggering prop or wall linked by
												// SwitchTargetToLastAssigned uses CGui.att. A placed
												// asset is red when it is the selected one and blue
												// otherwise. An empty slot is red when j is -1 and
												// emptyColor otherwise.
												if (wall < 4)
												{
													if (this.biv == CEnv.p.C)
													{
														if (!cell.bdn[wall].bax.m_Auto)
														{
															if (cell.bdn[wall].bax.bar != CLevel.c.D.A)
															{
																if (cell.bdn[wall].bax.Triggering(false, cell.bdn[wall].baz) && this.SwitchTargetToLastAssigned(cell.bdn[wall].baz))
																{
																	GUI.color = CGui.att;
																}
																else
																{
																	GUI.color = this.IsSelected(ref cell.bdn[wall].bax.bas) ? Color.red : Color.blue;
																}
															}
															else
															{
																GUI.color = (this.j == -1) ? Color.red : emptyColor;
															}
														}
														else if (cell.bdn[wall].bav == CLevel.e.F.a)
														{
															// An auto prop on an empty wall is shaded when this
															// cell's height span, from bdt to bdt + bdu, lies
															// within the neighbour's span. For example, spans 0
															// to 3 against 0 to 4 are shaded, and 0 to 5 against
															// 0 to 4 are not.
															Vector3 nextPos;
															CLevel.m nextCell = level.GetNextCell(row, col, (global::b.v)wall, out nextPos);
															if (CMath.GreaterOrEqual(cell.bdt, nextCell.bdt) && CMath.LowerOrEqual(cell.bdt + cell.bdu, nextCell.bdt + nextCell.bdu))
															{
																GUI.color = shadowColor;
															}
														}
													}
													else if (this.biv == CEnv.p.B)
													{
														if (this.bja[(int)this.biv] == CMapEditor.V.a && cell.bdn[wall].GetType() == selectedWallType)
														{
															// In wall mode V.a, walls of the selected type are
															// drawn magenta when they hold the selected asset
															// (same environment age and index j - 1), and
															// CGui.atu otherwise.
															GUI.color = (cell.bdn[wall].baw.A == this.bjo.age && cell.bdn[wall].baw.bat == this.j - 1) ? Color.magenta : CGui.atu;
														}
														else if (this.biy[(int)env] == CMapEditor.v.B)
														{
															GUI.color = this.IsSelected(ref cell.bdn[wall].a) ? Color.red : Color.blue;
														}
														else if (this.biy[(int)env] == CMapEditor.v.a)
														{
															GUI.color = this.IsSelected(ref cell.bdn[wall].B) ? Color.red : Color.blue;
														}
														else if (!cell.bdn[wall].A)
														{
															if (cell.bdn[wall].bav != CLevel.e.F.a)
															{
																if (cell.bdn[wall].Triggering(false) && this.SwitchTargetToLastAssigned(cell.bdn[wall].baz))
																{
																	GUI.color = CGui.att;
																}
																else
																{
																	GUI.color = this.IsSelected(ref cell.bdn[wall].baw) ? Color.red : Color.blue;
																}
															}
															else
															{
																GUI.color = (this.j == -1) ? Color.red : emptyColor;
															}
														}
													}
												}
											}
											if (showTip)
											{
												// The tip gives the asset name with its environment
												// prefix, or the empty text, and adds trigger
												// details: bay's bbc value and one of two texts
												// chosen by bbb for a triggerable wall, or the
												// triggering item and other-level text for a
												// triggering one. A tip is separated from earlier
												// text in bnu by a "\n-\n" line.
												string wallTip = string.Empty;
												if (this.biv == CEnv.p.B)
												{
													if (this.biy[(int)env] == 0)
													{
														if (!cell.bdn[wall].A)
														{
															if (cell.bdn[wall].bav == CLevel.e.F.a)
															{
																wallTip = CMenuSys.GetText(global::c.b.A, 0);
															}
															else
															{
																wallTip = this.GetEnvTip(cell.bdn[wall].baw.A, ' ') + cell.bdn[wall].baw.GetEdName(level, CEnv.p.B);
															}
														}
														if (cell.bdn[wall].Triggerable())
														{
															if (cell.bdn[wall].bay != null)
															{
																wallTip = wallTip + "\n" + CMenuSys.GetText(global::c.b.aX, 0) + ": " + cell.bdn[wall].bay.bbc + "\n" + ((cell.bdn[wall].bay.bbb == global::b.X.B) ? CMenuSys.GetText(global::c.b.Ba, 0) : CMenuSys.GetText(global::c.b.BB, 0));
															}
														}
														else if (cell.bdn[wall].Triggering(false))
														{
															if (cell.bdn[wall].GetType() == CLevel.e.F.D)
															{
																wallTip = wallTip + "\n" + cell.bdn[wall].baz.GetTriggeringItemTip();
															}
															wallTip += cell.bdn[wall].baz.GetOtherLevelTip(this.C, true);
														}
													}
													else if (this.biy[(int)env] == CMapEditor.v.B)
													{
														wallTip = cell.bdn[wall].a.GetEdName(level, CEnv.p.B);
													}
													else
													{
														wallTip = cell.bdn[wall].B.GetEdName(level, CEnv.p.B);
													}
												}
												else
												{
													if (!cell.bdn[wall].bax.m_Auto)
													{
														if (cell.bdn[wall].bax.bar == CLevel.c.D.A)
														{
															wallTip = CMenuSys.GetText(global::c.b.A, 0);
														}
														else
														{
															wallTip = this.GetEnvTip(cell.bdn[wall].bax.bas.A, ' ') + cell.bdn[wall].bax.bas.GetEdName(level, CEnv.p.C);
														}
													}
													if (cell.bdn[wall].bax.Triggering(false, cell.bdn[wall].baz) && cell.bdn[wall].baz != null)
													{
														if (CLevel.IsTriggeredByItem(cell.bdn[wall].bax.bar))
														{
															if (wallTip.Length > 0)
															{
																wallTip += "\n";
															}
															wallTip += cell.bdn[wall].baz.GetTriggeringItemTip();
														}
														wallTip += cell.bdn[wall].baz.GetOtherLevelTip(this.C, true);
													}
												}
												if (wallTip.Length > 0)
												{
													if (this.bnu.Length > 0)
													{
														this.bnu += "\n-\n";
													}
													this.bnu += wallTip;
												}
											}
											GUI.DrawTexture(CGui.AutoGet(wallRect), texture);
										}
									}
								}
								else if (env == CEnv.p.b)
								{
									if (!CLevel.Valid(cell))
									{
									}
									else if (this.bja[(int)this.biv] == CMapEditor.V.a || this.bja[(int)this.biv] == CMapEditor.V.B)
									{
										if (cellRect.Contains(CGui.aur))
										{
											GUI.color = Color.yellow;
										}
										else
										{
											GUI.color = ((col + row & 1) != 0) ? lightColor : darkColor;
										}
										GUI.DrawTexture(CGui.AutoGet(cellRect), texture);
									}
									else if (this.bja[(int)this.biv] == 0)
									{
										for (int cornerIndex = 0; cornerIndex < 9; cornerIndex++)
										{
											Rect cornerSlotRect = this.ScaleRectForCorner(cellRect, (global::b.W)cornerIndex);
											if (cornerSlotRect.Contains(CGui.aur))
											{
												if (this.Assign(row, col, cornerIndex, true) && this.biv == CEnv.p.b)
												{
													if (this.CopySetting())
													{
														// Corner selection numbers follow the same rule as
														// walls: -1 when the corner's auto flag is set, -2
														// when its type is G.A, otherwise the index bat.
														sbyte cornerEnv = cell.bdo[cornerIndex].bbi.A;
														int cornerNum;
														if (cell.bdo[cornerIndex].A)
														{
															cornerNum = -1;
														}
														else if (cell.bdo[cornerIndex].bbh == CLevel.f.G.A)
														{
															cornerNum = -2;
														}
														else
														{
															cornerNum = cell.bdo[cornerIndex].bbi.bat;
														}
														this.SetAssetSelectionNum(cornerEnv, cornerNum, CEnv.p.f);
													}
													else
													{
														level.SetCell(row, col, this.biv, this.bjo.age, this.GetSelectedAssetNum(CInput.c), cornerIndex, global::b.Y.a);
													}
												}
												GUI.color = Color.yellow;
												if (cell.bdo[cornerIndex].bbh != CLevel.f.G.A)
												{
													this.bnu += this.GetEnvTip(cell.bdo[cornerIndex].bbi.A, ' ') + cell.bdo[cornerIndex].bbi.GetEdName(level, CEnv.p.b);
												}
											}
											else if (!cell.bdo[cornerIndex].A)
											{
												if (cell.bdo[cornerIndex].bbh != CLevel.f.G.A)
												{
													GUI.color = this.IsSelected(ref cell.bdo[cornerIndex].bbi) ? Color.red : Color.blue;
												}
												else
												{
													GUI.color = emptyColor;
												}
											}
											else
											{
												GUI.color = ((col + row & 1) != 0) ? lightColor : darkColor;
											}
											GUI.DrawTexture(CGui.AutoGet(cornerSlotRect), texture);
										}
									}
								}
								else if (env == CEnv.p.c)
								{
									if (!CLevel.Valid(cell))
									{
									}
									else if (fieldType == CLevel.g.H.C || fieldType == CLevel.g.H.B)
									{
										if (cellRect.Contains(CGui.aur))
										{
											for (int fieldDir = 0; fieldDir <= 4; fieldDir++)
											{
												Rect fieldRect = this.ScaleRectForWall(cellRect, (global::b.v)fieldDir, 0.3f);
												if (Contains(cellRect.center, fieldRect, CGui.aur, (global::b.v)fieldDir))
												{
													if (this.Assign(row, col, fieldDir, true) && this.biv == CEnv.p.c)
													{
														// Copying an empty field cell selects -1 in the
														// current environment. Placing is skipped when
														// nothing is selected and the cell has no field, so
														// an empty click on an empty cell does nothing.
														// Placing a type B field moves straight on to
														// editing its targets through slot 5.
														if (this.CopySetting())
														{
															if (cell.bds != null)
															{
																this.CopyFieldSetting(cell);
															}
															else
															{
																this.SetAssetSelectionNum(this.bjo.age, -1, CEnv.p.f);
															}
														}
														else if (this.j != 0 || cell.bds != null)
														{
															level.SetCell(row, col, this.biv, this.bjo.age, this.j, fieldDir, global::b.Y.a);
															if (fieldType == CLevel.g.H.B)
															{
																this.SetOverMode(CMapEditor.w.a, cell, row, col, 5, true, -1);
															}
														}
													}
													GUI.color = Color.red;
													if (cell.bds != null)
													{
														this.AddFieldTip(this.bnu, cell.bds, level);
													}
												}
												else
												{
													GUI.color = Color.yellow;
												}
												GUI.DrawTexture(CGui.AutoGet(fieldRect), texture);
											}
										}
										else
										{
											if (cell.bds != null)
											{
												// A selected field that is not hovered shows its
												// stored direction as a magenta rectangle: bbm for
												// type C, A.ceh for type B. The body is then drawn
												// red. A type B field linked by
												// SwitchTargetToLastAssigned turns CGui.att instead.
												if (this.IsSelected(ref cell.bds.A))
												{
													GUI.color = Color.magenta;
													global::b.v fieldDirection = (fieldType == CLevel.g.H.C) ? (cell.bds as CLevel.J).bbm : (cell.bds as CLevel.I).A.ceh;
													Rect fieldDirRect = this.ScaleRectForWall(cellRect, fieldDirection, 0.3f);
													GUI.DrawTexture(CGui.AutoGet(fieldDirRect), texture);
													GUI.color = Color.red;
												}
												else
												{
													GUI.color = Color.blue;
												}
												if (cell.bds.bbj == CLevel.g.H.B && this.SwitchTargetToLastAssigned((cell.bds as CLevel.I).A))
												{
													GUI.color = CGui.att;
												}
											}
											else
											{
												GUI.color = ((col + row & 1) != 0) ? lightColor : darkColor;
											}
											GUI.DrawTexture(CGui.AutoGet(cellRect), texture);
										}
									}
									else
									{
										// Other field types use the whole cell as slot 5 and are
										// placed with direction 0. A type b field opens target
										// editing right after it is placed.
										if (cellRect.Contains(CGui.aur))
										{
											if (this.Assign(row, col, 5, true) && this.biv == CEnv.p.c)
											{
												if (this.CopySetting())
												{
													if (cell.bds != null)
													{
														this.CopyFieldSetting(cell);
													}
													else
													{
														this.SetAssetSelectionNum(this.bjo.age, -1, CEnv.p.f);
													}
												}
												else if (this.j != 0 || cell.bds != null)
												{
													level.SetCell(row, col, this.biv, this.bjo.age, this.j, 0, global::b.Y.a);
													if (fieldType == CLevel.g.H.b)
													{
														this.SetOverMode(CMapEditor.w.a, cell, row, col, 5, true, -1);
													}
												}
											}
											GUI.color = Color.yellow;
											if (cell.bds != null)
											{
												this.AddFieldTip(this.bnu, cell.bds, level);
											}
										}
										else if (cell.bds != null)
										{
											GUI.color = this.IsSelected(ref cell.bds.A) ? Color.red : Color.blue;
											if (cell.bds.bbj == CLevel.g.H.B && this.SwitchTargetToLastAssigned((cell.bds as CLevel.I).A))
											{
												GUI.color = CGui.att;
											}
										}
										else
										{
											GUI.color = ((col + row & 1) != 0) ? lightColor : darkColor;
										}
										GUI.DrawTexture(CGui.AutoGet(cellRect), texture);
									}
								}
								else if (env == CEnv.p.D)
								{
									// Mobs. The cell colour summarises its group: red when any
									// mob's descriptor is j - 1, otherwise CGui.att when the
									// highest mob level is above m_MobLevel, green when it is
									// below, and blue when it is equal or the cell has no group.
									if (CLevel.Valid(cell))
									{
										if (cellRect.Contains(CGui.aur))
										{
											this.CountXpInCell(cell, this.m_MobLevel, true);
										}
										Color mobColor = Color.blue;
										if (cell.bdz != null)
										{
											CMob mob = cell.bdz.bun.A as CMob;
											int maxLevel = 0;
											bool hasSelectedMob = false;
											while (mob != null)
											{
												if (mob.brb.bsp == this.j - 1)
												{
													mobColor = Color.red;
													hasSelectedMob = true;
													this.aJ++;
												}
												maxLevel = Mathf.Max(maxLevel, ((CEntity)mob).B);
												mob = ((CChainElement)mob).a as CMob;
											}
											if (!hasSelectedMob)
											{
												if (maxLevel > this.m_MobLevel)
												{
													mobColor = CGui.att;
												}
												else if (maxLevel < this.m_MobLevel)
												{
													mobColor = Color.green;
												}
											}
										}
										// Four direction strips are drawn, inset by wallScale. A
										// strip is magenta when it matches the direction stored in
										// aso.bek; strips under the pointer are yellow.
										for (int mobDir = 0; mobDir < 4; mobDir++)
										{
											Rect mobRect = this.ScaleRectForWall(cellRect, (global::b.v)mobDir, wallScale);
											if (Contains(cellRect.center, mobRect, CGui.aur, (global::b.v)mobDir))
											{
												if (this.Assign(row, col, mobDir, true) && this.biv == CEnv.p.D && !this.CopySetting())
												{
													this.AddUndo(level, row, col, cell);
													// Without group mode, or on a cell with no group, a
													// click places the mob through SetMob. With a group
													// present, group mode turns the existing group to
													// face the clicked side instead.
													if (!groupMode || cell.bdz == null)
													{
														level.SetMob(row, col, this.biv, this.BrushModes[(int)this.biv], (int)this.bja[(int)this.biv], this.GetSelectedAssetNum(CInput.c), (global::b.v)mobDir, this.bjs, this.N, this.n, level.F, this.MobCanFall);
													}
													else
													{
														// turn is the shortest signed quarter-turn count,
														// kept in the range -2 to 2. For example, going from
														// direction 3 to direction 0 gives -3, which becomes
														// 1. Each mob's corner is then turned by turn * 2
														// through CLevel.Turn, and its direction, height and
														// rotation are reset.
														int turn = mobDir - (int)cell.bdz.bul.bek;
														if (turn > 2)
														{
															turn -= 4;
														}
														else if (turn < -2)
														{
															turn += 4;
														}
														cell.bdz.bul.bek = (global::b.v)mobDir;
														cell.bdz.SetDir((global::b.v)mobDir);
														foreach (CMob groupMob in cell.bdz.bun)
														{
															groupMob.aft = (global::b.v)mobDir;
															float height = groupMob.afp.localPosition.y;
															groupMob.SetPosCorner(CLevel.Turn(groupMob.afs, turn * 2), false, 0f);
															groupMob.afp.localPosition = new Vector3(groupMob.afp.localPosition.x, height, groupMob.afp.localPosition.z);
															groupMob.afp.localPosition = groupMob.afu;
															groupMob.afp.localRotation = cell.bdz.asu * Quaternion.Euler(groupMob.FlyHeight, groupMob.Rotation, 0f);
														}
													}
												}
												GUI.color = Color.yellow;
											}
											else if (cell.bdz != null)
											{
												GUI.color = ((int)cell.bdz.aso.bek == mobDir) ? Color.magenta : mobColor;
											}
											else
											{
												GUI.color = ((col + row & 1) != 0) ? lightColor : darkColor;
											}
											GUI.DrawTexture(CGui.AutoGet(mobRect), texture);
										}
										if (groupMode && cell.bdz != null && cellRect.Contains(CGui.aur))
										{
											// The group placement grid is sized from the selected
											// descriptor, using bss by bst, swapped when bit v.a
											// of the group's direction is set. Any size above 1
											// becomes 3, and no selection gives 3 by 3. For
											// example, 2 by 1 gives three columns and one row.
											int mobNum = this.GetSelectedAssetNum(false);
											CMobDesc mobDesc = (mobNum > 0) ? CGame.ajd.aqz[mobNum - 1] : null;
											int columns;
											int rows;
											if (mobDesc == null)
											{
												columns = rows = 3;
											}
											else if ((cell.bdz.bul.bek & global::b.v.a) == 0)
											{
												columns = mobDesc.bss;
												rows = mobDesc.bst;
											}
											else
											{
												rows = mobDesc.bss;
												columns = mobDesc.bst;
											}
											if (columns > 1)
											{
												columns = 3;
											}
											if (rows > 1)
											{
												rows = 3;
											}
											Rect gridRect = cellRect;
											gridRect.width *= 1f - wallScale * 2f;
											gridRect.height *= 1f - wallScale * 2f;
											gridRect.x += cellRect.width * wallScale;
											gridRect.y += cellRect.height * wallScale;
											gridRect.width /= columns;
											gridRect.height /= rows;
											for (int gridX = 0; gridX < columns; gridX++)
											{
												Rect slotRect = gridRect;
												slotRect.x += gridRect.width * gridX;
												for (int gridY = 0; gridY < rows; gridY++)
												{
													slotRect.y = gridRect.y + gridRect.height * gridY;
													bool overSlot = slotRect.Contains(CGui.aur);
													bool copying = false;
													bool removing = false;
													if (overSlot)
													{
														if (this.Assign(row, col, gridY * 3 + gridX, true) && this.biv == CEnv.p.D)
														{
															copying = this.CopySetting();
															if (!copying)
															{
																this.AddUndo(level, row, col, cell);
																// A slot is turned into a corner through biu. A 3 by
																// 3 grid uses gridY * 3 + gridX. Three columns in
																// one row use the middle row, 3 + gridX. One column
																// in three rows uses the middle column, gridY * 3 +
																// 1. A 1 by 1 grid uses W.E. With no asset selected,
																// the click removes the mobs in the slot instead.
																global::b.W slotCorner;
																if (columns == 3)
																{
																	if (rows == 3)
																	{
																		slotCorner = this.biu[gridY * 3 + gridX];
																	}
																	else
																	{
																		slotCorner = this.biu[3 + gridX];
																	}
																}
																else if (rows == 3)
																{
																	slotCorner = this.biu[gridY * 3 + 1];
																}
																else
																{
																	slotCorner = global::b.W.E;
																}
																int newMob = this.GetSelectedAssetNum(CInput.c);
																if (newMob > 0)
																{
																	cell.bdz.Add(newMob - 1, this.BrushModes[(int)this.biv], slotCorner, true, global::b.v.C);
																}
																else
																{
																	removing = true;
																}
															}
														}
														GUI.color = Color.yellow;
													}
													else
													{
														GUI.color = ((gridX + gridY & 1) != 0) ? lightColor : darkColor;
													}
													// Mobs are matched to a slot by their corner afs,
													// using the same biu mapping. In a one-row or
													// one-column grid, a slot takes every mob in its
													// column or row. A hovered slot lists its mobs with
													// their XP; the other slots are red when the mob's
													// descriptor is the selected one and CGui.att
													// otherwise.
													foreach (CMob slotMob in cell.bdz.bun)
													{
														if (columns == 3)
														{
															if (rows == 3)
															{
																if (slotMob.afs != this.biu[gridY * 3 + gridX])
																{
																	continue;
																}
															}
															else
															{
																int cornerRow = 0;
																for (; cornerRow < 3; cornerRow++)
																{
																	if (slotMob.afs == this.biu[cornerRow * 3 + gridX])
																	{
																		break;
																	}
																}
																if (cornerRow == 3)
																{
																	continue;
																}
															}
														}
														else if (rows == 3)
														{
															int cornerCol = 0;
															for (; cornerCol < 3; cornerCol++)
															{
																if (slotMob.afs == this.biu[gridY * 3 + cornerCol])
																{
																	break;
																}
															}
															if (cornerCol == 3)
															{
																continue;
															}
														}
														if (removing)
														{
															cell.bdz.bun.Remove(slotMob);
															slotMob.Uninit();
														}
														else if (overSlot)
														{
															if (this.bnu.Length > 0)
															{
																this.bnu += " + ";
															}
															this.bnu += slotMob;
															if (copying)
															{
																this.SetAssetSelectionNum(-1, slotMob.brb.bsp, CEnv.p.f);
																this.t = ((CEntity)slotMob).B;
															}
															this.bnu += " / " + CMenuSys.GetText("XP", true, 0) + ": " + slotMob.GetXp();
														}
														else
														{
															GUI.color = ((object)slotMob.brb == (object)mobDesc) ? Color.red : CGui.att;
														}
													}
													GUI.DrawTexture(CGui.AutoGet(slotRect), texture);
												}
											}
										}
										if (cellRect.Contains(CGui.aur))
										{
											if (cell.bdz != null)
											{
												int totalXp = 0;
												// The tip lists the mobs joined by " + ", with a
												// line break before the third one; for example, "A +
												// B\n + C". It then adds the behaviour text, a path
												// name when the behaviour is e.B, the two roam
												// values, total XP outside group mode, the fall
												// flag, and each non-null link in bvc using text id
												// 102 + index.
												if (!groupMode)
												{
													int mobCount = 0;
													foreach (CMob tipMob in cell.bdz.bun)
													{
														if (mobCount > 0)
														{
															if (mobCount == 2)
															{
																this.bnu += "\n";
															}
															this.bnu += " + ";
														}
														mobCount++;
														this.bnu += tipMob;
														totalXp += tipMob.GetXp();
													}
												}
												this.bnu += "\n" + CMenuSys.GetText(MobTextIds[(int)cell.bdz.bup], 0);
												if (cell.bdz.bup == CMobGroup.e.B)
												{
													this.bnu += " -> " + GetPathName(cell.bdz.bvd);
												}
												this.bnu += "\n" + CMenuSys.GetText(global::c.b.bV, 0) + ": " + this.GetRoamDistValue(cell.bdz.b, false);
												this.bnu += "\n" + CMenuSys.GetText(global::c.b.bv, 0) + ": " + this.GetRoamDistValue(cell.bdz.C, true);
												if (!groupMode)
												{
													this.bnu += "\n" + CMenuSys.GetText("XP", true, 0) + ": " + totalXp;
												}
												if (cell.bdz.Is(CGroup.L.C))
												{
													this.bnu += "\n" + CMenuSys.GetText(global::c.b.bW, 0);
												}
												for (int linkIndex = 0; linkIndex < cell.bdz.bvc.Length; linkIndex++)
												{
													if (cell.bdz.bvc[linkIndex] != null)
													{
														this.bnu += "\n" + CMenuSys.GetText((global::c.b)(102 + linkIndex), 0) + " -> " + cell.bdz.bvc[linkIndex].GetOtherLevelTip(this.C, false);
													}
												}
												// Copying through slot 4 reads the group back into
												// the editor fields. The first mob's asset and
												// level, and the mob count, are copied only outside
												// group mode. The behaviour is always copied, along
												// with its path (for e.B) or its two roam values
												// (for e.a). Copying an empty cell resets the fields
												// to no asset, level 1, behaviour A and roam values
												// -2.
												if (this.CopySetting() && this.Assign(row, col, 4, true))
												{
													if (!groupMode && cell.bdz.bun.A != null)
													{
														CMob firstMob = cell.bdz.bun.A as CMob;
														this.SetAssetSelectionNum(-1, firstMob.brb.bsp, CEnv.p.f);
														this.t = ((CEntity)firstMob).B;
														this.blc = (CMapEditor.V)cell.bdz.bun.acv;
													}
													this.blf = cell.bdz.bup;
													if (this.blf == CMobGroup.e.B)
													{
														level.SelectPath(level.GetPathIndex(cell.bdz.bvd));
													}
													else if (this.blf == CMobGroup.e.a)
													{
														this.N = cell.bdz.b;
														this.n = cell.bdz.C;
													}
													this.MobCanFall = cell.bdz.Is(CGroup.L.C);
												}
											}
											else if (this.CopySetting() && this.Assign(row, col, 4, true))
											{
												this.SetAssetSelectionNum(-1, -1, CEnv.p.f);
												this.t = 1;
												this.blf = CMobGroup.e.A;
												this.n = -2;
												this.N = -2;
											}
											this.CountXpInCell(cell, this.m_MobLevel, false);
										}
									}
								}
								else if (env == CEnv.p.E)
								{
									// Items or loot. In LootMode, only cells with a mob group are
									// handled, using nine corner slots; a slot is shown only when
									// a mob stands on that corner. Otherwise there are eight item
									// slots.
									if (CLevel.Valid(cell) && (!this.LootMode || cell.bdz != null))
									{
										int slotCount = this.LootMode ? 9 : 8;
										int mobsInCorner = 0;
										int lootMobs = 0;
										CMob firstCornerMob = null;
										CMob firstLootMob = null;
										for (int slot = 0; slot < slotCount; slot++)
										{
											global::b.W itemCorner = (global::b.W)slot;
											Rect itemRect;
											if (this.LootMode)
											{
												mobsInCorner = 0;
												firstCornerMob = null;
												lootMobs = 0;
												firstLootMob = null;
												foreach (CMob cornerMob in cell.bdz.bun)
												{
													if (cornerMob.afs == itemCorner)
													{
														mobsInCorner++;
														if (firstCornerMob == null)
														{
															firstCornerMob = cornerMob;
														}
														if (cornerMob.HasLoot())
														{
															lootMobs++;
															if (firstLootMob == null)
															{
																firstLootMob = cornerMob;
															}
														}
													}
												}
												if (mobsInCorner == 0)
												{
													continue;
												}
												itemRect = this.ScaleRectForCorner(cellRect, itemCorner);
											}
											else
											{
												// Even item slots sit on wall slot >> 1; for
												// example, slot 2 belongs to wall 1. Such a slot is
												// shown for a wall of type D, for a holder whose
												// trigger IsHoldable accepts, or when an item
												// already lies on that corner. Odd slots are always
												// shown.
												if ((slot & 1) == 0 && cell.bdn[slot >> 1].GetType() != CLevel.e.F.D)
												{
													if (!cell.bdn[slot >> 1].IsHolder() || !this.IsHoldable(cell.bdn[slot >> 1].baz))
													{
														if (cell.bdp == null)
														{
															continue;
														}
														CItem cornerItem = cell.bdp.A as CItem;
														while (cornerItem != null)
														{
															if (cornerItem.afs == itemCorner)
															{
																break;
															}
															cornerItem = ((CChainElement)cornerItem).a as CItem;
														}
														if (cornerItem == null)
														{
															continue;
														}
													}
												}
												itemRect = this.ScaleRectForItem(cellRect, itemCorner);
											}
											if (itemRect.Contains(CGui.aur))
											{
												if (this.Assign(row, col, (int)itemCorner, true))
												{
													if (!this.CopySetting())
													{
														// With an asset selected, a click adds. In LootMode
														// the loot goes to the single mob on the corner,
														// whose brm list is created on demand; with several
														// mobs, bkc becomes X.d instead. Outside LootMode,
														// the item is added to the cell with index j - 1.
														if (this.j > 0)
														{
															this.AddUndo(level, row, col, cell);
															if (this.LootMode)
															{
																if (mobsInCorner == 1)
																{
																	if (firstCornerMob.brm == null)
																	{
																		firstCornerMob.brm = new CChainList();
																	}
																	firstCornerMob.brm.Add(new CLoot(CGame.ajd.arf[(int)this.m_ItemType][this.j - 1], this.m_ItemLevel, this.bly, this.GetItemSubId()));
																}
																else
																{
																	this.bkc = CMapEditor.X.d;
																}
															}
															else
															{
																level.AddItem(row, col, itemCorner, this.m_ItemType, this.j - 1, this.m_ItemLevel, this.bly, this.GetItemSubId());
															}
														}
														else if (this.LootMode)
														{
															if (lootMobs == 1)
															{
																this.AddUndo(level, row, col, cell);
																if (firstLootMob.brm != null)
																{
																	if (firstLootMob.brm.acv > 1)
																	{
																		this.bkc = CMapEditor.X.D;
																		this.bkv = firstLootMob;
																	}
																	else if (firstLootMob.brm.acv == 1)
																	{
																		firstLootMob.brm.Remove(firstLootMob.brm.A);
																	}
																}
															}
															else if (lootMobs > 1)
															{
																this.AddUndo(level, row, col, cell);
																this.bkc = CMapEditor.X.E;
															}
														}
														else if (cell.bdp != null)
														{
															CItem foundItem = null;
															foreach (CItem item in cell.bdp)
															{
																if (item.afs == itemCorner)
																{
																	if (foundItem != null)
																	{
																		this.AddUndo(level, row, col, cell);
																		this.bkc = CMapEditor.X.c;
																		foundItem = null;
																		break;
																	}
																	foundItem = item;
																}
															}
															if (foundItem != null)
															{
																this.AddUndo(level, row, col, cell);
																cell.DeleteItem(foundItem);
															}
														}
														if (this.m_ItemType == CItemDesc.Z.d)
														{
															this.FindAllTargetedRandom(true);
														}
													}
													else if (this.LootMode)
													{
														// Copying reads the first loot entry of the first
														// mob on the corner, or the first item on the
														// corner. Type Z.d stores its sub id in
														// NextBrushSubType and other types store it in blr.
														// The selected asset is then found by a reference
														// search through the descriptor array for that type.
														if (firstCornerMob != null && firstCornerMob.HasLoot())
														{
															CLoot loot = firstCornerMob.brm.A as CLoot;
															this.t = (int)loot.A.axt;
															this.blc = (CMapEditor.V)loot.Level;
															if (loot.A.axt == CItemDesc.Z.d)
															{
																this.NextBrushSubType = (CMapEditor.v)loot.SubId;
															}
															else
															{
																this.blr = loot.SubId;
															}
															this.bly = loot.Quality;
															this.NextSlotIndex = SlotIndex[(int)loot.A.ayn];
															for (int lootIndex = 0; lootIndex < CGame.ajd.arf[(int)loot.A.axt].Length; lootIndex++)
															{
																if ((object)CGame.ajd.arf[(int)loot.A.axt][lootIndex] == (object)loot.A)
																{
																	this.SelectedAssets[(int)this.biv][this.t] = lootIndex + 1;
																	break;
																}
															}
														}
													}
													else if (cell.bdp != null && cell.bdp.A != null)
													{
														foreach (CItem copyItem in cell.bdp)
														{
															if (copyItem.afs == itemCorner)
															{
																this.t = (int)copyItem.axi.axt;
																this.blc = (CMapEditor.V)copyItem.B;
																if (copyItem.axi.axt == CItemDesc.Z.d)
																{
																	this.NextBrushSubType = (CMapEditor.v)copyItem.GetExtendedSubId();
																}
																else
																{
																	this.blr = copyItem.GetExtendedSubId();
																}
																this.bly = copyItem.axj;
																this.NextSlotIndex = SlotIndex[(int)copyItem.axi.ayn];
																for (int itemIndex = 0; itemIndex < CGame.ajd.arf[(int)copyItem.axi.axt].Length; itemIndex++)
																{
																	if ((object)CGame.ajd.arf[(int)copyItem.axi.axt][itemIndex] == (object)copyItem.axi)
																	{
																		this.SelectedAssets[(int)this.biv][this.t] = itemIndex + 1;
																		break;
																	}
																}
																break;
															}
														}
													}
												}
												GUI.color = Color.yellow;
												if (this.LootMode)
												{
													foreach (CMob cornerTipMob in cell.bdz.bun)
													{
														if (cornerTipMob.afs == itemCorner)
														{
															if (this.bnu.Length > 0)
															{
																this.bnu += "\n";
															}
															this.bnu += "-> " + cornerTipMob;
															if (cornerTipMob.HasLoot())
															{
																foreach (CLoot mobLoot in cornerTipMob.brm)
																{
																	this.bnu += "\n";
																	this.bnu += mobLoot;
																}
															}
															else
															{
																this.bnu += "\n--";
															}
														}
													}
												}
												else if (cell.bdp != null)
												{
													foreach (CItem tipItem in cell.bdp)
													{
														if (tipItem.afs == itemCorner)
														{
															if (this.bnu.Length > 0)
															{
																this.bnu += "\n";
															}
															this.bnu += tipItem;
														}
													}
												}
											}
											else
											{
												// A slot that is not hovered is blue when it holds
												// loot or items, magenta when one of them has the
												// selected item type m_ItemType, and red when one is
												// exactly the selected descriptor. For type Z.d
												// items, red also needs the level unpacked from the
												// sub id to equal blt. Finding red stops the search.
												bool hasLoot = false;
												if (this.LootMode)
												{
													foreach (CMob lootMob in cell.bdz.bun)
													{
														if (lootMob.afs == itemCorner && lootMob.HasLoot())
														{
															bool matched = false;
															if (!hasLoot)
															{
																GUI.color = Color.blue;
															}
															hasLoot = true;
															foreach (CLoot mobLootEntry in lootMob.brm)
															{
																if (this.j > 0 && (object)mobLootEntry.A == (object)CGame.ajd.arf[(int)this.m_ItemType][this.j - 1])
																{
																	GUI.color = Color.red;
																	matched = true;
																	break;
																}
																if (mobLootEntry.A.axt == this.m_ItemType)
																{
																	GUI.color = Color.magenta;
																}
															}
															if (matched)
															{
																break;
															}
														}
													}
												}
												else if (cell.bdp != null && cell.bdp.acv > 0)
												{
													foreach (CItem holderItem in cell.bdp)
													{
														if (holderItem.afs == itemCorner)
														{
															if (!hasLoot)
															{
																GUI.color = Color.blue;
															}
															hasLoot = true;
															if (this.j > 0 && (object)holderItem.axi == (object)CGame.ajd.arf[(int)this.m_ItemType][this.j - 1])
															{
																if (holderItem.axi.axt != CItemDesc.Z.d)
																{
																	GUI.color = Color.red;
																	break;
																}
																int randomLevel;
																global::b.c randomKind;
																UnpackRandomSubId(holderItem.GetExtendedSubId(), out randomLevel, out randomKind);
																if (randomLevel == this.blt)
																{
																	GUI.color = Color.red;
																	break;
																}
															}
															if (holderItem.axi.axt == this.m_ItemType)
															{
																GUI.color = Color.magenta;
															}
														}
													}
												}
												if (!hasLoot)
												{
													GUI.color = ((col + row & 1) != 0) ? lightColor : darkColor;
												}
											}
											GUI.DrawTexture(CGui.AutoGet(itemRect), texture);
										}
									}
								}
								else
								{
									// Remaining environments work on the whole cell through slot
									// 4. The cell is read again after Assign, in case that call
									// changed it.
									bool drawFloor = true;
									bool drawSmall = false;
									if (cellRect.Contains(CGui.aur))
									{
										if (this.Assign(row, col, 4, true))
										{
											CEnv.p editEnv = this.biv;
											CEnv.p savedEnv = this.biv;
											cell = level.azb[row * level.ayw + col];
											if (this.CopySetting())
											{
												if (CLevel.Valid(cell))
												{
													// In copy mode, environment 0 copies the bdm asset
													// with bdt and bdv into bmv and bms, and other
													// environments copy the a asset with bdu and bdw
													// into bmx and bmt. An invalid cell gives the
													// defaults 0 or 3, direction C and selection -1.
													if (editEnv == 0)
													{
														this.SetAssetSelectionNum(cell.bdm.A, cell.bdm.bat, CEnv.p.f);
														this.bmv = cell.bdt;
														this.bms = cell.bdv;
													}
													else
													{
														this.SetAssetSelectionNum(cell.a.A, cell.a.bat, CEnv.p.f);
														this.bmx = cell.bdu;
														this.bmt = cell.bdw;
													}
												}
												else
												{
													this.SetAssetSelectionNum(0, -1, CEnv.p.f);
													if (editEnv == 0)
													{
														this.bmv = 0f;
														this.bms = global::b.v.C;
													}
													else
													{
														this.bmx = 3f;
														this.bmt = global::b.v.C;
													}
												}
											}
											else
											{
												// biv is switched to A for the SetCell call when the
												// cell is invalid, when its bdm asset has a null
												// bau, or when CInput.c holds, and it is restored
												// afterwards. The switch still checks the original
												// environment, so only A and a reach SetCell. A cell
												// that triggers after the edit opens switch-target
												// mode.
												if (!CLevel.Valid(cell) || cell.bdm.bau == null || CInput.c)
												{
													this.biv = CEnv.p.A;
												}
												switch (editEnv)
												{
												case CEnv.p.A:
												case CEnv.p.a:
													level.SetCell(row, col, this.biv, this.bjo.age, this.GetSelectedAssetNum(CInput.c), 0, global::b.Y.a);
													cell = level.azb[row * level.ayw + col];
													if (CLevel.Valid(cell) && cell.Triggering())
													{
														this.SetOverMode(CMapEditor.w.a, cell, row, col, 4, false, -1);
													}
													break;
												}
												this.biv = savedEnv;
											}
										}
										if (CLevel.Valid(cell))
										{
											this.bnu += this.GetCellTip(cell, level);
										}
										else if (compareLevel != null)
										{
											// When the hovered cell is empty and another level is
											// being compared, bnu is cleared and replaced by the
											// compared cell's local height plus its bdu. For
											// example, 2 + 3 is shown as "2 + 3\n= 5" with the
											// unit text.
											CLevel.m compareCell = level.GetCell(compareLevel, row, col);
											if (CLevel.Valid(compareCell))
											{
												float localHeight = level.GetLocalHeight(compareCell.bdt, compareLevel);
												this.bnu.Length = 0;
												this.bnu += CMenuSys.GetText(global::c.b.aC, 0) + "\n" + localHeight + " + " + compareCell.bdu + "\n= " + (localHeight + compareCell.bdu).ToString() + CMenuSys.GetText(global::c.b.av, 0);
											}
										}
										GUI.color = Color.yellow;
									}
									else if (CLevel.Valid(cell))
									{
										// A valid cell that is not hovered is drawn only when it
										// has bdr. The fill is a small blue centre square when
										// bdq.bbd.A is 0, and the full cell in CGui.att when it is
										// linked by SwitchTargetToLastAssigned; otherwise nothing
										// is drawn.
										if (cell.bdr != null)
										{
											if (cell.bdq != null && cell.bdq.bbd != null && cell.bdq.bbd.A == 0)
											{
												drawSmall = true;
												GUI.color = Color.blue;
											}
											else if (this.SwitchTargetToLastAssigned(cell.bdr))
											{
												GUI.color = CGui.att;
											}
											else
											{
												drawFloor = false;
											}
										}
										else
										{
											drawFloor = false;
										}
									}
									else
									{
										GUI.color = ((col + row & 1) != 0) ? lightColor : darkColor;
									}
									if (drawFloor)
									{
										GUI.DrawTexture(CGui.AutoGet(drawSmall ? this.ScaleRectForWall(cellRect, global::b.v.C, 0.3f) : cellRect), texture);
									}
								}
							}
						}
					}
					col++;
					cellRect.x += this.bjq;
				}
			}
			row++;
			cellRect.y -= this.bjr;
		}
		// The path overlay is drawn after the grid so that it lies on top. Only steps on level C
		// and inside the drawn rows and columns are shown, and the rectangle is rebuilt with the
		// same formula the grid loop uses. For example, stepRow = d + 2 gives y = 768 - 3 * bjr.
		if (this.bkc == CMapEditor.X.F || this.bkc == CMapEditor.X.f)
		{
			if (level.azk != null)
			{
				bool firstStep = true;
				Vector2 previousCenter = new Vector2();
				int stepIndex = 0;
				foreach (CPath.Z pathStep in level.azk.bxe)
				{
					// stepIndex counts every step on any level, starting at 1, so a step's number
					// in the tip is its position in the whole path.
					stepIndex++;
					if (pathStep.bej == this.C)
					{
						int stepRow = pathStep.a - level.ayz;
						int stepCol = pathStep.B - level.d;
						if (stepRow >= this.d && stepRow <= this.H && stepCol >= this.E && stepCol <= this.h)
						{
							cellRect.x = CGui.aun + this.bjq * (stepCol - this.E);
							cellRect.y = 768f - this.bjr - this.bjr * (stepRow - this.d);
							Vector2 center = CGui.AutoGet(cellRect.center);
							// In mode X.f, the step matching bkt is left undrawn. The others are
							// filled cyan for the first drawn step, black for the last step of the
							// list and blue in between, with a black direction marker on top.
							if (this.bkt == null || !this.bkt.Match((CLocation)pathStep, false) || this.bkc != CMapEditor.X.f)
							{
								GUI.color = firstStep ? Color.cyan : ((((CChainElement)pathStep).a == null) ? Color.black : Color.blue);
								GUI.DrawTexture(CGui.AutoGet(cellRect), texture);
								GUI.color = Color.black;
								Rect stepDirRect = this.ScaleRectForWall(cellRect, pathStep.bek, 0.3f);
								GUI.DrawTexture(CGui.AutoGet(stepDirRect), texture);
							}
							// previousCenter changes only for drawn steps, so each red line joins
							// two consecutive visible steps even when hidden steps lie between
							// them.
							if (firstStep)
							{
								firstStep = false;
							}
							else
							{
								CGui.DrawLine(previousCenter, center, Color.red, 2f);
							}
							previousCenter = center;
							if (mouseRow == stepRow && mouseCol == stepCol)
							{
								if (this.bnu.Length > 0)
								{
									this.bnu += "\n";
								}
								this.bnu += pathStep.ToString(stepIndex);
								// When CInput.c holds, the hovered step is deleted. S is clamped
								// to the new count, and bkt is moved to the step now at S, or to
								// null when S is at the end.
								if (CInput.c)
								{
									level.azk.bxe.Remove(pathStep);
									this.BuildPathLocName(level);
									this.S = Mathf.Min(this.S, level.azk.bxe.acv);
									this.bkt = (this.S == level.azk.bxe.acv) ? null : (level.azk.bxe.Get(this.S) as CPath.Z);
								}
							}
						}
					}
				}
			}
		}
		else if (env == CEnv.p.e)
		{
			// In env e with cell-edit mode 0, the selected cells of level C are redrawn in a red
			// checkerboard. Rows and columns below 0 are excluded by the lower bounds.
			if (this.m_CellEditMode == 0)
			{
				lightColor = CGui.GetColor(1f, 0.4f, 0.4f, 1f);
				darkColor = CGui.GetColor(0.7f, 0.2f, 0.2f, 1f);
				int minRow = Mathf.Max(0, this.d);
				int minCol = Mathf.Max(0, this.E);
				for (int selIndex = 0; selIndex < this.bme.Length; selIndex++)
				{
					if (this.bme[selIndex].boh.bej == this.C)
					{
						int selRow = this.bme[selIndex].boh.a - level.ayz;
						int selCol = this.bme[selIndex].boh.B - level.d;
						if (selRow >= minRow && selRow <= this.H && selCol >= minCol && selCol <= this.h)
						{
							cellRect.x = CGui.aun + this.bjq * (selCol - this.E);
							cellRect.y = 768f - this.bjr - this.bjr * (selRow - this.d);
							GUI.color = ((selCol + selRow & 1) != 0) ? lightColor : darkColor;
							GUI.DrawTexture(CGui.AutoGet(cellRect), texture);
						}
					}
				}
			}
			else if (this.bmj)
			{
				lightColor = CGui.GetColor(1f, 1f, 0.4f, 1f);
				darkColor = CGui.GetColor(0.7f, 0.7f, 0.2f, 1f);
				// The paste preview is shifted so that the point at level row aB and column ab
				// lands under the pointer. For example, aB = 10 with the pointer at level row 14
				// gives a shift of 4, and a selected cell at row 12 previews at row 16.
				int rowShift = mouseRow + level.ayz - this.aB;
				int colShift = mouseCol + level.d - this.ab;
				int minPasteRow = Mathf.Max(0, this.d);
				int minPasteCol = Mathf.Max(0, this.E);
				CLocation pasteLoc = null;
				bool pasting = false;
				// A paste is committed on CInput.awi when the press started outside Panel.
				// CMapEditor.x.A is set to Y.a until the paste ends. When bml is set, t is reset
				// to 0.
				if (CInput.awi && !Panel.Contains(CGui.aus))
				{
					pasting = true;
					pasteLoc = new CLocation();
					pasteLoc.bej = this.C;
					CMapEditor.x.A = CMapEditor.x.Y.a;
					if (this.bml)
					{
						this.t = 0;
					}
					// The frame counter m_Frame is incremented once per paste so that the source and
					// destination cells can be stamped with the same mark.
					bhu.m_Frame++;
				}
				// Only cells that land inside the drawn area are pasted. Each one gets an undo
				// entry before its contents are replaced and is marked m_InPasteZone. When bml is
				// set, the entry's bog.bea is stamped with the frame so it can be found again
				// below.
				for (int pasteIndex = 0; pasteIndex < this.bme.Length; pasteIndex++)
				{
					if (this.bme[pasteIndex].Selected())
					{
						int pasteRow = this.bme[pasteIndex].boh.a + rowShift - level.ayz;
						int pasteCol = this.bme[pasteIndex].boh.B + colShift - level.d;
						if (pasteRow >= minPasteRow && pasteRow <= this.H && pasteCol >= minPasteCol && pasteCol <= this.h)
						{
							cellRect.x = CGui.aun + this.bjq * (pasteCol - this.E);
							cellRect.y = 768f - this.bjr - this.bjr * (pasteRow - this.d);
							GUI.color = ((pasteCol + pasteRow & 1) != 0) ? lightColor : darkColor;
							GUI.DrawTexture(CGui.AutoGet(cellRect), texture);
							if (pasting)
							{
								pasteLoc.a = pasteRow + level.ayz;
								pasteLoc.B = pasteCol + level.d;
								this.AddUndo(level, pasteRow, pasteCol, bhu.GetCell(pasteLoc));
								this.bme[pasteIndex].Paste(pasteLoc, true, pasting);
								CLevel.m pastedCell = bhu.GetCell(pasteLoc);
								if (pastedCell != null)
								{
									pastedCell.m_InPasteZone = true;
								}
								if (this.bml)
								{
									this.bme[pasteIndex].bog.bea = bhu.m_Frame;
								}
							}
						}
					}
				}
				if (pasting)
				{
					// The source cells are stamped with the same frame value, and then ZoneMoved
					// receives the old anchor (aD, aB, ab) and the pointer location together with
					// bmk.
					for (int sourceIndex = 0; sourceIndex < this.bme.Length; sourceIndex++)
					{
						if (this.bme[sourceIndex].Selected())
						{
							CLevel.m sourceCell = bhu.GetCell(this.bme[sourceIndex].boh);
							if (sourceCell != null)
							{
								sourceCell.bea = bhu.m_Frame;
							}
						}
					}
					pasteLoc.a = mouseRow + level.ayz;
					pasteLoc.B = mouseCol + level.d;
					bhu.ZoneMoved(new CLocation(this.aD, this.aB, this.ab, global::b.v.C, false), pasteLoc, this.bmk);
					// When bml is set, entries stamped this frame are reselected at their shifted
					// position, entries that were outside the view are unselected, and the preview
					// ends. The wall, prop, corner and item finalize calls then run once for the
					// whole paste, not once per cell.
					if (this.bml)
					{
						for (int movedIndex = 0; movedIndex < this.bme.Length; movedIndex++)
						{
							if (this.bme[movedIndex].Selected())
							{
								if (this.bme[movedIndex].bog.bea == bhu.m_Frame)
								{
									int newRow = this.bme[movedIndex].boh.a + rowShift;
									int newCol = this.bme[movedIndex].boh.B + colShift;
									this.bme[movedIndex].Select(this.C, newRow, newCol);
								}
								else
								{
									this.bme[movedIndex].Unselect();
								}
							}
						}
						this.bmj = false;
					}
					this.bmk = false;
					CMapEditor.x.A = CMapEditor.x.Y.A;
					level.FinalizeWalls();
					level.FinalizeProps();
					level.FinalizeCorners();
					level.FinalizeItems(true);
				}
			}
			// The selection mode is chosen when a drag starts: Alt unselects, Shift adds to the
			// selection, and no modifier clears the selection first. The cell loop reads this mode
			// while painting the drag.
			if (CInput.awi && dragging)
			{
				if (CGui.AltDown())
				{
					this.bmm = CMapEditor.y.B;
				}
				else if (CGui.ShiftDown())
				{
					this.bmm = CMapEditor.y.a;
				}
				else
				{
					this.bmm = CMapEditor.y.A;
					this.UnselectAllCell();
				}
			}
			if (dragging)
			{
				GUI.color = Color.white;
				GUI.Box(CGui.AutoGet(dragRect), string.Empty, CGui.ath);
			}
		}
		// Without a hovered cell, orbiting starts on the centre of the drawn area. + binds before
		// >>, so this is the average; for example, d = -1 and H = 20 give 19 >> 1 = 9.
		if (GoOrbiting && !CGui.atf.acd && !Panel.Contains(CGui.aur))
		{
			this.StartOrbiting(this.d + this.H >> 1, this.E + this.h >> 1);
		}
		// The font size is set to 0 once drawing is finished, after the 0.5 * bjr size used by the
		// headers.
		CGui.SetFontSize(0f, global::b.p.b);
	}
}
