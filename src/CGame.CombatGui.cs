/*
 * Draws the combat overlay: frames for targeted mobs, floating combat numbers, and tooltip and
 * ability-drag helpers. GuiTargetedMob lays out one frame per distinct target, each with portrait,
 * bars, level badge, damage-over-time icons and cast bar, and returns its height for the caller's
 * layout. GuiCombatEvent walks a 100-slot ring of combat events in one of two modes, drawing
 * either labels over world positions or text stacked above toons. In the first mode it stops
 * labels from overlapping by moving entries between the aou and aot chain lists, and it first
 * merges those lists back into aou.
 */
using System.Collections.Generic;
using UnityEngine;

internal partial class CGame : MonoBehaviour
{
	private float GuiTargetedMob(Vector3 Pos, float Scale)
	{
		CGui.SetRelativeGuiMatrix(Pos, Scale);
		// Non-repaint events still get the scaled frame height, so the caller's layout does not
		// change between event passes.
		if (Event.current.type != EventType.Repaint)
		{
			return 79.457085f * Scale;
		}
		int targetCount;
		bool singleTarget;
		// One frame is drawn for ami or for a selected entity of type T.C; otherwise ako supplies
		// the count and the loop below finds the mobs.
		if (amh != null && ami != null)
		{
			singleTarget = true;
			targetCount = 1;
		}
		else if (CGuiSelectable.A != null && CGuiSelectable.A.avz.afr == CEntity.T.C)
		{
			singleTarget = true;
			targetCount = 1;
		}
		else
		{
			singleTarget = false;
			targetCount = ako.GetNbTarget();
		}
		if (targetCount == 0)
		{
			return 79.457085f * Scale;
		}
		// Centers the row of frames on the anchor, 213.33 units apiece; e.g. 3 targets start at
		// -320, so the row spans -320..320. Each frame is 6 units narrower than its slot, 3 on
		// each side.
		Pos.x = -213.33333f * (float)targetCount * 0.5f;
		Pos.y = 0f;
		Rect rect = new Rect(Pos.x + 3f, Pos.y, 207.33333f, 79.457085f);
		Rect portraitZone = new Rect(rect.x + rect.width - 6.207585f - 67.041916f + 0.5f, 5.707585f, 67.041916f, 67.041916f);
		Rect levelZone = new Rect(rect.xMax - 28.604551f, rect.yMax - 28.604551f, 23.837126f, 23.837126f);
		int toonIndex = 0;
		int i = 0;
		while (i < targetCount)
		{
			CGui.DeclareZone(rect, null);
			CMob mob = null;
			if (!singleTarget)
			{
				// toonIndex persists across frames, so each pass resumes the scan; a mob is taken
				// only from its first living toon, so two toons sharing a target yield one frame.
				for (; toonIndex < ako.bvt.Length; toonIndex++)
				{
					CToon toon = ako.bvt[toonIndex];
					if (toon.cif == null || toon.IsDead())
					{
						continue;
					}
					int j = 0;
					for (; j < toonIndex; j++)
					{
						if (ako.bvt[j].cif == toon.cif)
						{
							break;
						}
					}
					if (j == toonIndex)
					{
						mob = toon.cif;
						break;
					}
				}
				// If the scan reaches the end of bvt without a mob, no further frames are drawn.
				if (toonIndex == ako.bvt.Length)
				{
					Debug.LogWarning("Bugged!");
					break;
				}
				toonIndex++;
			}
			else if (ami != null)
			{
				mob = ami;
			}
			else
			{
				mob = (CGuiSelectable.A.avz as CMob);
			}
			if (CGui.IsMouseIn(rect) && CInput.a)
			{
				CGuiSelectable.A = (mob.afv as CGuiSelectable);
			}
			if (mob.brb.btr > CMobDesc.n.A)
			{
				Rect eliteZone = rect;
				eliteZone.x += rect.width * 0.5f;
				eliteZone.width *= 0.75f;
				eliteZone.height = eliteZone.width;
				eliteZone.y -= eliteZone.height * 0.1f;
				CGui.DrawTexture(eliteZone, CGui.q.m, (mob.brb.btr != CMobDesc.n.C) ? CGui.r.k : CGui.r.m);
			}
			CGui.DrawTexture(rect, CGui.q.m, CGui.r.A);
			if (mob.brb.IconTexture != null)
			{
				Graphics.DrawTexture(CGui.AutoGetLocal(portraitZone), mob.brb.IconTexture, CGui.E);
			}
			Texture2D texture = CGui.GetTexture(CGui.q.N, CGui.r.A);
			// Source rectangles are pixels in a 390x256 texture, scaled by 0.3104 on screen and
			// flipped vertically for UV space; e.g. y 54 and height 55 give UV y 1 - 0.211 - 0.215
			// = 0.574.
			Rect uv = new Rect(50f, 54f, 340f, 55f);
			Rect position = new Rect(rect.x + 15.518962f, rect.y + uv.y * 0.31037924f, uv.width * 0.31037924f, uv.height * 0.31037924f);
			uv.height /= 256f;
			uv.y = 1f - uv.y / 256f - uv.height;
			uv.width /= 390f;
			uv.x /= 390f;
			GUI.DrawTextureWithTexCoords(CGui.AutoGetLocal(position), texture, uv);
			// Only the width follows HP, and uv.x keeps the 50/390 offset set above; at 50 of 100
			// HP the source is 170 px wide and the bar about 52.8 units.
			uv.width = 340f * Mathf.Clamp01((float)mob.abo / (float)mob.m_MaxHp);
			uv.y = 119f;
			uv.height = 44f;
			Rect hpZone = new Rect(rect.x + 15.518962f, rect.y + uv.y * 0.31037924f, uv.width * 0.31037924f, uv.height * 0.31037924f);
			uv.height /= 256f;
			uv.y = 1f - uv.y / 256f - uv.height;
			uv.width /= 390f;
			GUI.DrawTextureWithTexCoords(CGui.AutoGetLocal(hpZone), texture, uv);
			Rect manaZone = default(Rect);
			// The mana bar is drawn only while abp is positive.
			if (mob.abp > 0)
			{
				uv.width = 340f * Mathf.Min(1f, (float)mob.abp / (float)mob.m_MaxMana);
				uv.y = 172f;
				uv.height = 44f;
				manaZone = new Rect(rect.x + 15.518962f, rect.y + uv.y * 0.31037924f, uv.width * 0.31037924f, uv.height * 0.31037924f);
				uv.height /= 256f;
				uv.y = 1f - uv.y / 256f - uv.height;
				uv.width /= 390f;
				GUI.DrawTextureWithTexCoords(CGui.AutoGetLocal(manaZone), texture, uv);
			}
			Texture2D frameTexture = CGui.GetTexture(CGui.q.n, CGui.r.A);
			Rect ornamentZone = new Rect(rect.x - 7.4491014f, rect.y + 14.898203f, 32.27944f, 59.59281f);
			CGui.DrawTexture(ornamentZone, frameTexture);
			ornamentZone.x = rect.x + 112.357285f;
			ornamentZone.y = rect.y + 10.552894f;
			uv.x = 1f;
			uv.width = -1f;
			uv.y = 0f;
			uv.height = 1f;
			GUI.DrawTextureWithTexCoords(CGui.AutoGetLocal(ornamentZone), frameTexture, uv);
			GUI.color = Color.yellow;
			CGui.SetFontSize(13f, global::b.p.b);
			CGui.Text(mob.brb.GetName(), position, true, CGui.S.A, CGui.S.A, null, 5f);
			GUI.color = Color.white;
			CGui.SetFontSize(12f, global::b.p.b);
			// HP and mana text use the name row's full width, so it stays centered however short
			// the bar is.
			hpZone.width = position.width;
			CGui.Text(string.Concat(new object[]
			{
				mob.abo,
				" / ",
				mob.m_MaxHp
			}), hpZone, true, CGui.S.A, CGui.S.A, null, 5f);
			if (mob.m_MaxMana > 0)
			{
				manaZone.width = position.width;
				CGui.Text(string.Concat(new object[]
				{
					mob.abp,
					" / ",
					mob.m_MaxMana
				}), manaZone, true, CGui.S.A, CGui.S.A, null, 5f);
			}
			if (mob.brb.btr == CMobDesc.n.C)
			{
				CGui.DrawTexture(levelZone, CGui.q.O, CGui.r.a);
			}
			else
			{
				CGui.DrawTexture(levelZone, CGui.q.O, CGui.r.A);
				int levelDiff = ((CEntity)mob).B - ako.AverageLevel;
				// The level gap to the party average picks the color: below -5 grey, -5..0 green,
				// 1..5 CGui.att, above 5 red; e.g. level 12 against average 10 gives CGui.att.
				if (levelDiff < -5)
				{
					GUI.color = Color.grey;
				}
				else if (levelDiff <= 0)
				{
					GUI.color = Color.green;
				}
				else if (levelDiff <= 5)
				{
					GUI.color = CGui.att;
				}
				else
				{
					GUI.color = Color.red;
				}
				// The number is drawn one unit lower, and the shift is undone so later frames keep
				// the badge position.
				levelZone.y += 1f;
				CGui.Text(((CEntity)mob).B.ToString(), levelZone, false, CGui.S.A, CGui.S.A, null, 5f);
				levelZone.y -= 1f;
				GUI.color = Color.white;
			}
			if (mob.brb.btr > CMobDesc.n.A)
			{
				CGui.DrawTexture(CGui.GetFitRect(170f, -20f, 102f, 153f, 256f, 128f, ref rect), CGui.q.n, (mob.brb.btr != CMobDesc.n.C) ? CGui.r.k : CGui.r.m);
			}
			int dotCount = 0;
			Rect dotZone = new Rect
			{
				x = rect.x + 5f,
				y = rect.yMax + 5f,
				width = 20f,
				height = 20f
			};
			// Walks the whole chain of dots and keeps those on this mob. An icon whose right edge
			// passes the frame starts a new row 25 units lower.
			CDot dot = ((CChainList)this.amf).A as CDot;
			while (dot != null)
			{
				if (dot.aep == mob)
				{
					if (dotZone.xMax > rect.xMax)
					{
						dotZone.x = rect.x + 5f;
						dotZone.y += 25f;
					}
					this.GuiDot(dot, ref dotZone);
					dotZone.x += dotZone.width;
					dotCount++;
				}
				dot = (((CChainElement)dot).a as CDot);
			}
			CGui.SetFontSize(12f, global::b.p.b);
			if (mob.abt != CAncestor.t.A)
			{
				CAbilityDesc ability = mob.brb.bug[(int)mob.abt].A;
				bool highlighted = (ability.m_CastMode & (CAbilityDesc.r.a | CAbilityDesc.r.b)) != 0;
				CGui.r barColor = (!highlighted) ? CGui.r.A : CGui.r.k;
				// Channelled abilities (zs) use GetCastRatio, others GetCastRatioToHit;
				// interrupted casts get 0 here, then a full faded bar below.
				float castRatio = (!mob.GotInterrupted()) ? ((!ability.zs) ? mob.GetCastRatioToHit() : mob.GetCastRatio()) : 0f;
				float barWidth = rect.width - 10f;
				// With dot icons, the cast bar sits 5 units below their last row; otherwise it
				// takes the first row's place.
				float barY = (dotCount <= 0) ? dotZone.y : (dotZone.yMax + 5f);
				Rect castZone = new Rect(rect.x + 5f, barY, barWidth, 20f);
				if (mob.GotInterrupted())
				{
					// Alpha stays 1 for half a second after the interrupt, then falls to 0 at 1.5
					// s; e.g. 1 s gives 0.5. At 0 the cast is cleared, so later frames draw no
					// bar.
					float fade = Mathf.Clamp(1.5f - (float)(ale - mob.m_InterruptedTime), 0f, 1f);
					GUI.color = CGui.GetColor(1f, 1f, 1f, fade);
					castRatio = 1f;
					barColor = CGui.r.a;
					if (fade <= 0f)
					{
						mob.abt = CAncestor.t.A;
					}
				}
				CGui.DrawTexture(castZone, CGui.q.ad, CGui.r.A);
				if (CGui.DeclareZone(castZone, null))
				{
					CGui.SetToolTip(ability.GetToolTip((CAncestor)mob, 0f, (CStringBuilder)null), global::b.p.a, true, false);
				}
				Vector2 center = castZone.center;
				Rect castUv = new Rect(0f, 0f, castRatio, 1f);
				float border = 2f;
				Rect fillZone = castZone;
				fillZone.width *= castRatio;
				fillZone.y += border;
				fillZone.height -= border * 2f;
				GUI.DrawTextureWithTexCoords(CGui.AutoGetLocal(fillZone), CGui.GetTexture(CGui.q.ae, barColor), castUv);
				if (highlighted)
				{
					Rect glowZone = castZone;
					glowZone.y -= glowZone.height * 0.2f;
					glowZone.height += glowZone.height * 0.2f * 2f;
					CGui.DrawTexture(glowZone, CGui.q.ad, CGui.r.b);
				}
				CGui.Text(ability.GetName(), castZone.x + castZone.width * 0.5f - 1f, center.y + 1f, CGui.S.A, CGui.S.A, true, false, 99999f, null, 5f);
				GUI.color = Color.white;
				Texture2D capTexture = CGui.GetTexture(CGui.q.aE, CGui.r.A);
				Rect capZone = new Rect(castZone.x, center.y, 25f, 0f);
				// Each end cap is 25 wide and about 27.6 tall, shifted 65% of its width left of
				// the bar. The mirrored copy reflects x around the bar center and uses a negative
				// width so the texture flips.
				capZone.x -= capZone.width * 0.65f;
				capZone.height = capZone.width * 32f / 29f;
				capZone.y -= capZone.height * 0.5f;
				CGui.DrawTexture(capZone, capTexture);
				capZone.x = center.x * 2f - capZone.x;
				capZone.width = -capZone.width;
				CGui.DrawTexture(capZone, capTexture);
				if (ability.Is(CAbilityDesc.r.B) && mob.brb.bsv > 0f)
				{
					Rect wingZone = castZone;
					wingZone.height *= 1.25f;
					wingZone.width = wingZone.height * 156f / 120f;
					wingZone.x = castZone.x - wingZone.width * 0.8f;
					wingZone.y = center.y - wingZone.height * 0.75f;
					CGui.DrawTexture(wingZone, CGui.q.af, CGui.r.A);
					wingZone.x = center.x * 2f - wingZone.x;
					wingZone.width = -wingZone.width;
					CGui.DrawTexture(wingZone, CGui.q.af, CGui.r.A);
				}
				if (castRatio < 1f && castRatio > 0f)
				{
					// A 10-unit marker is centered on the fill's leading edge while the cast is in
					// progress.
					castZone.x += fillZone.width;
					castZone.width = castZone.height * 0.5f;
					castZone.x -= castZone.width * 0.5f;
					CGui.atv.SetColor("_Color", Color.white);
					Graphics.DrawTexture(CGui.AutoGetLocal(castZone), CGui.GetTexture(CGui.q.aF, CGui.r.A), CGui.atv);
					if (ability.zs && mob.Is(CAncestor.U.A) && !mob.GotInterrupted())
					{
						// For channels, the time of the last tick, from GetChannelTick, places a
						// second marker. Its brightness falls from 1.25 to 0 over one tick
						// interval.
						float tickDuration = (float)((CAncestor)mob).B * (1f - ability.yp) / (float)ability.GetNbDotTick((CAncestor)mob, (Dictionary<string, double>)null);
						double lastTickTime = mob.abr + (float)Mathf.FloorToInt(mob.GetChannelTick(ability, ale)) * tickDuration;
						castRatio = 1f - (float)(mob.abq - lastTickTime) / (float)((CAncestor)mob).B;
						castZone.x = rect.x + 5f + barWidth * castRatio - castZone.width * 0.5f;
						castRatio = 1.25f * (1f - (float)(ale - lastTickTime) / tickDuration);
						CGui.atv.SetColor("_Color", CGui.GetColor(castRatio, castRatio, castRatio, 1f));
						Graphics.DrawTexture(CGui.AutoGetLocal(castZone), CGui.GetTexture(CGui.q.aF, CGui.r.A), CGui.atv);
					}
				}
			}
			i++;
			// Portrait and level zones are absolute, so they move along with the frame.
			rect.x += 213.33333f;
			portraitZone.x += 213.33333f;
			levelZone.x += 213.33333f;
		}
		CGui.SetFontSize(0f, global::b.p.b);
		return 79.457085f * Scale;
	}

