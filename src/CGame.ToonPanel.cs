/*
 * Draws a party panel of toon portraits with health and mana bars, combo pips, effect icons, cast
 * progress and a row of ability or item slots, and handles clicks, key presses and drags on them.
 * GuiToon loops over this.ako.bvt, lays each entry out by index, draws its overlays and then calls
 * GuiAbility for that toon's slot row. The toon under the mouse ends up in ceoOther, which drives
 * mob highlight colours after the loop and is kept in amo for the next frame. Drag-to-swap state
 * in aoy and the targeting state set by SetGuiTargeter persist across frames and gate input here.
 * GuiCrash separately draws an icon with per-loop run counts for about 30 seconds.
 */
using UnityEngine;

internal partial class CGame : MonoBehaviour
{
	/// <summary>
	/// Pos and Scale set the relative GUI matrix; ArrowDrawn pushes every portrait 90 units further
	/// outward.
	/// </summary>
	private void GuiToon(Vector3 Pos, float Scale, bool ArrowDrawn)
	{
		CGui.SetRelativeGuiMatrix(Pos, Scale);
		CToon ceoOther = null;
		CDot dot = null;
		// Saved so each rotation applied for the cast indicator can be undone before the next
		// draw.
		Matrix4x4 matrix = GUI.matrix;
		// rect.y is never reset inside the loop, so only index 2 moves it down a row and later
		// entries keep that y. Without arrows the portraits land at x -60, 0, -120 and 60 for
		// indexes 0 to 3, with zone.x at -120, 0, -120 and 0.
		Rect rect = new Rect(0f, -120f, 60f, 60f);
		Rect zone = new Rect(0f, 0f, 120f, 60f);
		Rect bar = new Rect(0f, 0f, 60f, 15f);
		Rect dotRect = new Rect(0f, 0f, 30f, 30f);
		Rect texRect = new Rect(0f, 0f, 1f, 1f);
		Rect castRect = new Rect(0f, 0f, 15f, 48f);
		Rect tickRect = new Rect(0f, 0f, 21f, 21f);
		for (int i = 0; i < this.ako.bvt.Length; i++)
		{
			CToon ceo = this.ako.bvt[i];
			CDot lastDot = ceo.cjm.GetLast() as CDot;
			bool clicked = false;
			rect.x = ((!ArrowDrawn) ? 0f : 90f);
			if ((i & 1) == 0)
			{
				rect.x = -120f - rect.x;
			}
			bool barsOnLeft = i == 0 || i == 3;
			if (i == 2)
			{
				rect.y += 60f;
			}
			zone.x = rect.x;
			if (barsOnLeft)
			{
				rect.x += rect.width;
			}
			zone.y = rect.y;
			// Registers the mouse on the GUI and records this toon as the hovered one.
			if (zone.Contains(CGui.avj))
			{
				CGui.MouseIsOnGui(null);
				ceoOther = ceo;
			}
			ceo.civ = rect;
			bool mouseInZone = zone.Contains(CGui.avj);
			bool pressedInZone = zone.Contains(CGui.avi);
			bool mouseInPortrait = rect.Contains(CGui.avj);
			// Begins a drag of this toon when CInput.B is true, no drag is active, and the press
			// started inside the zone but the mouse has since left it.
			if (CInput.B && this.aoy == null && pressedInZone && !mouseInZone)
			{
				this.aoy = ceo;
			}
			// Previews a swap: the dragged toon's own slot shows the portrait of the toon hovered
			// last frame, and a hovered zone shows the dragged toon's portrait; otherwise the
			// toon's own cju is used.
			Texture2D portrait = ((this.aoy != ceo || !(this.amo != null)) ? ((!(this.aoy != null) || !mouseInZone) ? ceo.cju : this.aoy.cju) : this.amo.cju);
			if (portrait != null)
			{
				Graphics.DrawTexture(CGui.AutoGetLocal(rect), portrait, CGui.aub);
			}
			if (mouseInZone && !this.GuiTargeting())
			{
				if (!ceo.IsDead())
				{
					CGui.DrawTexture(rect, CGui.q.p, CGui.r.A);
					// With CInput.b, cid is toggled, but it is cleared only while GetNbSelected()
					// returns more than 1.
					if (CInput.b)
					{
						if (ceo.cid)
						{
							if (this.ako.GetNbSelected() > 1)
							{
								ceo.cid = false;
							}
						}
						else
						{
							ceo.cid = true;
						}
					}
					else if (CInput.a)
					{
						// Held until after the talent badge check, which can cancel it.
						clicked = true;
					}
				}
				else if (CInput.a)
				{
					this.anv = ceo;
				}
			}
			else if (ceo.cig.Count > 0 || (ceo.cif != null && ceo.cif.GetRelativeThreat(ceo) > 0.9f))
			{
				GUI.color = ((ceo.cig.Count <= 0) ? CGui.att : Color.red);
				CGui.DrawTexture(rect, CGui.q.p, CGui.r.A);
				GUI.color = Color.white;
			}
			// The cix > 0 check keeps the division valid. Example: cix 2 with 0.5 left before ciz
			// gives 360 * 0.75 = 270 degrees.
			if (ceo.abt != CAncestor.t.A && ceo.cix > 0f)
			{
				float angle = 360f * (1f - (float)(ceo.ciz - this.ale) / ceo.cix);
				castRect.x = rect.x + (rect.width - castRect.width) * 0.5f;
				castRect.y = rect.y + (rect.height - castRect.height) * 0.5f;
				CGui.RotateAroundPivot(angle, rect.center);
				CGui.DrawTexture(castRect, CGui.q.r, CGui.r.A);
				GUI.matrix = matrix;
				// After abr, a tick marker shrinks through the current tick. For a zs ability with
				// cix 3, yp 0 and 3 dot ticks, tick is 1; if GetChannelTick returns 1.4 it floors
				// to 1, so tickStart = abr + 1.
				if (this.ale > ceo.abr)
				{
					CAbilityDesc ability = ceo.cii[(int)ceo.abt].A;
					double tickStart;
					float tick;
					if (ability.zs)
					{
						tick = ceo.cix * (1f - ability.yp) / ability.GetNbDotTick(ceo, null);
						tickStart = ceo.abr + Mathf.FloorToInt((float)ceo.GetChannelTick(ability, this.ale)) * tick;
					}
					else
					{
						tickStart = ceo.abr;
						tick = (float)(ceo.ciz - tickStart);
					}
					angle = 360f * (1f - (float)(ceo.ciz - tickStart) / ceo.cix);
					// tick becomes the elapsed fraction of the current tick; the marker width
					// follows cos(fraction * pi / 2), so 0 gives 21, 0.5 about 14.8 and 1 gives 0,
					// while alpha falls from 1 to 0.5.
					tick = (float)(this.ale - tickStart) / tick;
					tickRect.width = 21f * Mathf.Cos(tick * 3.14159274f * 0.5f);
					tickRect.height = tickRect.width;
					tickRect.x = rect.x + (rect.width - 21f) * 0.5f;
					tickRect.y = rect.y;
					CGui.RotateAroundPivot(angle, rect.center);
					GUI.color = CGui.GetColor(1f, 1f, 1f, 1f - 0.5f * tick);
					CGui.DrawTexture(tickRect, CGui.q.r, CGui.r.a);
					GUI.matrix = matrix;
					GUI.color = Color.white;
				}
			}
			Texture2D emptyBar = CGui.GetTexture(CGui.q.R, CGui.r.A);
			if (barsOnLeft)
			{
				bar.x = rect.x - 60f;
			}
			else
			{
				bar.x = rect.x + rect.width;
			}
			float barX = bar.x;
			bar.y = rect.y;
			// The fraction is also the UV width, so the fill is cropped, not stretched. Example:
			// 30 of 120 HP fills 15 units and the remaining 45 units draw emptyBar over UV 0.25 to
			// 1.
			texRect.width = Mathf.Max(0f, (float)ceo.abo) / (float)ceo.m_MaxHp;
			bar.width = 60f * texRect.width;
			GUI.DrawTextureWithTexCoords(CGui.AutoGetLocal(bar), CGui.GetTexture(CGui.q.Q, CGui.r.A), texRect);
			if (texRect.width < 1f)
			{
				bar.x += bar.width;
				bar.width = 60f - bar.width;
				texRect.x = texRect.width;
				texRect.width = 1f - texRect.width;
				GUI.DrawTextureWithTexCoords(CGui.AutoGetLocal(bar), emptyBar, texRect);
				// Restores the bar start and UV origin so the mana row starts at the same x.
				bar.x = barX;
				texRect.x = 0f;
			}
			bar.y += 15f;
			// With no mana pool the second row is drawn fully empty.
			if (ceo.m_MaxMana > 0)
			{
				texRect.width = (float)ceo.abp / (float)ceo.m_MaxMana;
				bar.width = 60f * texRect.width;
				GUI.DrawTextureWithTexCoords(CGui.AutoGetLocal(bar), CGui.GetTexture(CGui.q.q, CGui.r.A), texRect);
				if (texRect.width < 1f)
				{
					bar.x += bar.width;
					bar.width = 60f - bar.width;
					texRect.x = texRect.width;
					texRect.width = 1f - texRect.width;
					GUI.DrawTextureWithTexCoords(CGui.AutoGetLocal(bar), emptyBar, texRect);
					bar.x = barX;
					texRect.x = 0f;
				}
			}
			else
			{
				bar.width = 60f;
				CGui.DrawTexture(bar, emptyBar);
			}
			// Draws ceo.d pips over the mana row, spaced 60 / GetMaxCombo(). Example: max 5 gives
			// step 12 and size min(12, 15) = 12, centred 1.5 units down.
			if (ceo.d > 0)
			{
				Rect comboRect = bar;
				int maxCombo = ceo.GetMaxCombo();
				float comboStep = 60f / (float)maxCombo;
				float comboSize = Mathf.Min(comboStep, bar.height);
				comboRect.width = comboSize;
				comboRect.height = comboSize;
				comboRect.x += (comboStep - comboRect.width) * 0.5f;
				comboRect.y += (bar.height - comboRect.height) * 0.5f;
				Texture2D comboTex = CGui.GetTexture(CGui.q.q, CGui.r.a);
				for (int comboIndex = 0; comboIndex < ceo.d; comboIndex++)
				{
					CGui.DrawTexture(comboRect, comboTex);
					comboRect.x += comboStep;
				}
			}
			CGui.SetFontSize(14f, global::b.p.b);
			// The text spans the full 60 width; mana text sits on the second row, then bar.y moves
			// up 15 for the HP text.
			bar.width = 60f;
			bar.y -= 1f;
			if (ceo.m_MaxMana > 0)
			{
				CGui.Text(string.Concat(ceo.abp, "/", ceo.m_MaxMana), bar, true, CGui.S.A, CGui.S.A, null, 5f);
			}
			bar.y -= 15f;
			CGui.Text(string.Concat(ceo.abo, "/", ceo.m_MaxHp), bar, true, CGui.S.A, CGui.S.A, null, 5f);
			Texture2D stunTexture = null;
			bool tipShown = false;
			// Walks the whole dot chain from the last element through each CChainElement.A link.
			// Only the first maxDots are drawn: 8 for the toon hovered last frame, 2 otherwise.
			CDot curDot = lastDot;
			dotRect.x = bar.x;
			dotRect.y = (float)((double)rect.y + 30.0);
			int maxDots = ((this.amo != ceo) ? 2 : 8);
			int dotCount = 0;
			while (curDot != null)
			{
				dotCount++;
				// While ceo.Is(U.B), the first R.b dot with a non-null zn icon supplies
				// stunTexture; its tooltip is appended after a blank line to any pending CGui.auc
				// text, or set fresh.
				if (ceo.Is(CAncestor.U.B) && stunTexture == null && curDot.aeq.IsEffect(CAbilityDesc.R.b))
				{
					if (curDot.aeq.zn != null)
					{
						stunTexture = curDot.aeq.zn;
					}
					if (mouseInZone)
					{
						dot = curDot;
						if (mouseInPortrait && curDot.aeq.yx != null && !tipShown)
						{
							tipShown = true;
							string tip = CMenuSys.GetText("Tip" + curDot.aeq.yx, true, 0);
							if (CGui.auc != null)
							{
								CGui.auc = CGui.auc + "\n\n" + tip;
							}
							else
							{
								CGui.SetToolTip(tip, global::b.p.a, true, false);
							}
						}
					}
				}
				// After the fourth dot, x returns to bar.x and moves one row up, level with the
				// portrait top. In the right-hand layout, the second and third dots of each group
				// of four step leftward instead of rightward.
				if (dotCount <= maxDots)
				{
					if (this.GuiDot(curDot, ref dotRect))
					{
						tipShown = true;
					}
					if (dotCount == 4)
					{
						dotRect.x = bar.x;
						dotRect.y -= dotRect.height;
					}
					else if ((dotCount & 3) >= 2 && !barsOnLeft)
					{
						if ((dotCount & 3) == 2)
						{
							dotRect.x -= dotRect.width * 2f;
						}
						else
						{
							dotRect.x -= dotRect.width;
						}
					}
					else
					{
						dotRect.x += dotRect.width;
					}
				}
				curDot = ((CChainElement)curDot).A as CDot;
			}
			// A toon that is Is(U.B) with no dot icon still gets the generic q.S overlay.
			if (stunTexture == null && ceo.Is(CAncestor.U.B))
			{
				stunTexture = CGui.GetTexture(CGui.q.S, CGui.r.A);
			}
			if (stunTexture != null)
			{
				if (mouseInPortrait && !tipShown)
				{
					string stunTip = CMenuSys.GetText("TipStun", true, 0);
					if (CGui.auc != null)
					{
						CGui.auc = CGui.auc + "\n\n" + stunTip;
					}
					else
					{
						CGui.SetToolTip(stunTip, global::b.p.a, true, false);
					}
				}
				CGui.DrawTexture(rect, stunTexture);
			}
			else if (ceo.cif == null && (this.ako.AttackStopVisible || this.ako.Fighting) && !ceo.IsDead())
			{
				Rect idleRect = rect;
				idleRect.width *= 0.5f;
				idleRect.height *= 0.5f;
				CGui.DrawTexture(idleRect, CGui.GetTexture(CGui.q.t, CGui.r.A));
				if (CGui.IsMouseIn(idleRect))
				{
					CGui.SetToolTip(CMenuSys.GetText("NotFighting", true, 0), global::b.p.a, true, false);
				}
			}
			if (this.ale < ceo.cjb)
			{
				// Alpha is min(1, cjb - ale), so the overlay stays opaque until its last second;
				// 0.4 left gives alpha 0.4.
				GUI.color = CGui.GetColor(1f, 1f, 1f, Mathf.Min(1f, (float)(ceo.cjb - this.ale)));
				CGui.DrawTexture(rect, CGui.GetTexture(CGui.q.s, CGui.r.A));
				GUI.color = Color.white;
				if (mouseInPortrait)
				{
					string interruptTip = CToo.BreakLine(string.Format(CMenuSys.GetText("TipInterrupted", true, 0), ceo.cjc.GetName()), 40, null);
					if (CGui.auc != null)
					{
						CGui.auc = CGui.auc + "\n\n" + interruptTip;
					}
					else
					{
						CGui.SetToolTip(interruptTip, global::b.p.a, true, false);
					}
				}
			}
			// The badge occupies the top-right 40% of the portrait. Clicking it opens ShowExtra,
			// sets anv, and clears clicked so the portrait click is not also handled.
			if (ceo.cjv.ckl > 0)
			{
				Rect talentRect = rect;
				talentRect.x += talentRect.width * 0.6f - talentRect.width * 0.05f;
				talentRect.y += talentRect.height * 0.05f;
				talentRect.width *= 0.4f;
				talentRect.height *= 0.4f;
				CGui.DrawTexture(talentRect, CGui.q.T, CGui.r.A);
				if (mouseInZone && (CGui.auc == null || CGui.IsMouseIn(talentRect)))
				{
					CGui.SetToolTip(string.Format(CMenuSys.GetText("TalentPoint", true, 0), ceo.cjv.ckl), global::b.p.a, true, false);
					if (CGui.IsMouseIn(talentRect) && CInput.UsePressedUp())
					{
						this.ShowExtra(true, CGame.a.a);
						this.anv = ceo;
						clicked = false;
					}
				}
			}
			// A click on a different toon while a drag is active swaps the two; otherwise it
			// selects the toon only if the press also began inside the zone.
			if (clicked)
			{
				if (this.aoy != null && this.aoy != ceo)
				{
					this.ako.Swap(ceo, this.aoy);
					this.aoy = null;
				}
				else if (pressedInZone)
				{
					this.SelectToon(ceo);
				}
			}
			if (ceo.IsSelected())
			{
				if (CGame.ajl)
				{
					GUI.color = CGui.GetColor(0.75f, 0.75f, 1f, 1f);
				}
				CGui.DrawTexture(rect, CGui.q.P, CGui.r.A);
				if (CGame.ajl)
				{
					GUI.color = Color.white;
				}
			}
			// Anchors the slot row at the zone's left edge for even indexes and its right edge for
			// odd ones; GuiAbility picks the growth direction from Toon.cij.
			Pos.x = (((i & 1) == 0) ? zone.x : zone.xMax);
			Pos.y = rect.y;
			if (this.GuiAbility(ceo, Pos, stunTexture != null))
			{
				ceoOther = ceo;
			}
		}
		// Refreshes highlights when the hovered toon changes, when m_ShowPrimaryHp was set, or
		// when the stored amh's target differs from ami.
		if (ceoOther != this.amh || this.m_ShowPrimaryHp || (this.amh != null && this.ami != this.amh.cif))
		{
			if (this.amh != null)
			{
				this.amh.RestoreAggroColor();
				if (this.ami != null)
				{
					CGuiSelectable selectable = this.ami.afv as CGuiSelectable;
					if (selectable != null)
					{
						selectable.RestoreColor();
					}
				}
			}
			if (ceoOther == null || ceoOther.IsDead())
			{
				this.ami = null;
			}
			else
			{
				// If this panel had nothing highlighted before, the colour of CGuiSelectable.A is
				// restored first.
				if (this.amh == null && CGuiSelectable.A != null)
				{
					CGuiSelectable.A.RestoreColor();
				}
				this.ami = ceoOther.cif;
				CGuiSelectable targetSelectable = (this.ami == null) ? null : (this.ami.afv as CGuiSelectable);
				if (targetSelectable != null)
				{
					targetSelectable.SetColor(CGame.s_Color_RectMask);
				}
				// Mobs in cig get RectLive, and the one equal to ami gets RectHurt, replacing the
				// RectMask just set.
				foreach (CMob mob in ceoOther.cig)
				{
					if (mob != this.ami)
					{
						(mob.afv as CGuiSelectable).SetColor(CGame.s_Color_RectLive);
					}
					else
					{
						(mob.afv as CGuiSelectable).SetColor(CGame.s_Color_RectHurt);
					}
				}
			}
			this.amh = ceoOther;
			this.m_ShowPrimaryHp = false;
		}
		// This runs after the loop, so a click this frame has already been handled by the swap
		// before CInput.a clears the drag here.
		if (this.aoy != null)
		{
			if (!CInput.a)
			{
				rect.x = CGui.avj.x;
				rect.y = CGui.avj.y;
				Graphics.DrawTexture(CGui.AutoGetLocal(rect), this.aoy.cju, CGui.aub);
			}
			else
			{
				this.aoy = null;
			}
		}
		// Read next frame by the portrait preview and the maxDots choice.
		this.amo = ceoOther;
		this.amp = dot;
		CGui.SetFontSize(0f, global::b.p.b);
	}

