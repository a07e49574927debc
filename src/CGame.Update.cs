/*
 * The partial CGame MonoBehaviour runs the main game loop. Update handles hotkeys, the start-up
 * countdown in aqb, pause-aware timing, mouse look and movement commands, then places the camera
 * through UpdateCamera. FixedUpdate advances the fixed game clock ale by 1/60 per call and
 * processes dying mobs, timed switches, generators, lifts, the party and the levels.
 * SetActivePause sets Time.timeScale and resets aln, and Update measures real elapsed time against
 * aln whenever time is frozen. Settings and difficulty values go into the ajn store, which
 * UpdateIni writes out on quit and on destroy.
 */
using UnityEngine;
using UnityEngine.Analytics;
using System;
using System.Collections.Generic;
using UnityStandardAssets.ImageEffects;
using a;
using b;
using c;
using d;

internal partial class CGame: MonoBehaviour {
	/// <summary>
	/// Settings are written first, then the user character and the achievement stats.
	/// </summary>
	private void OnApplicationQuit() {
		UpdateIni(true);

		ajd.SaveUserCharacter();
		CAchievements.StoreStats();
  }
//=============================================================================================
	private void OnDestroy() {
		// Settings are written here as well as on quit, so they also persist when the scene is
		// unloaded.
		UpdateIni(false);
	}
//---------------------------------------------------------------------------------------------
	internal void UpdateIni(bool Save = false) {
		// Nothing is written until ajn exists and m_Initial is set. Each image effect is checked
		// on its own, so a missing effect leaves its stored value unchanged.
		if(ajn != null && m_Initial) {
			if(ann != null) ajn.SetValue("Video", "Bloom", ann.enabled);
			if(anp != null) ajn.SetValue("Video", "Ssao", anp.enabled);
			if(ano != null) ajn.SetValue("Video", "Fsaa", ano.enabled);
			ajn.SetValue("Video", "VSync", QualitySettings.vSyncCount);
			ajn.SetValue("Video", "Deferred", ald.renderingPath == RenderingPath.DeferredLighting);
			// MotionBlur stores ans rather than anr.MotionScale, because SetActivePause zeroes
			// MotionScale while paused; saving during a pause still keeps the user's value.
			ajn.SetValue("Video", "MotionBlur", ans);
			CInput.Save(ajn);

			ajn.SetValue("Game", "DevMode", m_DevMode);
			// GhostMode is not saved while a dialog runs with ghostModeSaved set.
			if(!akq.IsDialogRunning() || !akq.dialog.ghostModeSaved) {
				ajn.SetValue("Game", "GhostMode", m_GhostMode);
			}
			ajn.SetValue("Game", "CheckNewVersion", CheckNewVersion);
			ajn.SetValue("Game", "ShowFps", m_ShowFps);
			ajn.SetValue("Game", "Analytics", m_Analytics);
			ajn.SetValue("Game", "AutoMapping", AutoMapping);
			ajn.SetValue("Menu", "Lang", m_Language);
			// The float GUI scales are cast to double before they are stored.
			ajn.SetValue("Gui", "UpperScale", (double)aoi);
			ajn.SetValue("Gui", "CenterScale", (double)aoj);
			ajn.SetValue("Gui", "BottomScale", (double)aoh);

			ajn.SetValue("Dungeon", "Name", CGameState.B);
			ajn.SetValue("Dungeon", "StartLevel", CGameState.arv);

			// Enum settings are stored as their int values.
			ajn.SetValue("Controls", "BufferMode", (int)ako.CommandBufferingMode);
			ajn.SetValue("Controls", "Bobbing", m_Bobbing);
			ajn.SetValue("Controls", "AutoCenterMouse", (int)m_AutoCenterMouse);

			ajn.SetValue("Gui", "CombatLogTotal", m_CombatLogTotal);
			ajn.SetValue("Gui", "CombatLogAverage", m_TimeToDisplay);
			ajn.SetValue("Gui", "CombatLogHistory", m_LogHistory);
			ajn.SetValue("Gui", "CombatLogMode", (int)m_CombatLogMode);
			ajn.SetValue("Gui", "CombatLogBack", m_CombatLogBack);

			// Every value above goes out in this single Save call.
			ajn.Save();
		}
	}
//=============================================================================================
	static internal float GetScale(float Coeff, float[] Scale) {
		// Scale is read as flat (x, y) pairs with ascending x, so it needs an even length of at
		// least 2. Below the first x it returns the first y; past the last x it returns the last
		// y. Example: {0,1, 2,3} with Coeff 1 fails at I=0, matches at I=2, and gives Lerp(1, 3,
		// 0.5) = 2.
		for(int I = 0;I < Scale.Length;I += 2) {
			float XCoeff = Scale[I];
			if(Coeff <= XCoeff) {
				if(I == 0) return Scale[I + 1];
				float YCoeff = Scale[I - 2];
				return Mathf.Lerp(Scale[I - 1], Scale[I + 1], (Coeff - YCoeff)/(XCoeff - YCoeff));
			}
		}
		return Scale[Scale.Length - 1];
	}
//---------------------------------------------------------------------------------------------
	internal void UpdateDifficulty() {
		// When anb.aqi is set, anb.a and anb.B are derived from anb.A through the two curves;
		// otherwise they keep their current values.
		if(anb.aqi) {
			anb.a = GetScale(anb.A, m_TimeInterval);
			anb.B = GetScale(anb.A, m_TimeIntervalSquared);
		}

		// Each non-null slot of CDictionary.A is re-initialised by index after the scales change.
		for(int I = 0;I < CDictionary.A.Length;I++) {
			if(CDictionary.A[I] != null) CDictionary.Init(I);
		}

		// These values only go into ajn; they reach disk on the next ajn.Save in UpdateIni.
		ajn.SetValue("Difficulty", "Global", anb.A);
		ajn.SetValue("Difficulty", "AutoScale", anb.aqi);
		ajn.SetValue("Difficulty", "HpScale", anb.a);
		ajn.SetValue("Difficulty", "DpsScale", anb.B);
		ajn.SetValue("Difficulty", "Level", anc);
	}
//=============================================================================================
	static internal float GetDualRand(float Delta) { return UnityEngine.Random.Range(-Delta, Delta); }
	/// <summary>
	/// Random.value is in [0, 1] inclusive, so the result lies in [0, Delta].
	/// </summary>
	static internal float GetRand(float Delta) { return UnityEngine.Random.value*Delta; }
	/// <summary>
	/// The int overload of Random.Range excludes its upper bound, giving 0 to Delta-1.
	/// </summary>
	static internal int GetRand(int Delta) { return UnityEngine.Random.Range(0, Delta); }
	static internal float GetRand() { return UnityEngine.Random.value; }
	/// <summary>
	/// The sound engine unbinding happens at once, even when destruction is delayed.
	/// </summary>
	static internal void Delete(GameObject Obj, float Delay = 0f) {
		CSoundEngine.Unbound(Obj);
		if(Delay > 0f) Destroy(Obj, Delay);
		else Destroy(Obj);
	}
	/// <summary>
	/// Objects carrying CSelfDestroy manage their own lifetime and are left alone.
	/// </summary>
	static internal void DestroyPS (GameObject Obj) {
		if(Obj.GetComponent<CSelfDestroy>() != null) return;

		ParticleSystem PS = Obj.GetComponentInChildren<ParticleSystem>();
		// The delay covers the last particle emitted, e.g. duration 2 + delay 0.5 + lifetime 1 =
		// 3.5 s. Only the first ParticleSystem found is considered, and 3 s is used when there is
		// none.
		if(PS != null) Destroy(Obj, PS.duration + PS.startDelay + PS.startLifetime);
		else Destroy(Obj, 3f);
	}
	internal CCombatEvent NewCombatEvent(CEntity Attacker, CAncestor Target, CAbilityDesc Ab, global::B.j DamageType, CItemDesc ItemDesc = null, global::B.K AttackResult = global::B.K.D) {
		// alu is used as a ring of pooled events and alv wraps after 100, so alu needs at least
		// 100 entries. A returned event is reinitialised and handed out again 100 calls later.
		CCombatEvent FRV = alu[alv++];
		if(alv >= 100) alv = 0;
		FRV.Init(ale, Attacker, Target, Ab, DamageType, ItemDesc, AttackResult);
		return FRV;
	}
	internal bool DropToInventory(CItem Item, bool Force = false) {
		// The item is only added while akw is set or Force is passed. InventoryWeight grows only
		// when AddToInventory accepts the item.
		if(akw || Force) {
			bool TT = ako.AddToInventory(Item);
			if(TT) {
				ako.InventoryWeight += Item.axi.ayi;
				return true;
			}
		}
		return false;
	}
//=============================================================================================
	static internal TType GetComponentInChildren<TType>(Transform t) where TType : Component {
		// A depth-first search checks t itself, then each child subtree in order, and returns the
		// first match. It makes no active-state check, so inactive children are searched too.
		TType FRV = t.GetComponent<TType>();
		if(FRV != null) return FRV;

		var N = t.childCount;
		for(int I = 0;I < N;I++) {
			FRV = GetComponentInChildren<TType>(t.GetChild(I)); 
			if(FRV != null) return FRV;
		}
	
		return (TType)(object)null;
	}
//=============================================================================================
	internal void GameOver() {
		// The track always plays. Outside dev mode, all records the game-over time; aod starts at
		// the current eye height and aoc at zero, and UpdateCamera then drops the camera from
		// there.
		CSoundEngine.PlayTrack("GameOver");
		if(m_DevMode) return;

		all = ale;
		aod = 1.7f - ((CGroup)ako).D;
		aoc = 0f;
	}
//=============================================================================================
	internal void AnalyticEvent(string Event, string Detail) {
		// One dictionary is reused and overwritten on every call.
		if(!m_Analytics) return;

		if(m_EventData == null) m_EventData = new Dictionary<string, object>(10);

		m_EventData["Diff"] = anc;
		// Scales are sent as percentages, e.g. 1.25 becomes 125. Time is ali, which accumulates
		// seconds, divided by 60.
		m_EventData["xHP"] = Mathf.RoundToInt(anb.a * 100f);
		m_EventData["xDmg"] = Mathf.RoundToInt(anb.B * 100f);
		m_EventData["Time"] = (int)(ali/60d);
		m_EventData["AvrLvl"] = ako.AverageLevel;

		// Detail is appended only when akp.m_FileName is "Guardians"; for other names it is
		// dropped.
		if(akp.m_FileName == "Guardians") Event += "." + Detail;
		Analytics.CustomEvent(akp.m_FileName + "." + Event, m_EventData);
	}
//=============================================================================================
	internal CDot FindAbilityCarrier(CAbilityDesc Ab, CEntity Owner) {
		// The loop runs once past the last party member, and that extra pass scans amf. N is read
		// before the match test so the walk does not depend on D afterwards.
		for(int I = 0;I <= ako.bvt.Length;I++) {
			CDotList CL = I < ako.bvt.Length? ako.bvt[I].cjm: amf;
			for(CDot D = ((CChainList)CL).A as CDot, N = null;D != null;D = N) {
				N = ((CChainElement)D).a as CDot;
				if(D.aeq == Ab && D.aeo == Owner) return D;
			}
		}
		return null;
	}
//=============================================================================================
	private void Update() {
		// Frames where the screenshot key is pressed capture the image. The name stays in aob, and
		// the notification is posted on a later frame.
		if(CInput.GetKeyDown(t.J)) CGui.ats = !CGui.ats;
		if(CInput.GetKeyDown(t.i)) {
			aob = CTooFile.GetNumeratedName("Screenshot.png", 9999);
			// The second argument is Unity's supersize factor, read from the ini with a default of
			// 1.
			UnityEngine.Application.CaptureScreenshot(aob, ajn.GetInt("Game", "ScreenshotSizeX", 1));
		}
		else if(aob != null) {
			if(ajn.GetBool("Gui", "ShotNotification", true)) akq.AddNotification("Screenshot", aob);
			aob = null;
		}

		// While aqb is non-negative, sequential loading or the value 101 skips the rest of Update.
		// The frame that brings aqb to 0 runs the start-up actions once; the next frame takes it
		// to -1.
		if(aqb >= 0) {
			if(SequentialLoadingInProgress()) return;
			if(aqb == 101) return;

			aqb--;

			if(aqb == 0) {
				if(!CGameState.arz && !aks) ako.ActivateMyCell();
				foreach(CDying I in ama) {
					// Animations of dying mobs are set to AlwaysAnimate so they keep playing when
					// culled.
					Animation[] A = I.Mob.afp.GetComponentsInChildren<Animation>();
					for(int N = 0;N < A.Length;N++) A[N].cullingType = AnimationCullingType.AlwaysAnimate;
				}
				if(aks) amu.SetCurrentLevel(amu.C, true);
				else {
					if(!m_ResumeSaveGame) {
						if(CGameState.arz) {
							SetActivePause(z.A, false, true);
							GiveExtraGear();
						}
		            else if(alm == z.B && !CGui.atg.ate) {
							if(!akq.IsDialogRunning() || CGameState.arv >= 0) akf.EnterMenu(global::c.c.G);
						}
					}
				}
				if(s) akf.WarningGT("LoadCrashed", null);
			}
		}

		float Dt;
		// With time frozen, Time.deltaTime is zero, so Dt is taken from real time since aln, and
		// aln moves forward each frame. alg advances only when no menu is open.
		if(ActivePaused() || CMath.Same(Time.deltaTime, 0f)) {
			Dt = Time.realtimeSinceStartup - aln;
			aln = Time.realtimeSinceStartup;
			if(!akf.Active()) alg += Dt;
			SetFrost(alo, 0f);
			alo += Dt;
		}
		else {
			Dt = Time.deltaTime;
			if(O) {
				// After a pause has set O, the second argument grows at 2.5 times the real seconds
				// since aln was last set by SetActivePause.
				SetFrost(alo, (Time.realtimeSinceStartup - aln)*2.5f);
				alo += Time.deltaTime;
			}
		}

		// ali advances by Dt whether or not the game is paused.
		ali += Dt;

		akd.Update(Dt);

		UpdateVisibility();

		if(CInput.GetKeyDown(t.e)) {
			if(akf.MenuContext != 0 && akf.MenuContext != global::c.c.J && alm != z.B) {
				if(akf.Active()) {
					akf.MenuExit();
					if(akt) CGui.LockCursor(true);
				}
				else if(k) ShowExtra(false, CGame.a.C);
				else if(CGui.atg.ate) akq.Skip();
				else OpenInGameMenu();

				if(amu != null) amu.bjz = true;
			}
		}

		if(Input.anyKeyDown) {
			// Key codes 0 to 511 are scanned and the lowest pressed code is stored in akx.
			for(int I = 0;I < 512;I++)
			if(Input.GetKeyDown((KeyCode)I)) {
				akx = (KeyCode)I;
				break;
			}
		}

		// While aks is set or a menu is open, everything below is skipped, including UpdateCamera.
		if(aks || akf.Active()) return;
//#################################################################################################
		if(j) {
			// The auto-save request j is consumed once.
			j = false;
			Save("Auto");
		}
//#################################################################################################
		if(CInput.GetKeyDown(t.F)) {
			// With a mob selected, the key cycles through its MobGroup chain. With Shift it moves
			// to A, or wraps to the chain's last element by walking a from the head; without Shift
			// it moves to a, or wraps to the head. With no mob selected, ako.GetTarget runs
			// instead.
			if(CGuiSelectable.A != null && CGuiSelectable.A.avz.afr == CEntity.T.C) {
				CMob M = CGuiSelectable.A.avz as CMob;
				if(CGui.ShiftDown()) {
					if(((CChainElement)M).A == null) {
						M = M.MobGroup.bun.A as CMob;
						for(;((CChainElement)M).a != null;M = ((CChainElement)M).a as CMob);
					}
					else M = ((CChainElement)M).A as CMob;
				}
				else M = (M.a != null? M.a: M.MobGroup.bun.A) as CMob;

				(M.afv as CGuiSelectable).SetSelection();
			}
			else ako.GetTarget();
		}
//#################################################################################################
		if(CGameState.asa && CInput.GetKeyDown(t.aj)) {
			Application.LoadLevel("MapEditor");
			return;
		}

		// While orbiting, the rest of Update is skipped.
		if(AllowDev) {
			if(CInput.GetKeyDown(t.ak)) {
				if(alc.acd) alc.StopOrbiting();
				else alc.StartOrbiting(transform.position, 0f);
			}
			if(alc.acd) return;
		}
//#################################################################################################
		if(GuiTargeting() && CInput.UseRightButtonUp()) ClearGuiTargeter();
		alz = GetMouseOver();
//#################################################################################################
		if(CInput.c) {
			// Pitch is clamped to ±85 and CInput.d flips the vertical axis.
			if(akt || (!CGui.IsMouseOnGui() && CInput.b && akq.mouseLook)) {
				float K = alc.b*CInput.awt;
				als.y += Input.GetAxis("Mouse X")*K;
				als.x = Mathf.Clamp(als.x + Input.GetAxis("Mouse Y")*K*(CInput.d? 1f: -1f), -85f, +85f);

				// The press records the starting angles alt and the entity under the mouse in aly,
				// keeping aly only for entity kinds C and B.
				if(CInput.UseRightButtonDown()) {
					akt = true;
					alt = als;
					aly = alz;

					if(aly != null && aly.avy != CGuiEntity.s.C && aly.avy != CGuiEntity.s.B) aly = null;
					aku = false;
				}

				if(aku) CGui.LockCursor(true);
				// Turning more than 1 on either axis makes the press a drag: aly is cleared so the
				// release will not act on it, and aku locks the cursor.
				if(Mathf.Abs(als.y - alt.y) > 1f || Mathf.Abs(als.x - alt.x) > 1f) {
					aly = null;
					aku = true;
				}

				akv = i = false;
			}
		}
		else {
			// On release, an aly that was not dragged away is acted on: a mob is selected and
			// command d is processed, while a grabbable item is taken. Z.c items go to the key
			// ring; other items leave the cell only if the forced inventory drop succeeds.
			if(akt) {
				if(CInput.C && aly != null) {
					if(aly.avy == CGuiEntity.s.C) {
						if(aly.avz.afr == CEntity.T.C) {
							(aly as CGuiSelectable).Select();
							ako.Process(global::c.j.d, true, false, 0f);
						}
					}
					else if(aly.avy == CGuiEntity.s.B && aly.avz.afr == CEntity.T.a) {
						CGuiItem GI = aly as CGuiItem;
						if(GI.Grabbable()) {
							GI.UnclickHolder();
							CItem Item = aly.avz as CItem;
							if(Item.axi.axt == CItemDesc.Z.c) { CGuiItem.TakeFromCell(Item); ako.AddToKeyRing(Item); }
							else if(DropToInventory(Item, true)) CGuiItem.TakeFromCell(Item);
						}
					}
				}
				// alh = ali schedules the recentring done while paused below.
				akv = true;
				alh = ali;
				CGui.LockCursor(false);
				if(m_AutoCenterMouse == global::B.A.a) i = true;
			}
		}

		UpdateCamera();
//#################################################################################################
		if(CInput.D) {
			// Active pause toggles between z.A and z.a, unless a dialog runs or the state is z.B.
			if(!akq.IsDialogRunning() && alm != z.B) SetActivePause(alm == z.A? z.a: z.A);
		}

		if(ActivePaused()) {
			// FixedUpdate does not run while Time.timeScale is 0, so recentring is repeated here
			// once for each 1/60 s of ali past alh.
			while(akv && ali > alh) {
				RecenterCursor();
				alh += 1f/60f;
			}
		}
//#################################################################################################
		if(akq.IsDialogShown()) {
			// A shown dialog blocks movement commands. While it runs, RollCredits advances with
			// Dt.
			if(akq.IsDialogRunning()) akq.dialog.RollCredits(Dt);
		}
		else {
			if(!ActivePaused()) ProcessCommand();
		}

		if(Input.anyKeyDown && ako.PlayerControlled && app == null) {
			for(int I = 0;I < 4;I++) {
				// Four consecutive keys from t.c map to CGame.a values 0 to 3. Pressing the key of
				// the extra already shown (akz while k is set) closes it.
				if(CInput.GetKeyDown(t.c + I)) {
					if(I != (int)akz || !k) ShowExtra(true, (CGame.a)I);
					else ShowExtra(false, CGame.a.C);
				}
			}

			for(int I = 0;I < 4;I++) {
				if(CInput.GetKeyDown(t.f + I)) {
					// Four keys index ako.bvt[0..3] directly.
					if(GuiTargeting()) SelectTargetedToon(ako.bvt[I]);
					else SelectToon(ako.bvt[I]);
				}
			}
//#####################################################
			if(CInput.GetKeyDown(t.h) && CanSave()) Save("Quick");
//#####################################################
			if(CInput.GetKeyDown(t.I)) {
				// Quick-load reloads the LastSave file, or opens menu k when akf reports the file
				// as locked. asb is set first when nobody is alive.
				string FN = ajn.GetString("Game", "LastSave");
				if(FN != null) {
					if(!akf.IsLocked(FN)) {
						if(ako.NbAlive == 0) CGameState.asb = true;
						CGameState.m_SaveName = FN;
						Application.LoadLevel("Game");
					}
					else akf.EnterMenu(global::c.c.k);
				}
			}
//#####################################################
			if(CInput.GetKeyDown(t.b)) SetGuiTargeter(ako.QuickConsumableA);
			if(CInput.GetKeyDown(t.C)) SetGuiTargeter(ako.QuickConsumableB);
		}
	}
//=============================================================================================
	private void UpdateCamera() {
		// Outside game over, the eye sits 1.7 - D above ako.ast.
		Vector3 P = ako.ast;

		float NearOffset = ald.nearClipPlane*1.4f;
		if(all <= 0d) P.y += 1.7f - ((CGroup)ako).D;
		else {
			// After game over, aod falls at half of 9.81.
			aoc -= 9.81f*Time.deltaTime*0.5f;
			aod += aoc*Time.deltaTime;
			// The floor is NearOffset, 1.4 times the near clip plane. A fall faster than -0.5
			// bounces back at 20%, e.g. -2 becomes 0.4; a slower one stops.
			if(aod <= NearOffset) {
				if(aoc < -0.5f) aoc *= -0.2f;
				else aoc = 0f;

				aod = NearOffset;
			}
			P.y += aod;
		}

		transform.position = P + ako.asu*ako.HeadMotion;

		// A scripted look overrides als and sets akt.
		if(akq.Looking()) {
			Quaternion R = akq.GetLook(ali);
			als.x = akq.lookPitch;
			als.y = akq.lookYaw;
			transform.rotation = ako.asu*R;
			akt = true;
		}
		else if(ajz > 0f) {
			// Whichever of the slerp (fraction 1-ajz) or RotateTowards (at most 1-ajz*0.5 degrees)
			// lands closer to the target is used, so each step takes the larger of the two moves.
			Quaternion RotDest = Quaternion.Euler(als);
			Quaternion P1 = Quaternion.Slerp(aog, RotDest, 1f - ajz);
			Quaternion P2 = Quaternion.RotateTowards(aog, RotDest, 1f - ajz*0.5f);

			if(Quaternion.Angle(RotDest, P1) < Quaternion.Angle(RotDest, P2)) aog = P1;
			else aog = P2;

			transform.rotation = ako.asu*aog;
		}
		else transform.rotation = ako.asu*Quaternion.Euler(als);

		if(m_DevMode) {
			aoa += CInput.GetAxis(t.aT, t.at)*Time.deltaTime;
			transform.position += CLevel.GetDir(ako.aso.bek)*aoa;
		}

		// X is the requested lean; -1 means none.
		float X = -1f;

		if(all <= 0d) {
			// Leaning is considered only past 45 of pitch, with a facing cell and FallSpeed 0.
			if(Mathf.Abs(als.x) > 45f && ako.FacingCell != null && ako.FallSpeed == 0f) {
				float VH = ako.ast.y + 1.7f;
				bool TF = false;
				if(als.x > 0f) {
					float GH0 = akp.GetGlobalHeight(ako.aso, VH, v.C, false);
					float GH1 = akp.GetGlobalHeight(ako.bww, VH, v.C, false);
					float GH1A = akp.GetGlobalHeight(ako.bww, VH, v.C, true);
					bool F = false;
					if(GH1A >= VH) {
						if(ako.asr.bdn[(int)ako.aso.bek].IsFlag(CLevel.e.F.E) || ako.FacingCell.bdn[(int)ako.bww.bek].IsFlag(CLevel.e.F.E)) TF = F = true;
						else if(VH > GH0 + NearOffset && VH > GH1 + NearOffset) {
							float GH0A = akp.GetGlobalHeight(ako.bww, VH, ako.aso.bek, false);
							float VHC = Mathf.Lerp(VH, (float)GH0A, 0.333f);
							if(VHC < Mathf.Max(GH0, GH1) + 0.3f) F = true;
						}

						// Positive pitch maps 45..90 onto 0..1, e.g. 67.5 gives 0.5.
						if(F) X = (als.x - 45f)/45f;
					}
				}
				else {
					float GH0A = akp.GetGlobalHeight(ako.aso, VH, v.C, true);
					float GH1A = akp.GetGlobalHeight(ako.bww, VH, v.C, true);
					float GH1B = akp.GetGlobalHeight(ako.bww, VH, ako.aso.bek, true);
					bool F = false;

					float GH = Mathf.Min(GH0A, GH1A);

					if(GH1A < GH0A + 1.5f) {
						if(VH < GH0A && VH < GH1A) {
							float VHC = Mathf.Lerp(VH, GH1B, 0.333f);
							if(VHC > GH - 0.3f) F = true;
						}
					}
					else {
						float GH1 = akp.GetGlobalHeight(ako.bww, VH, v.C, false);
						if(GH1 < VH - 0.75f) F = true;
					}

					if(F && GH > VH + 0.25f) {
						// Negative pitch maps the same way, e.g. -67.5 gives 0.5.
						X = (45f + als.x)/-45f;
					}
				}
				if(X > 0f) {
					// The lean is cut to 35% unless TF is set and the facing side is blocked by a
					// non-door, a door whose bay.bbb is not X.B, or a blocking bdo entry on either
					// cell.
					if(!TF && (ako.asr.bdn[(int)ako.aso.bek].Blocking() && (!ako.asr.bdn[(int)ako.aso.bek].IsDoor(true) || ako.asr.bdn[(int)ako.aso.bek].bay.bbb != global::b.X.B) || (ako.FacingCell.bdn[(int)ako.bww.bek].Blocking() && (!ako.FacingCell.bdn[(int)ako.bww.bek].IsDoor(true) || ako.FacingCell.bdn[(int)ako.bww.bek].bay.bbb != global::b.X.B) || (ako.asr.bdo[(int)ako.aso.bek*2].IsBlocking() || ako.FacingCell.bdo[(int)ako.bww.bek*2].IsBlocking())))) {
						X *= 0.35f;
					}
					// Unscaled time keeps the lean moving while paused. aoe approaches X at 2 per
					// second, and aof follows more slowly as aoe grows.
					aof = Vector3.Lerp(aof, CLevel.GetDir(ako.aso.bek), 1f - aoe*0.95f);
					aoe = Mathf.MoveTowards(aoe, X, Time.unscaledDeltaTime*2f);
				}
			}
		}

		// The offset reaches at most 1.8 along aof, and it decays whenever no lean is requested.
		if(aoe > 0f) {
			transform.position += aof*aoe*1.8000001f;
			if(X <= 0f) aoe -= Time.unscaledDeltaTime*2f;
		}
	}
//=============================================================================================
	internal void OpenInGameMenu(global::c.c Menu = global::c.c.B) {
		// The menu freezes time and sound without changing the active-pause state alm.
		akf.EnterMenu(Menu);
		Time.timeScale = 0.0f;
		CSoundEngine.Pause(true);
		CGui.LockCursor(false);
	}
//=============================================================================================
	internal void SetActivePause(z NewState = z.a, bool ForceChange = false, bool PlaySound = true) {
		// Nothing happens unless the state changes or ForceChange is set. aln is reset so that
		// Update's real-time Dt excludes time from before the switch.
		if(NewState != alm || ForceChange) {
			alm = NewState;
			bool P = ActivePaused();
			Time.timeScale = P? 0f: 1f;

			CSoundEngine.Pause(P);
			aln = Time.realtimeSinceStartup;

			if(P) {
				if(PlaySound) CSoundEngine.Play2D("Action", "Freeze");

				if(anq != null && this.P) {
					// anq is only enabled here and is not disabled on resume.
					anq.enabled = P;
				}	
				alo = 0f;
				SetFrost(alo, 0f);
				O = true;
				// anr.MotionScale is zeroed while paused and restored from ans, the MotionBlur setting
				// saved to the ini.
				anr.MotionScale = 0f;
				ako.LastUpdateTime = ale;
			}
			else {
				CSoundEngine.Stop("Action", "Freeze");
				anr.MotionScale = ans;
			}
		}
	}
//=============================================================================================
	private void FixedUpdate() {
		// && binds tighter than ||, so only the B menu context blocks the step. Waiting for a
		// dialog, having no levels, or aqb of 1 or more also skips it.
		if(akf.Active() && akf.MenuContext == global::c.c.B || akq.WaitingForDialog() || akp.m_Levels == null || aqb >= 1) return;
		EnterLoop(D.A);

		// The J menu opens 3.5 s of game time after game over.
		if(all > 0d && ale > all + 3.5 && !akf.Active()) akf.EnterMenu(global::c.c.J);

		// When the animation is playing, the fade covers at most the last 2.5 s: et 4 and pt 3
		// give Prelude 2.5, StartFade 1.5 and a coefficient of 0.6. pt and et stay at 1 when it is
		// not playing.
		for(CDying I = ama.A as CDying;I != null;I = I.a as CDying) {
			CMob M = I.Mob;
			float pt = 1f, et = 1f;
			if(M.AnimCtrl.IsPlaying()) {
				M.GetAnimState(out pt, out et);
				if(M.m_DeathFxCreation != V.B && et >= 0f) {
					float Total = et;
					if(pt < Total) {
						float Prelude = Mathf.Min(2.5f, Total);
						float StartFade = Total - Prelude;
						if(pt >= StartFade) M.SetDyingCoeff((pt - StartFade)/Prelude, I.Materials);
					}
				}
			}
			// For V.A, the death delay counts down 1/60 per step, e.g. 0.5 takes 30 steps. Without
			// a delay, Dead fires within 1.25 s of the animation's end.
			if(M.m_DeathFxCreation == V.A) {
				if(M.m_DelayToDeath > 0f) {
					M.m_DelayToDeath = M.m_DelayToDeath - 1f/60f;
					if(M.m_DelayToDeath <= 0f) {
						M.m_DelayToDeath = 0f;
						M.Dying(false);
						M.Dead();
					}
				}
				else if(pt >= et - 1.25f && et >= 0f) M.Dead();
			}
			else {
				// Once the animation has stopped, the mesh is hidden and the state set to V.B. The
				// entry is removed only after no PlaygroundParticlesC remains under the object.
				if(M.m_DeathFxCreation != V.B && !M.AnimCtrl.IsPlaying()) {
					M.m_DeathFxCreation = V.B;
					M.HideMesh();
				}

				if(M.afp.GetComponentInChildren<ParticlePlayground.PlaygroundParticlesC>() == null) {
					ama.Remove(I);
					I.Uninit();
				}
			}
		}

		if(aks) return;

		// Mouse look turns the party toward yaw als.y through ako.Turn, except during a scripted
		// look or a camera blend.
		if(akt && !akq.Looking() && CMath.IsZero(ajz)) als.y = ako.Turn(als.y, 55f);

		if(akv) RecenterCursor();
		else if(i) RecenterCursorVertically();

		// alf keeps the previous time; ale and alg advance by 1/60 per call.
		alf = ale;
		ale += 1f/60f;
		alg += 1f/60f;

		amv++;

		// Every 5 s of ale, M is true for one step and CAncestor.C is incremented.
		if(ale > alj + 5d) {
			alj = ale;
			M = true;
			CAncestor.C++;
		}
		else M = false;

		// The loop stops at the first entry whose Delay is still ahead, so it relies on the list
		// being ordered by Delay. Next is read before AddDelayedSwitch(E, true) is applied to E.
		for(CDelayedSwitch E = m_SwitchList.A as CDelayedSwitch, Next;E != null;E = Next) {
			if(E.Delay > ale) break;
			Next = E.a as CDelayedSwitch;

			akp.Clicked(E.TargetLocation, E.TargetLocation.bek, E.Source, E.FlagA, E.FlagB, null, E.FlagC, false, E.Action);
			AddDelayedSwitch(E, true);
	    }

		for(CAGenerator G = m_GeneratorList.A as CAGenerator, Next;G != null;G = Next) {
			// Generators are handled the same way, keyed on bbn. Generate returning true re-adds
			// the generator; false removes it.
			if(G.m_GeneratorData.bbn > ale) break;
			Next = G.a as CAGenerator;
			if(G.m_GeneratorData.Generate(ale)) AddGenerator(G, true);
			else m_GeneratorList.Remove(G);
		}
//#####################################################
		for(CMovingLift L = m_MovingLiftList.A as CMovingLift, Next;L != null;L = Next) {
			Next = L.a as CMovingLift;
			// A lift whose Move returns false leaves the list and plays its stop sound.
			if(!L.Lift.Move()) {
				m_MovingLiftList.Remove(L);
				CSoundEngine.Play("Lift", "Stop", Vector3.zero, CBoundObj.Get(L.Lift.bbe));
			}
		}
//#####################################################
		amf.Process();
		ako.Process();
		if(CGuiItem.A != null) DragItem();

		ExitLoop(D.A);
		EnterLoop(D.a);
		for(int I = 0;I < akp.m_NbLevel;I++) akp.m_Levels[I].Process();
		ExitLoop(D.a);
	}
//=============================================================================================
	private void ProcessCommand() {
		// Z takes priority over X, and X over Y, so one command at most is issued per frame.
		global::c.j J = global::c.j.A;

		float X = CInput.GetAxis(t.L, t.k);
		float Y = CInput.GetAxis(t.j, t.K);
		float Z = CInput.GetAxis(t.M, t.l);

		bool FT = false;
		if(Z == 0f) {
			if(X == 0f) {
				if(Y != 0f) {
					// FT is true when the axis was zero or had the opposite sign last frame:
					// previous 0 and current 1 gives true, previous 1 and current 1 gives false.
					FT = alq*Y <= 0f;
					if(Y < 0f) J = global::c.j.b;
					else J = global::c.j.a;
				}
			}
			else {
				FT = alp*X <= 0f;
				if(X < 0f) J = global::c.j.C;
				else J = global::c.j.B;
			}
		}
		else {
			FT = alr*Z <= 0f;
			if(Z < 0f) J = global::c.j.c;
			else J = global::c.j.D;
		}

		// When CInput.B and CInput.c are both set and no item is being dragged, command j.a is
		// forced with FT false, overriding the axes.
		if(CInput.B && CInput.c && CGuiItem.A == null) {
			FT = false;
			J = global::c.j.a;
		}

		if(J != global::c.j.A) ako.Process(J, FT, false);

		// These axis values are kept for the next frame's FT test.
		alp = X;
		alq = Y;
		alr = Z;
	}

//=============================================================================================
	internal void AddDying(CMob Mob, float Delay) {
		// A mob without afp is ignored. Otherwise selection and every collider are disabled before
		// it joins ama, where FixedUpdate handles it.
		if(Mob.afp == null) return;
		CGuiSelectable S = Mob.afp.GetComponent<CGuiSelectable>();
		if(S != null) S.enabled = false;

		Collider[] Cols = Mob.afp.GetComponentsInChildren<Collider>();
		foreach(Collider C in Cols) C.enabled = false;

		Mob.m_DelayToDeath = Delay;
		ama.Add(new CDying(Mob));
	}
}