	private void GuiCombatEvent(bool Attack, Vector3 AnchorPos, float LocalScale = 1f)
	{
		double lastStackTime = 0.0;
		// Text over toons is stacked upward from ciw, which is reset to 20 for each toon before
		// the scan.
		if (!Attack)
		{
			CGui.SetRelativeGuiMatrix(AnchorPos, LocalScale);
			CGui.SetFontSize(20f, global::b.p.b);
			for (int i = 0; i < ako.bvt.Length; i++)
			{
				ako.bvt[i].ciw = 20f;
			}
		}
		else
		{
			CGui.ResetMatrix();
		}
		// Merges the chain lists so aou holds every layout entry and aot is empty; the shorter
		// list is appended to the longer one's tail, with the back link set.
		if (aou.acv == 0)
		{
			CToo.Swap<CChainList>(ref aou, ref aot);
		}
		else if (aot.acv > 0)
		{
			if (aot.acv < aou.acv)
			{
				CToo.Swap<CChainList>(ref aou, ref aot);
			}
			CChainElement last = aou.A;
			while (last.a != null)
			{
				last = last.a;
			}
			last.a = aot.A;
			aot.A.A = last;
			aou.acv += aot.acv;
			aot.acv = 0;
			aot.A = null;
			CAssert.Check(aou.acv == 40, "Buggy!");
		}
		Color manaColor = CGui.GetColor(0.9f, 0.05f, 1f, 1f);
		Color manaHealColor = CGui.GetColor(0.25f, 0.5f, 1f, 1f);
		Color enemyHealColor = CGui.GetColor(0.1f, 0.2f, 0.4f, 1f);
		for (int j = 0; j < 100; j++)
		{
			// Attack mode walks forward from alv, the other mode backward from alv+99, wrapping at
			// 100; e.g. alv 30 and j 80 give slot 10.
			int index = this.alv + ((!Attack) ? (100 - j - 1) : j);
			if (index >= 100)
			{
				index -= 100;
			}
			CCombatEvent combatEvent = this.alu[index];
			// Events whose ability carries flag r.k show only in dev mode.
			if (combatEvent.adw == null || !combatEvent.adw.Is(CAbilityDesc.r.k) || CGame.m_DevMode)
			{
				double eventTime = combatEvent.aed;
				if (eventTime >= ale - 1.5 && combatEvent.ady != global::B.K.d)
				{
					// age runs from 0 to 1 over the 1.5 s window.
					float age = (float)(ale - eventTime) / 1.5f;
					if (Attack)
					{
						if (combatEvent.adv.afr == CEntity.T.C)
						{
							CToon toon = combatEvent.A as CToon;
							if (toon != null && toon.cij <= 1)
							{
								// Events on the same toon less than 0.25 s apart are moved to
								// start 0.25 s after the previous one; e.g. 10.0 then 10.1 becomes
								// 10.25.
								if (eventTime - lastStackTime < 0.25 && combatEvent.ady < global::B.K.f)
								{
									eventTime += 0.25 - (eventTime - lastStackTime);
								}
								lastStackTime = eventTime;
							}
							if (eventTime + 1.5 >= ale)
							{
								Vector3 screenPos = CGui.WorldToScreenPoint(combatEvent.aeg);
								if (!(screenPos.z < 0f))
								{
									bool targetsMana = combatEvent.adw != null && combatEvent.adw.m_TargetMana;
									Color textColor;
									if (combatEvent.ady == global::B.K.F)
									{
										textColor = ((!targetsMana) ? Color.green : manaHealColor);
									}
									else if (combatEvent.ady == global::B.K.E)
									{
										textColor = Color.magenta;
									}
									else
									{
										textColor = ((!targetsMana) ? ((combatEvent.adw == null || !combatEvent.adw.zt) ? Color.yellow : Color.white) : manaColor);
									}
									// Fully opaque until age 0.666, then fading to 0 near age 1;
									// e.g. age 0.8 gives alpha 0.6.
									textColor.a = 1f - Mathf.Max(0f, (age - 0.666f) * 3f);
									GUI.color = textColor;
									// Size shrinks with depth: z 4 gives 15, clamped to 10..50.
									float fontSize = Mathf.Clamp(150f / (Mathf.Abs(screenPos.z) + 6f), 10f, 50f);
									if (combatEvent.aee)
									{
										CGui.SetFontSize(fontSize * 1.5f, global::b.p.b);
										// For aee events, age is remapped along a sine from about
										// 0.57 to 1.0, so the text rises on a curve; alpha was
										// already set from the linear age.
										age = (Mathf.Sin((age * 1.25f - 0.75f) * 3.1415927f) + 1f) * 0.25f + 0.5f;
									}
									else
									{
										CGui.SetFontSize(fontSize, global::b.p.b);
									}
									string result = combatEvent.GetResult();
									float textX = screenPos.x;
									float textY = screenPos.y - age * 100f;
									if (toon != null)
									{
										textX += toon.ciu.x * fontSize;
										textY += toon.ciu.y * fontSize;
									}
									GUIStyle guistyle = CGui.SetTextZone(result, textX, textY, CGui.S.A, CGui.S.A, false, 5f);
									// Takes a free entry from aou and inserts it into aot, which
									// stays ordered from the lowest label upward. Each overlap
									// only pushes the new label up, so one pass through the list
									// resolves it.
									CGame.g entry = this.aou.A as CGame.g;
									if (this.aot.A == null)
									{
										this.aou.Remove(entry);
										entry.A = CGui.avh;
										this.aot.Add(entry);
									}
									else
									{
										if (entry != null)
										{
											this.aou.Remove(entry);
										}
										CGame.g other = this.aot.A as CGame.g;
										CGame.g insertBefore = null;
										while (true)
										{
											if (CGui.Intersect(CGui.avh, other.A))
											{
												// Moves the label up until its bottom meets the
												// other label's top; if that lifts it above the
												// chosen insert point, a later point is searched
												// for.
												CGui.avh.y -= CGui.avh.yMax - other.A.y;
												if (insertBefore != null && CGui.avh.yMin < insertBefore.A.yMin)
												{
													insertBefore = null;
												}
											}
											else if (insertBefore == null && CGui.avh.yMin > other.A.yMin)
											{
												insertBefore = other;
											}
											if (other.a == null)
											{
												if (insertBefore == null && entry != null)
												{
													// No label sits above this one, so it goes to the
													// end of the list.
													this.aot.AddAfter(entry, other);
												}
												break;
											}
											other = (other.a as CGame.g);
										}
										// With no free entry, the label is still drawn but not
										// recorded, so later labels may overlap it.
										if (entry != null)
										{
											if (insertBefore != null)
											{
												this.aot.AddBefore(entry, insertBefore);
											}
											entry.A = CGui.avh;
										}
									}
									CGui.ShadowText(result, guistyle);
									GUI.Label(CGui.avh, result, guistyle);
								}
							}
						}
					}
					else if (combatEvent.adv.afr == CEntity.T.c)
					{
						// Hides K.H and K.a events, and K.K except in dev mode.
						if ((combatEvent.ady != global::B.K.K || CGame.m_DevMode) && combatEvent.ady != global::B.K.H && combatEvent.ady != global::B.K.a)
						{
							CToon target = combatEvent.adv as CToon;
							Vector2 anchor = new Vector2(target.civ.x + target.civ.width * 0.5f, target.civ.yMax);
							bool targetsMana = combatEvent.adw != null && combatEvent.adw.m_TargetMana;
							Color textColor;
							if (combatEvent.ady == global::B.K.h)
							{
								if (combatEvent.adw.m_Friendly)
								{
									textColor = ((!targetsMana) ? Color.green : manaHealColor);
								}
								else
								{
									textColor = enemyHealColor;
								}
							}
							else if (combatEvent.ady == global::B.K.F)
							{
								textColor = ((!targetsMana) ? Color.green : manaHealColor);
							}
							else
							{
								textColor = ((!targetsMana) ? Color.red : manaColor);
							}
							textColor.a = 1f - Mathf.Max(0f, (age - 0.666f) * 3f);
							GUI.color = textColor;
							// Each line rises with age but stays at least 20 units above the
							// previous one for the same toon.
							target.ciw = Mathf.Min(anchor.y - target.civ.height * age, target.ciw - 20f);
							string text = combatEvent.GetResult();
							if (combatEvent.aee)
							{
								text = CGui.Bold(text);
							}
							if (combatEvent.ady == global::B.K.c || combatEvent.ady == global::B.K.h)
							{
								text = '<' + text + '>';
							}
							CGui.Text(text, anchor.x, target.ciw, CGui.S.A, CGui.S.B, true, false, 99999f, null, 5f);
						}
					}
				}
			}
		}
		GUI.color = Color.white;
		CGui.SetFontSize(0f, global::b.p.b);
	}

	internal void SetToolTipGT(string TextCode)
	{
		this.SetToolTip(CMenuSys.GetText(TextCode, true, 0));
	}

	internal void SetToolTip(string Str)
	{
		// Breaks the text at 40 characters per line before showing it.
		CGui.SetToolTip(CToo.BreakLine(Str, 40, null), global::b.p.a, true, false);
	}

	private void DraggableAbility(CAbilityDesc Ab, Rect Zone)
	{
		// The slot is drawn in style r.B while CInput.B holds, otherwise r.A.
		if (CInput.B)
		{
			CGui.DrawTexture(Zone, CGui.q.V, CGui.r.B);
		}
		else
		{
			CGui.DrawTexture(Zone, CGui.q.V, CGui.r.A);
		}
		if (CInput.awi)
		{
			CAncestor.t abilityIndex = this.anv.GetAbilityIndex(Ab);
			// Clicking the selected ability deselects it; clicking another selects it and records
			// anv in aox. Either way, cjz is cleared.
			if (abilityIndex != this.aow.A)
			{
				this.aow.A = abilityIndex;
				this.aox = this.anv;
			}
			else
			{
				this.aow.A = CAncestor.t.A;
			}
			this.aow.cjz = null;
		}
	}
}