	/// <summary>
	/// Returns CGui.DeclareZone's result for the slot bar. Editing mode is on when k is set, akz is
	/// CGame.a.a and cia.adq is non-empty, or when a usable item is being dragged. Outside editing,
	/// trailing empty slots are trimmed down to a minimum of two; six slots with the last two empty
	/// show four.
	/// </summary>
	private bool GuiAbility(CToon Toon, Vector3 Pos, bool Stunned)
	{
		bool onZone = false;
		int slotCount = Toon.cjd.Length;
		CItem draggedItem = this.GetDraggedItem();
		bool editing = (this.k && this.akz == CGame.a.a && Toon.cia.adq.Length > 0) || (draggedItem != null && draggedItem.Usable());
		if (!editing)
		{
			while (slotCount > 2)
			{
				if (!Toon.cjd[slotCount - 1].IsEmpty())
				{
					break;
				}
				slotCount--;
			}
		}
		Rect rect = new Rect(Pos.x, Pos.y, 60f, 60f);
		// The 2.8125 inset on each side leaves a 54.375 icon inside each 60-unit cell.
		Rect iconRect = new Rect(0f, Pos.y + 2.8125f, 54.375f, 54.375f);
		Rect barTexRect = new Rect(0f, 0f, (float)slotCount, 1f);
		Rect barRect = rect;
		Texture2D barTexture = CGui.GetTexture(CGui.q.u, CGui.r.A);
		Texture2D cooldownTexture = CGui.GetTexture(CGui.q.v, CGui.r.A);
		// For an even cij the bar extends left of Pos.x, and the first cell starts at Pos.x - 60.
		if ((Toon.cij & 1) == 0)
		{
			barRect.x -= (float)(slotCount * 60);
			rect.x -= 60f;
		}
		barRect.width *= (float)slotCount;
		GUI.DrawTextureWithTexCoords(CGui.AutoGetLocal(barRect), barTexture, barTexRect);
		onZone = CGui.DeclareZone(barRect, null);
		CGui.SetFontSize(24f, global::b.p.b);
		bool dead = Toon.IsDead();
		// Tints the shared aty material; it must be reset after the loop, or later icons would
		// stay tinted.
		if (dead)
		{
			CGui.aty.SetColor("_Color", CGui.GetColor(0.6f, 0.25f, 0.25f, 1f));
		}
		Color queueColor = CGui.GetColor(0f, 0f, 0f, 0.75f);
		for (int i = 0; i < slotCount; i++)
		{
			iconRect.x = rect.x + 2.8125f;
			CItemDesc itemDesc = Toon.cjd[i].cjz;
			CAncestor.t ability = Toon.cjd[i].A;
			bool hovered = false;
			bool byKey = false;
			// While dragging an item, releasing over the icon drops it. Otherwise only the toon
			// owning the carried slot, or any toon when nothing is carried, reacts: press to pick
			// up, release to drop.
			if (editing && !this.GuiTargeting())
			{
				bool drop = false;
				if (draggedItem != null)
				{
					hovered = iconRect.Contains(CGui.avj);
					if (hovered)
					{
						drop = CInput.UsePressedUp();
					}
				}
				else
				{
					if (Toon == this.aox || this.aow.IsEmpty())
					{
						hovered = iconRect.Contains(CGui.avj);
					}
					if (hovered)
					{
						drop = (this.aow.IsEmpty() ? CInput.UsePressedDown() : CInput.UsePressedUp());
					}
				}
				// With nothing carried, the slot is emptied and takes the dragged item if there is
				// one; otherwise the carried aow replaces it. Without an item, the old slot
				// becomes the carried one, and aox is set only when it held an ability; with an
				// item, alw resets to -1.
				if (drop)
				{
					CAbilityDesc slotAbility = (ability == CAncestor.t.A) ? null : Toon.cii[(int)ability].A;
					CToon.g oldSlot = Toon.cjd[i];
					if (this.aow.IsEmpty())
					{
						Toon.cjd[i].A = CAncestor.t.A;
						if (draggedItem != null)
						{
							Toon.cjd[i].Set(draggedItem);
						}
						else
						{
							Toon.cjd[i].cjz = null;
						}
					}
					else
					{
						Toon.cjd[i] = this.aow;
					}
					if (draggedItem == null)
					{
						this.aow = oldSlot;
						this.aox = ((slotAbility == null) ? null : Toon);
					}
					else
					{
						this.alw = -1;
					}
				}
			}
			else if (CInput.IsKey(this.aky, (global::b.t)(28 + i + 10 * Toon.cij)))
			{
				byKey = (hovered = true);
			}
			else
			{
				hovered = CGui.IsMouseIn(iconRect);
			}
			if (itemDesc != null)
			{
				Graphics.DrawTexture(CGui.AutoGetLocal(iconRect), itemDesc.GetIcon(Toon.cjd[i].ckb), CGui.aty);
				if (hovered && !this.GuiTargeting())
				{
					// A key press counts as secondary when GetKeyRaw(b.t.n) is true, otherwise as
					// primary.
					bool primary = CInput.a;
					bool secondary = CInput.C;
					if (byKey)
					{
						if (CInput.GetKeyRaw(global::b.t.n))
						{
							secondary = true;
						}
						else
						{
							primary = true;
						}
					}
					if (CInput.B)
					{
						CGui.DrawTexture(iconRect, CGui.q.V, CGui.r.B);
					}
					else
					{
						CGui.DrawTexture(iconRect, CGui.q.V, CGui.r.A);
					}
					// Uses the smallest matching inventory stack for the tooltip count; secondary
					// use tries Use directly and removes from that stack on success, otherwise it
					// falls back to targeting.
					int stackIndex = this.ako.GetInventorySmallestStackIndex(itemDesc, Toon.cjd[i].cka, Toon.cjd[i].a);
					if (stackIndex >= 0)
					{
						CItem stackItem = this.ako.InventorySlots[stackIndex].A;
						this.SetToolTip(stackItem, true, 0, false);
						CGui.auc += string.Format(CMenuSys.GetText("InInventory", true, 0), this.ako.GetNbItem(stackItem));
					}
					else
					{
						CGui.SetToolTip(CGui.Bold(CMenuSys.GetText(itemDesc.axu, true, 0)) + string.Format(CMenuSys.GetText("InInventory", true, 0), 0), global::b.p.a, true, false);
					}
					if (!editing && (primary || secondary))
					{
						if (stackIndex >= 0)
						{
							CItem useItem = this.ako.InventorySlots[stackIndex].A;
							if (secondary)
							{
								if (Toon.CanUse(useItem) && Toon.Use(useItem))
								{
									this.ako.RemoveFromInventory(stackIndex);
								}
								else
								{
									this.SetGuiTargeter(useItem);
								}
							}
							else
							{
								this.SetGuiTargeter(useItem);
							}
						}
					}
				}
			}
			else if (ability != CAncestor.t.A)
			{
				CToon.G slot = Toon.cii[(int)ability];
				CAbilityDesc desc = slot.A;
				Graphics.DrawTexture(CGui.AutoGetLocal(iconRect), desc.zm, CGui.aty);
				if (!dead)
				{
					// The overlay ratio comes from whichever timer is limiting: the slot cooldown
					// (ckd - ale) / ckc, abq over B, or the cast ciz since abr. Example: ckc 10
					// with 4 left gives remaining 0.4 and _Cutoff 0.6.
					double busyUntil = CMath.Max(Toon.abq, Toon.ciz);
					if ((double)slot.ckd > this.ale || ((busyUntil > this.ale && !slot.A.Is(CAbilityDesc.r.E)) || (Toon.ciz > this.ale && !slot.A.Is(CAbilityDesc.r.E) && ((double)slot.ckd > (double)Toon.ciz || (double)Toon.abq > (double)Toon.ciz || (Toon.Is(CAncestor.U.A) && Toon.ciz - Toon.abr > 0.2f)))))
					{
						float remaining;
						if ((double)slot.ckd >= busyUntil || slot.A.Is(CAbilityDesc.r.E))
						{
							remaining = (float)((double)slot.ckd - this.ale) / (float)slot.ckc;
						}
						else if (Toon.abq >= Toon.ciz)
						{
							remaining = (float)((double)Toon.abq - this.ale) / (float)((CAncestor)Toon).B;
						}
						else if (this.ale < (double)Toon.abr)
						{
							remaining = (float)((double)slot.ckd - this.ale) / (float)slot.ckc;
						}
						else
						{
							remaining = (float)(Toon.ciz - this.ale) / (float)(Toon.ciz - Toon.abr);
						}
						CGui.atw.SetFloat("_Cutoff", 1f - remaining);
						Graphics.DrawTexture(CGui.AutoGetLocal(iconRect), cooldownTexture, CGui.atw);
					}
					else if (Stunned)
					{
						CGui.atw.SetFloat("_Cutoff", 0f);
						Graphics.DrawTexture(CGui.AutoGetLocal(iconRect), cooldownTexture, CGui.atw);
					}
					// Lists the 1-based queue positions holding this ability, for example "1.3."
					// for positions 0 and 2.
					this.amm.Length = 0;
					for (int queueIndex = 0; queueIndex < 3; queueIndex++)
					{
						if (Toon.GetQueuedAbility(queueIndex) == ability)
						{
							this.amm.Append(queueIndex + 1);
							this.amm.Append('.');
						}
					}
					if (this.amm.Length > 0)
					{
						CGui.Outline(this.amm.ToString(), iconRect.xMax, iconRect.yMax, queueColor, CGui.S.B, CGui.S.B);
					}
					if (hovered && !this.GuiTargeting())
					{
						bool primary = CInput.a;
						bool secondary = CInput.C;
						if (byKey)
						{
							if (CInput.GetKeyRaw(global::b.t.n))
							{
								secondary = true;
							}
							else
							{
								primary = true;
							}
						}
						Toon.SetWeaponVariables(global::b.c.F);
						CGui.SetToolTip(desc.GetToolTip(Toon, (float)((double)slot.ckd - this.ale), null), global::b.p.a, true, false);
						if (CInput.B)
						{
							CGui.DrawTexture(iconRect, CGui.q.V, CGui.r.B);
						}
						else
						{
							CGui.DrawTexture(iconRect, CGui.q.V, CGui.r.A);
						}
						if (!editing)
						{
							// Checks run in order: mana, a ranged or melee mismatch for zo
							// abilities, weapon allowance, then combat, stun and target rules
							// before enqueueing.
							if (primary)
							{
								if (!Toon.EnoughMana(desc, false))
								{
									CGui.SetWarning(CMenuSys.GetText(global::c.b.CE, 0));
								}
								else if (desc.zo && Toon.GetWeaponDesc(global::b.c.F).ckx ^ desc.IsRanged())
								{
									CGui.SetWarning(CMenuSys.GetText(desc.IsRanged() ? "NeedRangedWp" : "NeedMeleeWp", true, 0));
								}
								else if (!desc.IsAllowed(Toon.GetWeaponDesc(global::b.c.F)))
								{
									akg.Length = 0;
									CGui.SetWarning(string.Format(CMenuSys.GetText("AbRequireWp", true, 0), desc.GetWeaponRequirement(akg)));
								}
								else if (!slot.A.Is(CAbilityDesc.r.E) || (double)slot.ckd <= this.ale)
								{
									bool needTarget = slot.A.NeedTarget();
									if (slot.A.Is(CAbilityDesc.r.m) && this.ako.Fighting)
									{
										CGui.SetWarning(CMenuSys.GetText("AbNoCombat", true, 0));
									}
									else if (Stunned && slot.A.Is(CAbilityDesc.r.E) && !slot.A.Is(CAbilityDesc.r.n))
									{
										CGui.SetWarning(CMenuSys.GetText("StunnedCantDo", true, 0));
									}
									else if (desc.m_Friendly)
									{
										if (needTarget)
										{
											if (!desc.Is(CAbilityDesc.r.E) && Toon.QueueFull())
											{
												CGui.SetWarning(CMenuSys.GetText(global::c.b.Ce, 0));
											}
											else
											{
												this.SetGuiTargeter(Toon, ability);
											}
										}
										else if (!Toon.Enqueue(ability, null, null))
										{
											CGui.SetWarning(CMenuSys.GetText(global::c.b.Ce, 0));
										}
									}
									else
									{
										// Auto-targets via ako.GetTarget(), and m_ShowPrimaryHp
										// forces GuiToon to refresh highlights.
										if (needTarget && Toon.cif == null)
										{
											this.m_ShowPrimaryHp = true;
											Toon.SetTarget(this.ako.GetTarget());
										}
										if (needTarget && Toon.cif == null)
										{
											CGui.SetWarning(CMenuSys.GetText(global::c.b.CF, 0));
										}
										else
										{
											// Prefers the CGuiSelectable.A entity when its afr is
											// T.C, else the toon's cif.
											CMob targetMob = (CGuiSelectable.A != null && CGuiSelectable.A.avz.afr == CEntity.T.C) ? (CGuiSelectable.A.avz as CMob) : Toon.cif;
											if (!Toon.Enqueue(ability, targetMob, null))
											{
												CGui.SetWarning(CMenuSys.GetText(global::c.b.Ce, 0));
											}
										}
									}
								}
							}
							else if (secondary)
							{
								// Secondary removes the ability from the queue, or cancels the
								// current channelled zs ability.
								if (this.amm.Length > 0)
								{
									Toon.Dequeue(ability);
								}
								else if (ability == Toon.abt && Toon.cii[(int)Toon.abt].A.zs)
								{
									Toon.ClearCurrentAbility();
								}
							}
						}
					}
					else if (slot.a + 1.5 > this.ale)
					{
						// Flash runs for 1.5 s after slot.a: it ramps 0.8 to 1.1 over the first
						// 15%, then fades to 0. Example: 0.3 s in gives phase 0.2 and brightness
						// about 1.035.
						float flash = 1f - (float)(slot.a + 1.5 - this.ale) / 1.5f;
						if (flash < 0.15f)
						{
							flash = Mathf.Lerp(0.8f, 1.1f, flash / 0.15f);
						}
						else
						{
							flash = Mathf.Lerp(1.1f, 0f, (flash - 0.15f) / 0.85f);
						}
						GUI.color = CGui.GetColor(flash, flash, flash, flash);
						CGui.DrawTexture(iconRect, CGui.q.V, CGui.r.a);
						GUI.color = Color.white;
					}
				}
			}
			else if (editing && hovered)
			{
				// An empty slot takes the carried slot, then clears the carry, or takes the axi of
				// inventory slot alw.
				if (Toon == this.aox || draggedItem != null)
				{
					CGui.DrawTexture(iconRect, CGui.q.V, CGui.r.A);
					if (CInput.UsePressedDown())
					{
						if (!this.aow.IsEmpty())
						{
							Toon.cjd[i] = this.aow;
							this.aow.Clear();
						}
						else if (draggedItem != null)
						{
							Toon.cjd[i].cjz = this.ako.InventorySlots[this.alw].A.axi;
						}
					}
				}
			}
			// The step direction follows the sign of rect.x, moving further left once at or below
			// 0.
			rect.x += (((double)rect.x <= 0.0) ? -60f : 60f);
		}
		if (dead)
		{
			CGui.aty.SetColor("_Color", Color.white);
		}
		CGui.SetFontSize(0f, global::b.p.b);
		return onZone;
	}

	/// <summary>
	/// amt is updated only for a non-null targeter, so clearing leaves the previous description.
	/// </summary>
	internal void SetGuiTargeter(CToon Targeter, CAncestor.t Ability)
	{
		this.amn = Targeter;
		this.ams = Ability;
		if (Targeter != null)
		{
			this.amt = Targeter.cii[(int)Ability].A;
		}
	}

	internal void SetGuiTargeter(CItem Targeter)
	{
		this.amq = Targeter;
		if (Targeter != null)
		{
			this.amt = Targeter.axi.ayk;
		}
	}

	/// <summary>
	/// Leaves ams and amt untouched.
	/// </summary>
	internal void ClearGuiTargeter()
	{
		this.amn = null;
		this.amq = null;
	}

	/// <summary>
	/// While this is true, portrait and slot clicks are ignored.
	/// </summary>
	internal bool GuiTargeting()
	{
		return this.amn != null || this.amq != null;
	}

	internal void GuiCrash()
	{
		// Draws only while m_stateTime is at most 30 seconds older than ale.
		if (this.m_stateTime < this.ale - 30.0)
		{
			return;
		}
		float size = 60f;
		Rect rect = new Rect(1024f - size - 5f, 75f, size, size);
		CGui.DrawTexture(rect, CGui.q.j, CGui.r.A);
		if (CGui.IsMouseIn(rect))
		{
			this.SetToolTip(string.Format(CMenuSys.GetText("CrashTip", true, 0), CMenuSys.GetText("Log" + CToo.GetOsTag(), true, 0)));
		}
		// Rows are 15 units tall from y 82.5, so all four fit inside the 60-unit icon; the row
		// advances even for skipped loops, keeping each loop's position fixed.
		size *= 0.25f;
		rect.y += size * 0.5f;
		CGui.SetFontSize(size * 0.8f, global::b.p.b);
		for (int i = 0; i < 4; i++)
		{
			if (this.m_runTime[i] > this.ale - 30.0)
			{
				CGui.Text(string.Concat(new object[]
				{
					CMenuSys.GetText(this.c_LoopNames[i], true, 0),
					": ",
					this.m_runCount[i]
				}), rect.x, rect.y, CGui.S.a, CGui.S.a, true, false, 99999f, null, 5f);
			}
			rect.y += size;
		}
		CGui.SetFontSize(0f, global::b.p.b);
	}
}
