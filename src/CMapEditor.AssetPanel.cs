/*
 * Draws the map editor's side panel and handles its camera controls, running once for each IMGUI
 * event that Unity delivers to OnGUI. Controls do not change the active state directly: the arrow
 * buttons and asset lists write "Needed" and "Next" values, and only a Repaint event copies them
 * into m_Type, the levels, the asset packs and the other active values. Between those two steps it
 * also rebuilds the 3D preview of the chosen asset and draws the per-brush tools and dungeon
 * commands through GuiExtraTool. The list of labels, m_tmpcomplements, is shared by the tile, mob
 * and item lists. It is rebuilt only when the values saved in the m_Prev* fields no longer match
 * the current ones. When bkc is non-zero, GuiConfirmMenu replaces the whole panel.
 */
using UnityEngine;

//----------------------------------------------------------------------------------
// Script  : CMapEditor
//----------------------------------------------------------------------------------

partial class CMapEditor : MonoBehaviour
{
    /// <summary>
    /// Layer indices below this count are tile layers: their assets come from env.mAllObjs, they
    /// get the scrolling asset list, and their previews play their particle systems. Indices from 6
    /// up, apart from Mobs, show only the first arrow button.
    /// </summary>
    const int TILE_LAYER_COUNT = 6;

    /// <summary>
    /// Unity calls this several times per frame, once per event. Work that must happen once per
    /// frame is therefore guarded by EventType.Repaint checks.
    /// </summary>
    void OnGUI()
    {
	    // Nothing is drawn until Game.aks is true and bhu.m_Levels exists.
	    if(!Game.aks || bhu.m_Levels == null) return;

	    // This is set only when a middle-button press ends within 3 pixels of where it began. It
	    // is handed to GuiCell in the Repaint pass near the end.
	    bool b_CancelRightClick = false;

	    // The level at index C is the one all grid sizes, clamps and tools below work on.
	    CLevel CurEdLevel = bhu.m_Levels[C]; // Get Current level

	    CGui.SetContext();
	    // While CGui.atf.acd is set, the panel is skipped entirely. Only an FPS overlay is shown,
	    // and a middle-button press leaves this state through StopOrbiting.
	    if(CGui.atf.acd)
	    {
		    // Every event except Repaint is dropped here, so the overlay text is drawn once per
		    // frame.
		    if(Event.current.type != EventType.Repaint) return;
		    if(!CGame.akf.Active() && CGame.m_ShowFps)
            {
                // The two camera angles are wrapped with % 360 and then rounded. For example,
                // 370.4 becomes 10 and -15.6 becomes -16, because the C# remainder keeps the sign
                // of the angle.
                CGui.Text("(" + Mathf.RoundToInt(CGui.mouse_browsing.angle_p % 360f) + " ; " + Mathf.RoundToInt(CGui.mouse_browsing.angle_t % 360f) + ") - " + CGame.ake.Get().ToString("f1") + " Fps", 5, 5, CGui.EAlign.Left, CGui.EAlign.Left, true, false);
            }
            Game.akq.OnGui(new Vector2(5.0f, 768.0f - 5.0f), 1.0f, 0f);

		    // Leaving this state restores the panel, marks the layout for recomputation,
		    // re-enables the panel texture, turns the editor light off and sets the far clip plane
		    // to 200. The preview camera is re-enabled only when no confirm menu is open (bkc ==
		    // 0).
		    if( UseMiddleButtonDown() )
            {
                CGui.atf.StopOrbiting();
                SetPanel();
                m_bSomethingChanged = true;
                PanelTexture.enabled = true;
                m_bEditorCamSet = true;
                SetEdLight(false);
			    Game.ald.farClipPlane = 200;
			    if(bkc == 0) s_EditorCamGui.enabled = true;
            }
		    return;
	    }

        // Camera dragging with the middle button is handled only in Repaint, so each frame moves
        // the camera at most once.
        if(Event.current.type == EventType.Repaint)
        {
            if(m_bMovingCameraWithMiddleMouseButton)
            {
                // On release, a press that never moved the camera (m_bEditorCamSet still false)
                // and travelled less than 3 pixels counts as a click. The check uses sqrMagnitude
                // < 9 to avoid a square root.
                if( UseMiddleButtonUp() )
                {
                    m_bMovingCameraWithMiddleMouseButton = false;
                    if(!m_bEditorCamSet)
                    {
                        Vector3 Diff = CGui.mouse_pos_in_screen - m_MouseScreenPosWhenPressed;
                        if(Diff.sqrMagnitude < 3*3) b_CancelRightClick = true;
                    }
                }
                else if(m_bMouseOnGround)
                {
                    // The drag is measured in grid cells from the cell under the mouse at press
                    // time. E and d move against the drag and are clamped. For example, with E = 5
                    // and Diff.x = 2, E becomes 3, kept within [-m_px + 1, mw - 2].
                    Vector3 Diff = GetCellUnderMouse() - m_CellWhenPressed;
                    if(Diff.x != 0 || Diff.z != 0)
                    {
                        E = Mathf.Clamp(E - (int) Diff.x, -m_px + 1, CurEdLevel.mw - 2);
                        d = Mathf.Clamp(d - (int) Diff.z, -m_pz + 1, CurEdLevel.mh - 2);

                        // Setting m_bEditorCamSet records that the drag moved the camera, so the
                        // release above will not cancel the right click.
                        m_bEditorCamSet = true;
                        SetCam();
                    }
                }
                else
                {
                    // If the mouse leaves the ground during a drag, the drag ends with no camera
                    // change.
                    m_bMovingCameraWithMiddleMouseButton = false;
                }
            }
            else if(UseMiddleButtonDown())
            {
                // A middle-button press starts a drag. m_bEditorCamSet is cleared, and the start
                // cell and screen position are stored for the release test and the cell deltas.
                m_bMovingCameraWithMiddleMouseButton = true;
                m_bEditorCamSet = false;
                m_CellWhenPressed = GetCellUnderMouse();
                m_MouseScreenPosWhenPressed = CGui.mouse_pos_in_screen;
            }
        }

        // Release keyboard focus on Enter and function keys
        if(Event.current!=null && Event.current.isKey)
        {
            // Return, KeypadEnter or F1 to F12 take keyboard focus away from any text field, so
            // those keys act as commands rather than text input.
            if(Event.current.keyCode == KeyCode.Return || Event.current.keyCode == KeyCode.KeypadEnter
                || (Event.current.keyCode >= KeyCode.F1 && Event.current.keyCode <= KeyCode.F12))
            {
                GUIUtility.keyboardControl = 0;
            }

            // Remember last key pressed
            if(Event.current.type == EventType.KeyDown && GUIUtility.keyboardControl == 0 && Event.current.keyCode != KeyCode.None)
            {
                // A key is stored only when no control has keyboard focus, so keys typed into a
                // text field never become PendingKey.
                PendingKey = Event.current.keyCode;
            }

        }

	    // Gui
	    GUI.depth = 3;

        // bjo is used only when its age is non-zero; otherwise the current level's own environment
        // supplies the assets.
        CEnv env = bjo.age == 0 ? CurEdLevel.mEnv : bjo;
	    // Runs only after a camera or panel change. It projects the panel's top-left screen corner
	    // to the world at CamHeight, moves it by one 3-unit cell on x and z, and projects it back.
	    // bjq and bjr become the screen width and height of one cell.
	    if(m_bSomethingChanged)
	    {
		    m_bSomethingChanged = false;
		    Vector3 v = CGui.ScreenToWorldPoint( new Vector3(CGui.leftsafety,768.0f,CamHeight) );
		    Vector3 w = v;
		    w.x += 3; w.z += 3;
		    w = CGui.WorldToScreenPoint(w);
		    bjq = w.x - CGui.leftsafety;
		    bjr = 768 - w.y;
		    // This is the right edge of the map view, just left of the panel, at the bottom of the
		    // screen. The world distance from the level start, divided by 3 units per cell and
		    // floored, gives the number of visible cells. For example, a span of 62 units gives
		    // 20.
		    v = CGui.ScreenToWorldPoint(new Vector3(1024 - PanelWidth - CGui.leftsafety, 0, CamHeight));
            m_GridWidth = Mathf.FloorToInt( (v.z - CurEdLevel.GetStartZ()) / 3);
            m_GridHeight = Mathf.FloorToInt( (v.x - CurEdLevel.GetStartX()) / 3) - 1;
    		// m_pz and m_px are taken from the unclamped counts before the clamps below. For
    		// example, m_GridWidth 20 with d 4 gives m_pz 16.
    		m_pz = m_GridWidth - d; // Move camera
	    	m_px = m_GridHeight - E + 1; // Move camera
	    	// Clamped counts never exceed the level size minus one, so a small level does not
	    	// report more visible cells than it has.
	    	m_GridWidth = Mathf.Min(m_GridWidth, CurEdLevel.mh - 1);
	    	m_GridHeight = Mathf.Min(m_GridHeight, CurEdLevel.mw - 1);
	    }

	    // Save old alignment for boxes
	    TextAnchor OldAlign = CGui.sdef.box.alignment;
	    // Box text is centred only while the panel draws. The previous alignment is restored near
	    // the end of the method.
	    CGui.sdef.box.alignment = TextAnchor.MiddleCenter;

	    // bnu is emptied each event. Whatever the calls below append is drawn beside the cursor at
	    // the end of the method.
	    bnu.Length = 0;

	    // Inside this group, rectangles are local to m_Area, which is why the preview rectangle
	    // later adds m_Area.x and m_Area.y back.
	    CGui.BeginGroup(m_Area);
            // Top buttons
            Rect Area = new Rect( m_Area.width * 0.05f, 5, m_Area.width * 0.9f, 20);
	        // Each event saves the live camera height for the current layer. Choosing a layer with
	        // button 0 then restores that layer's saved height.
	        CamHeights[(int)m_Type] = EditorCCamera.B;

	        // With a confirm menu open, it replaces the whole panel. The group is closed here, and
	        // the preview camera stays off.
	        if(bkc != 0)
	        {
                GuiConfirmMenu(Area, CurEdLevel);
		        CGui.EndGroup();
		        s_EditorCamGui.enabled = false;
	        }
	        else
	        {

	            // First buttons group
	            if(m_menu == 0)
	            {
	                // Up to seven arrow buttons are shown. Items show all seven except button 5
	                // for traps, and buttons 4 and 5 for anything but gear or weapons. Other
	                // layers show at most buttons 0 to 3, and Complements only 0 and 1. Layers
	                // from 6 up other than Mobs show only button 0. Button 2 is skipped on layer
	                // 0, Walls and Goal, and button 3 everywhere but Ground.
	                for(int i = 0; i < 7; i++)
	    	        {
						if(m_Type == CEnv.ELayer.Items)
	    	            {
                            if(m_ItemType == CItemDesc.EType.Trap) { if(i == 5) continue; }
                            else if(m_ItemType != CItemDesc.EType.Gear && m_ItemType != CItemDesc.EType.Weapon && (i == 4 || i == 5)) continue;
                        }
						else
	                    {
	                        if(i > 3) break;
	                        if(m_Type == CEnv.ELayer.Complements) { if(i >= 2) break; } // Only 2 first buttons
	                        else if(i >= 1 && (int)m_Type >= TILE_LAYER_COUNT && m_Type != CEnv.ELayer.Mobs) break;
	                        if(i == 2 && (m_Type == 0 || m_Type == CEnv.ELayer.Walls || m_Type == CEnv.ELayer.Goal)) continue;
	                        if(i == 3 && m_Type != CEnv.ELayer.Ground) continue;
	                        // For Mobs with entry 0 (no mob) selected, button 2 is replaced by an
	                        // empty row of the same height. The lower controls therefore do not
	                        // jump. Button 3 never reaches this check, because the line above
	                        // already skipped it.
	                        if(m_Type == CEnv.ELayer.Mobs && m_Selection[(int)m_Type][(int)m_CurAssetPack[(int)m_Type]] == 0 && i > 1)
		                    {
				                Area.y += Area.height + 5;
				                continue;
			                }
	                    }

	                    // These are the arguments handed to CGui.ArrowButton for this button. Each
	                    // case below overrides only the ones it needs.
	                    int Value = 0;
						int SubValue = 0;
	                    int MaxValue = 0;
		                string buttonstring = string.Empty;
		                string[] Array = null;
		                bool bZero = false;
		                int SubInc = 0;

	                    switch(i)
	                    {
			                // Button 0 chooses the brush layer from the 10 BrushTexts entries (0
			                // to 9). It writes m_TypeNeeded, and m_Type changes only on the next
			                // Repaint.
			                case 0:
				                Value = (int)m_TypeNeeded;
				                MaxValue = 9;
				                buttonstring = BrushTexts[(int)m_Type];
				                Array = BrushTexts;
				                break;

			                // For Items the range is 0 to 25, with SubInc set to C + 1 unless
			                // Value already equals it. For Mobs the maximum is the mob's bss *
			                // bst; for example, 3 and 4 give 12. The mob list row minus one
			                // indexes CGame.ajd.aqz. For Ground and Props the maximum is 2, for
			                // Deco 3, and other layers keep 0.
			                case 2:
				                Value = (int)m_ExtraAssetSpawn;
				                if(m_Type == CEnv.ELayer.Items)
				                {
					                MaxValue = 25;
					                buttonstring = CMenuSys.GetText(global::c.b.BE) + ": " + Value;
					                bZero = true;
					                SubInc = C+1;
					                if(Value == SubInc) SubInc = 0;
				                }
				                else if(m_Type == CEnv.ELayer.Mobs)
				                {
					                CMobDesc pMob = CGame.ajd.aqz[m_Selection[(int)m_Type][(int)m_CurAssetPack[(int)m_Type]] - 1];
					                MaxValue = pMob.bss * pMob.bst;
					                buttonstring = CMenuSys.GetText(global::c.b.z) + ": " + Value;
				                }
				                else
				                {
                                    switch(m_Type)
                                    {
                                        case CEnv.ELayer.Ground: case CEnv.ELayer.Props: MaxValue = 2; break;
                                        case CEnv.ELayer.Deco: MaxValue = 3; break;
                                    }
					                // The label is read from the committed
					                // m_CurEditedItemComponentHA, not from Value, so it shows the
					                // value in force.
					                buttonstring = CMenuSys.GetText(m_desc[(int)m_CurEditedItemComponentHA[(int) m_Type]]);
				                }
				                break;

			                // Button 1 is the item level (0 to 6) for Items, the mob level (1 to
			                // 20, labelled with the committed level) for Mobs, or one of two
			                // wall/ground choices for Complements. On any other layer it steps
			                // through the CMap.s_Envs indices, starting from bjo.age.
			                case 1:
				                if(m_Type == CEnv.ELayer.Items)
				                {
					                Value = m_LevelNeeded;
					                MaxValue = 6;
					                buttonstring = m_ddtext[Value];
					                Array = m_ddtext;
				                }
				                else if(m_Type == CEnv.ELayer.Mobs)
				                {
					                Value = m_LevelNeeded;
					                SubValue = 1;
					                MaxValue = 20;
					                buttonstring = "Level: " + m_CurEditedItemLevelsHA[(int)m_Type];
					                bZero = true;
					                SubInc = C+1;
				                }
				                else if(m_Type == CEnv.ELayer.Complements)
				                {
					                Value = m_LevelNeeded;
					                SubValue = 0;
				                    MaxValue = 1;
					                buttonstring = CMenuSys.GetText(sel_WallGround[Value]);
				                }
				                else
				                {
					                Value = bjo.age;
					                MaxValue = CMap.s_Envs.Length - 1;
					                buttonstring = bjo.sLocalizedTextName;
				                }
				                break;

			                // Button 3 is the toon (0 to 3, shown from 1) for trap items and blr
			                // (0 to 127) for other items. On Ground it is the asset pack (0 to 2),
			                // labelled from m_desccomplements.
			                case 3:
				                Value = (int)m_AssetPackNeeded;
				                if(m_Type == CEnv.ELayer.Items)
				                {
					                if(m_ItemType == CItemDesc.EType.Trap)
					                {
						                Value = ItemToon;
						                SubValue = 0;
						                MaxValue = 3;
						                buttonstring = CMenuSys.GetText(global::c.b.aa) + ": " + (Value+1);
						                bZero = true;
					                }
					                else
					                {
						                Value = blr;
						                MaxValue = 127;
						                buttonstring = CMenuSys.GetText(global::c.b.aV) + ": " + Value;
						                bZero = true;
						                SubInc = -1;
					                }
				                }
				                else
				                {
					                MaxValue = 2;
					                buttonstring = CMenuSys.GetText(m_desccomplements[Value]);
				                }
				                break;

			                // Button 4 is NextSlotIndex over m_itemtype for non-weapons, or the
			                // on-hand weapon slot (0 to 5) for weapons.
			                case 4:
				                if(m_ItemType != CItemDesc.EType.Weapon)
				                {
					                Value = NextSlotIndex;
					                MaxValue = m_itemtype.Length-1;
					                buttonstring = m_itemtype[Value];
					                Array = m_itemtype;
				                }
				                else
				                {
					                Value = (int)m_OnHandWeaponSlot;
					                MaxValue = 5;
					                buttonstring = CWeaponDesc.GetName(m_OnHandWeaponSlot);
					                bZero = true;
					                SubInc = MaxValue;
				                }
				                break;

			                // Button 5 is the gear part (0 to 6) for gear, or the weapon subtype
			                // over m_ssubtypetext for weapons.
			                case 5:
				                if(m_ItemType != CItemDesc.EType.Weapon)
				                {
					                Value = (int)m_GearPartNeeded;
					                MaxValue = 6;
					                buttonstring = m_itemslot[Value];
					                Array = m_itemslot;
				                }
				                else
				                {
					                Value = (int)m_ssubtype;
					                MaxValue = m_ssubtypetext.Length-1;
					                buttonstring = m_ssubtypetext[Value];
					                Array = m_ssubtypetext;
				                }
				                break;

			                case 6:
				                Value = (int)bly;
				                MaxValue = m_itemuseattr.Length-1;
				                buttonstring = m_itemuseattr[Value];
				                Array = m_itemuseattr;
				                break;

			                default:
				                buttonstring = CMenuSys.GetText(global::c.b.A);
				                break;
	                    }

	                    // The returned value becomes the new Value. Any change sets m_menu to
	                    // EMenu.Modified, so the checks against m_menu later in this event no
	                    // longer match 0.
	                    int val = CGui.ArrowButton(buttonstring, ref Area, Value, SubValue, MaxValue, 25, bZero, SubInc, Array, ref LayerVisible[i]);
	                    if(val != Value) { Value = val; m_menu = EMenu.Modified; }

		                // b_AllowedNumber is cleared only for Items in button 3, where Value is
		                // blr or a toon rather than an asset pack.
		                bool b_AllowedNumber = true;
	                    switch(i)
	                    {
			                case 0:
				                // The layer choice is only pending here. The camera, however,
				                // moves to that layer's stored height at once.
				                m_TypeNeeded = (CEnv.p)Value;
				                EditorCCamera.B = CamHeights[Value];
				                break;

			                case 2:
				                m_ExtraAssetSpawn = (EExtraSpawn)Value;
				                break;

			                case 1:
				                // For these three layers Value is a level. For Mobs, a change
				                // recomputes the level's total experience with the new value.
				                // Other layers swap bjo for bhu.GetEnv(Value) when the env index
				                // differs.
				                if(m_Type == CEnv.ELayer.Items || m_Type == CEnv.ELayer.Mobs || m_Type == CEnv.ELayer.Complements)
				                {
					                if(m_Type == CEnv.ELayer.Mobs && m_LevelNeeded != Value)
					                {
						                CalculateTotalXpInCurrentLevel(Value);
					                }
					                m_LevelNeeded = Value;
				                }
				                else if(Value != bjo.age) bjo = bhu.GetEnv(Value);
				                break;

			                case 3:
				                if(m_Type == CEnv.ELayer.Items)
				                {
									b_AllowedNumber = false;
					                if(m_ItemType == CItemDesc.EType.Trap) { ItemToon = Value; m_AssetPackNeeded = (EAssetPack)GetItemSubId(); }
					                else
					                {
										// When ArrowButton returns -1 for blr, a sub id is looked
										// up instead. This happens only if blr was 0 and an item
										// is chosen (m_ItemNum >= 0): the level is asked for the
										// first sub id still free for that item at m_ItemLevel.
										// Otherwise blr becomes 0.
										if(Value == -1)
										{
											if(blr == 0 && m_ItemNum >= 0)
											{
												CItemDesc pItemDesc = CGame.ajd.arf[(int)m_ItemType][m_ItemNum];
												Value = CurEdLevel.FindFirstAvailableSubId(pItemDesc, m_ItemLevel);
											}
											else Value = 0;
										}

					                    // The cast to sbyte holds, because the button's maximum of
					                    // 127 is the largest sbyte.
					                    blr = (sbyte)Value;
					                }
				                }
				                if(b_AllowedNumber) m_AssetPackNeeded = (EAssetPack)Value;
				                break;

			                case 4:
				                if(m_ItemType != CItemDesc.EType.Weapon)
				                {
					                // For traps, the slot index also takes effect at once, and the
					                // asset pack is re-derived from GetItemSubId, as with the toon
					                // in button 3.
					                NextSlotIndex = Value;
					                if(m_ItemType == CItemDesc.EType.Trap)
					                {
						                ItemSlotIndex = NextSlotIndex;
						                m_AssetPackNeeded = (EAssetPack)GetItemSubId();
					                }
				                }
				                else m_OnHandWeaponSlot = (CWeaponDesc.ce)Value;
				                break;

			                case 5:
				                if(m_ItemType != CItemDesc.EType.Weapon) m_GearPartNeeded = (CGearDesc.GearKind)Value;
				                else m_ssubtype = (CWeaponDesc.cf)Value;
				                break;

			                case 6:
				                bly = (CItemDesc.cb)Value;
				                break;
	                    }
	                }

	                // Groups of items
	                Object Item = null;
	                Rect r = new Rect();
	                // For tile layers, the list holds the environment's objects for the layer,
	                // plus leading entries that depend on GetStartIndex.
	                if((int)m_Type < TILE_LAYER_COUNT)
		                {
			                int len = env.mAllObjs[(int)m_Type].Length;
			                int len_all = len+1;

			                // len_all counts the rows for n running from start_n to len. For
			                // example, with 5 objects: start_n 0 gives 6 rows ("None" or "Random",
			                // then 5 names), start_n -1 gives 7 rows with an extra first label,
			                // and start_n 1 gives 5 names only.
			                int start_n = GetStartIndex(m_Type, m_CurAssetPack[(int)m_Type]);
			                len_all -= start_n;

			                // The list starts 5 pixels below the last button and is 200 pixels
			                // high. The frame rectangle r extends 2.5 pixels beyond it.
			                Area = new Rect( m_Area.width * 0.05f, Area.y + 5, m_Area.width * 0.9f, 200);
			                r = new Rect( m_Area.width * 0.025f, Area.y - 2.5f, m_Area.width * 0.95f, Area.height +2.5f);

			                Rect area = Area;
			                area.height = len_all * 25;

			                // Rebuilding the labels allocates strings, so it happens only when the
			                // layer, environment or asset pack changed, or the cache is empty. The
			                // mob and item lists overwrite the same cache and m_PrevType, which
			                // forces a rebuild on the next visit here.
			                if(m_Type != m_PrevType || env != m_PrevEnv || m_CurAssetPack[(int)m_Type] != m_PrevValue || m_tmpcomplements == null)
			                {
				                m_PrevType = m_Type;
				                m_PrevValue = m_CurAssetPack[(int)m_Type];
				                m_PrevEnv = env;

				                m_tmpcomplements = new string[len_all];
				                int local_n = 0;

				                bool none = NeedNone(m_Type, m_CurAssetPack[(int)m_Type]);

				                for(int n = start_n; n <= len; n++)
				                {
					                string val_to_copy;

					                if(n==-1)
					                {
						                val_to_copy = CMenuSys.GetText(global::c.b.a);
					                }
					                else if(n==0)
					                {
						                // Row 0 reads "None" only when NeedNone allows it and the
						                // list starts at 0. Otherwise it reads "Random".
						                val_to_copy = CMenuSys.GetText(none && start_n == 0 ? "None" : "Random");
					                }
						                else
					                {
						                // Row n names object n - 1, so a selection of n later maps
						                // back to mAllObjs[layer][n - 1].
						                val_to_copy = env.mAllObjs[(int)m_Type][n-1].name;
					                }

					                m_tmpcomplements[local_n++] = val_to_copy;
				                }
			                }

	                        GUIStyle MenuStyle = new GUIStyle(GUI.skin.button);
	                        MenuStyle.alignment = TextAnchor.MiddleLeft;

				                // The view is 200 pixels high and each row is 25, so more than 8
				                // rows scroll. The content is then narrowed by 13 pixels to leave
				                // room for the scrollbar.
				                if(m_tmpcomplements.Length > 8) area.width -= 13;
				                GUI.Box(CGui.AutoGetLocal(r), string.Empty);
				                m_Scroll[(int)m_Type] = GUI.BeginScrollView(CGui.AutoGetLocal(Area),m_Scroll[(int)m_Type],CGui.AutoGetLocal(area));
				                // The stored selection is clamped to the last row, so a shorter
				                // list after an environment change cannot index past its end.
				                int n1 = Mathf.Min(m_tmpcomplements.Length-1, m_Selection[(int)m_Type][(int)m_CurAssetPack[(int)m_Type]]);
				                // Selections are kept per layer and per asset pack, so each pack
				                // remembers its own choice.
				                m_Selection[(int)m_Type][(int)m_CurAssetPack[(int)m_Type]] = GUI.SelectionGrid(CGui.AutoGetLocal(area), n1, m_tmpcomplements, 1, MenuStyle);
				                GUI.EndScrollView();

				                int Selection = GetSelectedAssetNum(false);

				                // Selection 0 is the None/Random row, which has no object, so Item
				                // stays null and any old preview is removed below.
				                if(Selection > 0)
				                {
					                Item = env.mAllObjs[(int)m_Type][Selection-1];
				                }
		                }
		                else if(m_Type == CEnv.ELayer.Mobs)
		                {
			                // The mob list has row 0 for no mob, then one row per entry of
			                // CGame.ajd.aqz. Row n maps to aqz[n - 1].
			                int total = CGame.ajd.aqz.Length;
			                int total_all = total + 1;

			                Area = new Rect( m_Area.width * 0.05f, Area.y + 5, m_Area.width * 0.9f, 200 );
			                r = new Rect( m_Area.width * 0.025f, Area.y - 2.5f, m_Area.width * 0.95f, Area.height +2.5f );

			                Rect area = Area;
			                area.height = total_all * 25;

			                // Anything new ?
			                if(m_Type != m_PrevType || m_tmpcomplements == null)
			                {
				                m_PrevType = m_Type;

				                // Yes, fill it
				                m_tmpcomplements = new string[total_all];
				                m_tmpcomplements[0] = CMenuSys.GetText(global::c.b.a);

				                for(int n = 1; n <= total; n++)
				                {
					                string val_to_copy = CGame.ajd.aqz[n-1].sLocalizedTextName;
					                m_tmpcomplements[n] = val_to_copy;
				                }
			                }

							GUI.Box(CGui.AutoGetLocal(r), string.Empty);
							if(m_tmpcomplements.Length > 8) area.width -= 15;
							m_Scroll[(int)m_Type] = GUI.BeginScrollView(CGui.AutoGetLocal(Area), m_Scroll[(int)m_Type], CGui.AutoGetLocal(area));

								GUIStyle MenuStyle = new GUIStyle(GUI.skin.button);
								MenuStyle.alignment = TextAnchor.MiddleLeft;

								// GUI.changed is cleared so that, after SelectionGrid, it reports
								// only a click in this grid.
								GUI.changed = false;
								int n1 = m_Selection[(int)m_Type][(int)m_CurAssetPack[(int)m_Type]] = GUI.SelectionGrid(CGui.AutoGetLocal(area), m_Selection[(int)m_Type][(int)m_CurAssetPack[(int)m_Type]], m_tmpcomplements, 1, MenuStyle);

							GUI.EndScrollView();
							if(n1 > 0)
							{
								Item = CGame.ajd.aqz[n1-1].GetObj();
								if(GUI.changed)
								{
									CMobDesc pMobDesc = CGame.ajd.aqz[n1 - 1];
									// When the committed spawn value for Mobs is non-zero, picking
									// a different mob sets the pending spawn count to that mob's
									// maximum, bss * bst, the same maximum button 2 uses.
									if(m_CurEditedItemComponentHA[(int)m_Type] != 0) m_ExtraAssetSpawn = (EExtraSpawn)(pMobDesc.bss * pMobDesc.bst);
								}
							}
		                }
		                else if(m_Type == CEnv.ELayer.Items && m_ItemType != CItemDesc.EType.Trap)
		                {
				                // Traps are excluded here. For other item types, db holds that
				                // type's descriptions and the list gets a header row plus one row
				                // per description.
				                CItemDesc[] db = CGame.ajd.arf[(int)m_ItemType];
				                int len = db.Length + 1;

				                // The filters hold only for gear or weapons. The values b.c.J,
				                // GearKind.All, ce.c and cf.f each mean "no filter" for their
				                // field.
				                bool bHasItemSlot = m_ItemType == CItemDesc.EType.Gear && !(m_ItemSlot == b.c.J);
				                bool bHasGearPart = m_ItemType == CItemDesc.EType.Gear && !(m_GearPart == CGearDesc.GearKind.All);
				                bool bHasWeaponSlot = m_ItemType == CItemDesc.EType.Weapon && !(m_OnHandWeaponSlot == CWeaponDesc.ce.c);
				                bool bHasWeaponSlot2 = m_ItemType == CItemDesc.EType.Weapon && !(m_ssubtype == CWeaponDesc.cf.f);

				                Area = new Rect( m_Area.width * 0.05f, Area.y + 5, m_Area.width * 0.9f, 200 );
				                r = new Rect( m_Area.width * 0.025f, Area.y - 2.5f, m_Area.width * 0.95f, Area.height +2.5f );

				                Rect area = Area;

				                // The labels are rebuilt when the layer, the committed item level
				                // or any active filter value changed. The m_Prev* fields store
				                // those values for the next comparison.
				                if(m_Type != m_PrevType || m_PrevLevel != m_CurEditedItemLevelsHA[(int)m_Type] || (m_ItemType == CItemDesc.EType.Gear && ( m_ItemSlot != m_PrevItemSlot || m_GearPart != m_PrevGearPart )) || (m_ItemType == CItemDesc.EType.Weapon && ( m_ssubtype != m_PrevSsubtype2 || m_OnHandWeaponSlot != m_PrevOnHandWeaponSlot )) || m_tmpcomplements == null)
				                {
					                m_PrevType = m_Type;
							        m_PrevLevel = m_CurEditedItemLevelsHA[(int)m_Type];
							        m_PrevItemSlot = m_ItemSlot;
							        m_PrevGearPart = m_GearPart;
							        m_PrevSsubtype2 = m_ssubtype;
							        m_PrevOnHandWeaponSlot = m_OnHandWeaponSlot;

							        // This first pass counts the matches. For example, 10 gear
							        // descriptions of which 3 match give len = 4 (header plus 3).
							        // Without a filter, len stays db.Length + 1.
							        if(bHasItemSlot || bHasGearPart)
							        {
								        len = 1;
								        for(int n = 1; n <= db.Length; n++)
								        {
									        CGearDesc pGear = db[n-1] as CGearDesc;
									        if(bHasItemSlot && pGear.ayn != m_ItemSlot) continue;
									        if(bHasGearPart && pGear.Kind != m_GearPart) continue;
									        len++;
								        }
							        }
					                else if(bHasWeaponSlot || bHasWeaponSlot2)
					                {
						                len = 1;
						                for(int n = 1; n <= db.Length; n++)
						                {
							                CWeaponDesc pWeapon = db[n-1] as CWeaponDesc;
							                if(bHasWeaponSlot && pWeapon.ckz != m_OnHandWeaponSlot) continue;
							                if(bHasWeaponSlot2 && pWeapon.ckw != m_ssubtype) continue;
							                len++;
						                }
					                }

					                // m_AllowedItems maps each list row to a db index plus one.
					                // Row 0 is the header and maps to 0, meaning nothing chosen.
					                m_tmpcomplements = new string[len];
					                m_AllowedItems = new int[len];

					                m_tmpcomplements[0] = "-- " + CMenuSys.GetText(global::c.b.D) + " --";
					                m_AllowedItems[0] = 0;

					                int offset = 1;

					                // The second pass applies the same tests as the count, so
					                // offset ends exactly at len. Rows keep db order.
					                for(int n = 1; n <= db.Length; n++)
					                {
						                if(m_ItemType == CItemDesc.EType.Gear)
						                {
							                CGearDesc pGear = db[n-1] as CGearDesc;
							                if((bHasItemSlot && pGear.ayn != m_ItemSlot) || (bHasGearPart && pGear.Kind != m_GearPart)) continue;
						                }
						                else if(m_ItemType == CItemDesc.EType.Weapon)
						                {
							                CWeaponDesc pWeapon = db[n-1] as CWeaponDesc;
							                if((bHasWeaponSlot && pWeapon.ckz != m_OnHandWeaponSlot) || (bHasWeaponSlot2 && pWeapon.ckw != m_ssubtype)) continue;
						                }

						                m_AllowedItems[offset] = n;
					                    m_tmpcomplements[offset++] = CMenuSys.GetText(db[n-1].loca, true);
					                }
				                }
				                else if(bHasItemSlot || bHasGearPart || bHasWeaponSlot || bHasWeaponSlot2) len = m_tmpcomplements.Length;

				                // When the cache was reused with no filter, len is still db.Length
				                // + 1, which matches the cached row count.
				                area.height = len*25;
				                GUI.Box(CGui.AutoGetLocal(r), string.Empty);
				                if(m_tmpcomplements.Length > 8) area.width -= 15;
				                m_Scroll[(int)m_Type] = GUI.BeginScrollView(CGui.AutoGetLocal(Area), m_Scroll[(int)m_Type], CGui.AutoGetLocal(area));

					                GUIStyle MenuStyle = new GUIStyle(GUI.skin.button);
					                MenuStyle.alignment = TextAnchor.MiddleLeft;

					                // Item selections are stored per item type as a db index plus
					                // one, not per asset pack.
					                int n1 = m_Selection[(int)m_Type][(int)m_ItemType];
					                // With a filter, the stored value is turned back into its row.
					                // For example, with m_AllowedItems {0, 2, 5, 9}, a stored 5
					                // becomes row 2, while a stored 7 is missing and falls to row
					                // 0. Without a filter, the mapping is the identity, so no
					                // search is needed.
					                if(bHasItemSlot || bHasGearPart || bHasWeaponSlot || bHasWeaponSlot2)
					                {
						                int n2 = 0;
						                for(; n2 < m_AllowedItems.Length; n2++)
						                    if(n1 == m_AllowedItems[n2]) { n1 = n2; break; }

						                if(n2 == m_AllowedItems.Length) n1 = 0;
					                }

					                // The clicked row is translated through m_AllowedItems before
					                // being stored, so the stored value never depends on the
					                // filter.
					                m_Selection[(int)m_Type][(int)m_ItemType] = m_AllowedItems[GUI.SelectionGrid(CGui.AutoGetLocal(area), Mathf.Min(n1, m_tmpcomplements.Length-1), m_tmpcomplements, 1, MenuStyle)];

								n1 = m_Selection[(int)m_Type][(int)m_ItemType];
				                GUI.EndScrollView();
				                if(n1 > 0)
				                {
					                Item = db[n1-1].GetObj();
				                }
		                }

	                // Item has changed, rebuild its preview
	                if( Item != m_OldItem )
	                {
		                if(m_EditorGuiItem)
		                {
			                Destroy(m_EditorGuiItem);
			                m_EditorGuiItem = null;
		                }

		                m_OldItem = Item;

		                if(Item != null)
		                {
			                // For Items, ItemIndex is the db index, the stored value minus one.
			                // Elsewhere it is the list row, so for Mobs the description is
			                // aqz[ItemIndex - 1].
			                int ItemIndex = m_Type == CEnv.ELayer.Items ? m_Selection[(int)m_Type][(int)m_ItemType]-1 :
											                m_Selection[(int)m_Type][(int)m_CurAssetPack[(int)m_Type]];

							if(m_Type == CEnv.ELayer.Mobs)
							{
								// Mobs are built through their description's InstantiateObj. Other
								// assets are cloned from the prefab with Instantiate.
								m_EditorGuiItem = CGame.ajd.aqz[ItemIndex-1].InstantiateObj();
							}
							else
			                    m_EditorGuiItem = Instantiate(Item) as GameObject;

			                // The preview is shown only if some part of the hierarchy has a
			                // particle system, light or renderer. The loop stops at the first one
			                // found.
			                m_bEditorGuiItemEffects = false;

			                m_EditorGuiItem.transform.localPosition = Vector3.zero;

			                Transform[] ts = m_EditorGuiItem.GetComponentsInChildren<Transform>();
			                foreach(Transform t in ts)
			                {
				                if(t.GetComponent<ParticleSystem>() != null || t.GetComponent<Light>() != null || t.GetComponent<Renderer>() != null)
				                {
					                m_bEditorGuiItemEffects = true;
					                break;
				                }
			                }

			                Rigidbody rb = m_EditorGuiItem.GetComponent<Rigidbody>();
			                // A kinematic Rigidbody keeps physics from moving the preview away
			                // from the origin.
			                if(rb != null) rb.isKinematic = true;

			                // The whole preview hierarchy is moved to the MapEdGui layer and
			                // renamed AssetGui.
			                SetLayer(m_EditorGuiItem, "MapEdGui");
			                m_EditorGuiItem.name = "AssetGui";

			                // play all particles system
			                if((int)m_Type < TILE_LAYER_COUNT)
			                {
				                ParticleSystem[] ps = m_EditorGuiItem.GetComponentsInChildren<ParticleSystem>();
				                foreach( ParticleSystem p in ps ) p.Play();
			                }

			                // Each layer gets a fixed pose at the origin. Border pieces are tilted
			                // -90° and walls +90° about x, walls are moved 3 units back, and
			                // floor-level layers are lowered by 1.5 units.
			                switch(m_Type)
			                {
				                case CEnv.ELayer.Border:
					                m_EditorGuiItem.transform.eulerAngles = new Vector3(-90, 0 , 0);
				                break;

				                case CEnv.ELayer.Walls:
					                m_EditorGuiItem.transform.eulerAngles = new Vector3(90, 0 , 0);
					                m_EditorGuiItem.transform.position = new Vector3(0, 0 , -3);
				                break;

				                case CEnv.ELayer.Ground: case CEnv.ELayer.Deco: case CEnv.ELayer.Goal:
					                m_EditorGuiItem.transform.position = new Vector3(0, -1.5f , 0);
				                break;

				                case CEnv.ELayer.Props:
					                m_EditorGuiItem.transform.position = new Vector3(0, -1.5f, 0);
				                break;

				                case CEnv.ELayer.Mobs:
					                m_EditorGuiItem.transform.position = new Vector3(0, -0.75f, 0);
					                m_EditorGuiItem.transform.eulerAngles = new Vector3(0, 180, 0);

					                // Mob previews face the camera (180° about y). An Animator
					                // plays the first name in AnimNames on layer 0; otherwise a
					                // legacy Animation plays the idle through the mob description.
					                CMobDesc pFakeMob = CGame.ajd.aqz[ItemIndex-1];
					                Animator animator = m_EditorGuiItem.GetComponentInChildren<Animator>();

					                // Play first animation
					                if(animator == null)
					                {
						                Animation pGui_anim = m_EditorGuiItem.GetComponentInChildren<Animation>();
						                if(pGui_anim != null) pFakeMob.PlayAnimDirect(pGui_anim, CMobDesc.AnimType.Idle);
					                }
					                else animator.Play(CMobDesc.AnimNames[0],0);
				                break;

				                case CEnv.ELayer.Items:
					                // Sabers are turned 90° about x, and other items 270°.
					                bool bIsSaber = m_ItemType == CItemDesc.EType.Weapon && (CGame.ajd.arf[(int)m_ItemType][ItemIndex] as CWeaponDesc).bIsSaber;
					                m_EditorGuiItem.transform.position = new Vector3(0,0 , 0);
					                m_EditorGuiItem.transform.eulerAngles = new Vector3(bIsSaber ? 90f : 270f, 0 , 0);
				                break;
			                }

							// The camera distance is fitted to the object. For each renderer with
							// a mesh, the distance is (distance of the bounds centre × 1.5 +
							// bounds diagonal) × 90 / field of view, and the largest is kept. For
							// example, a centre distance of 0.2, a diagonal of 1.0 and a field of
							// view of 45 give (0.3 + 1.0) × 2 = 2.6, so B becomes 2.9.
							if(m_Type == CEnv.ELayer.Items || m_Type == CEnv.ELayer.Props)
							{
								Renderer[] renderers = m_EditorGuiItem.GetComponentsInChildren<Renderer>();
								float x = 0;

								foreach(Renderer r2 in renderers)
								{
									MeshFilter mf = r2.gameObject.GetComponent<MeshFilter>();
									if(mf != null && mf.mesh != null)
										x = Mathf.Max(x, (r2.bounds.center.magnitude * 1.5f + r2.bounds.size.magnitude) * 90f / s_EditorCamGui.fieldOfView);
								}

								EditorCCamera.B = x + 0.3f;
							}
		                }
	                }

	                // Item preview GUI
	                if(m_EditorGuiItem != null && m_bEditorGuiItemEffects)
	                {
		                s_EditorCamGui.enabled = true;

		                Area = new Rect( m_Area.width * 0.05f, Area.y + Area.height + 5, m_Area.width * 0.9f, m_Area.width * 0.9f);
		                Area.x += m_Area.x;
		                Area.y += m_Area.y;
		                if(Area.Contains(CGui.mouse_pos_in_screen) && CInput.bStartOrbiting)
			                EditorCCamera.StartOrbiting(Vector3.zero, 0);
	                }
	                else s_EditorCamGui.enabled = false;
            }
	        else
            {
                s_EditorCamGui.enabled = false;
            }

            // Area2 keeps the preview square before GuiExtraTool moves Area down. It is used after
            // the group ends to place the preview camera.
            Rect Area2 = Area;
            GuiExtraTool(ref Area, m_Area, CurEdLevel, env);

            // Undo and redo share the bottom row, each half the width. Undo needs UndoLast >= 0,
            // and redo needs UndoLast != UndoTop.
            if(m_menu != EMenu.Locked)
            {
                Area.y = 743;
                Area.width *= 0.5f;
                GUI.enabled = (UndoLast >= 0);
                if(CGui.Button(Area, global::c.b.By)) Undo();
                Area.x += Area.width;
                GUI.enabled = (UndoLast != UndoTop);
                if(CGui.Button(Area, global::c.b.BZ)) Redo();
                GUI.enabled = true;
            }

	        CGui.EndGroup();

            if(m_menu == 0 && m_EditorGuiItem != null)
            {
                // The camera rectangle is inset by one pixel on each side. Its y comes from
                // GetUnityScreenY of the square's bottom edge, since camera pixel rectangles count
                // y from the bottom of the screen.
                s_EditorCamGui.pixelRect = new Rect(CGui.GetX(Area2.x) + 1, CGui.GetUnityScreenY(Area2.yMax) + 1, CGui.GetW(Area2.width) - 2, CGui.GetH(Area2.height) - 2);
            }
	    }

	    // input stuff

	    if(Event.current.type == EventType.Repaint)
        {
		        // The map grid is drawn and handled once per frame, with the right-click cancel
		        // from the middle-button test.
		        GuiCell(m_Area, b_CancelRightClick);
		        // If CGui.atf.acd became set during this event, the pending values are not
		        // committed and the sliders are not drawn.
		        if(CGui.atf.acd)
                {
                    return;
                }

        		// A layer change is committed on its own. The remaining pending values apply only
        		// on a Repaint where the layer already matches.
        		if(m_TypeNeeded != m_Type)
		        {
			        m_Type = m_TypeNeeded;
			        if(m_Type == CEnv.ELayer.Mobs) CalculateTotalXpInCurrentLevel(-1); // Compute total xp for this level you are entering
		        }
		        else
		        {
		            bool bUpdateNeeded = false;

		            // A level change is committed and, for Mobs, the experience is recomputed.
		            // Other layers then skip the block below on this Repaint; Items still run it.
		            if(m_LevelNeeded != m_CurEditedItemLevelsHA[(int)m_Type])
		            {
		                m_CurEditedItemLevelsHA[(int)m_Type] = m_LevelNeeded;
			            if(m_Type == CEnv.ELayer.Mobs) CalculateTotalXpInCurrentLevel(-1); // Compute total xp for this level you are entering
		                bUpdateNeeded = true;
		            }

		            if(!bUpdateNeeded || m_Type == CEnv.ELayer.Items)
		            {
                        m_CurEditedItemComponentHA[(int)m_Type] = m_ExtraAssetSpawn;
                        ItemSlotIndex = NextSlotIndex;
				        if(m_Type == CEnv.ELayer.Items)
				        {
					        // For traps, the chosen asset pack is passed to CopyRandomSubId as a
					        // sub id. Other items never touch m_CurAssetPack.
					        if(m_ItemType == CItemDesc.EType.Trap) CopyRandomSubId((short)m_AssetPackNeeded);
				        }
				        else m_CurAssetPack[(int)m_Type] = m_AssetPackNeeded;
                        m_GearPart = m_GearPartNeeded;
    		        }
    		    }

		        // The mob behaviour chosen in GuiExtraTool (blf) takes effect here, together with
		        // the next brush parameter, before ResetNextValues.
		        bjs = blf;
		        BrushParam = NextBrushParam;
		        ResetNextValues();
        }

	    GUI.color = Color.white;

	    float ymargin = 20;
	    // GUI.changed is cleared so that only a slider move below calls SetCam.
	    UnityEngine.GUI.changed = false;

	    // The vertical slider runs from mh - m_pz at the top down to -1. Adding 0.5 before
	    // flooring rounds to the nearest cell: 3.6 gives 4, and 3.4 gives 3.
	    d = Mathf.FloorToInt( UnityEngine.GUI.VerticalSlider( CGui.AutoGet( new Rect( CGui.leftsafety, ymargin, 10, 768 - (ymargin*2))), d, CurEdLevel.mh - m_pz, -1) + 0.5f);
	    // The horizontal slider gives E from -1 to mw - m_px, rounded the same way, and spans the
	    // map view between the margins.
	    E = Mathf.FloorToInt( UnityEngine.GUI.HorizontalSlider( CGui.AutoGet( new Rect( CGui.leftsafety + ymargin, 758, m_Area.x - CGui.leftsafety - (ymargin*2), 10)), E, -1, CurEdLevel.mw - m_px) + 0.5f);

	    if(UnityEngine.GUI.changed) SetCam();

	    CGui.sdef.box.alignment = OldAlign;
	    CGui.SetToolTip((CEntity)null);

	    Game.akq.OnGui(new Vector2(5.0f, 768.0f - 5.0f), 1.0f, 0f);

	    if(bnu.Length > 0)
	    {
		    // Over the panel, the text is drawn right-aligned 40 pixels right of and below the
		    // cursor. Over the map, it is left-aligned level with the cursor.
		    if(CGui.mouse_pos_in_screen.x > m_Area.x)
                CGui.Text(bnu.ToString(), CGui.mouse_pos_in_screen.x + 40, CGui.mouse_pos_in_screen.y + 40 , CGui.EAlign.Right, CGui.EAlign.Left, false, true);
	        else
                CGui.Text(bnu.ToString(), CGui.mouse_pos_in_screen.x + 40, CGui.mouse_pos_in_screen.y + 00 , CGui.EAlign.Left, CGui.EAlign.Left, false, true);
	    }
    }

    /// <summary>
    /// Two arrow bars step through levels 0 to m_NbLevel - 1. The first shows the edited level,
    /// numbered from 1. The second shows the level seen under it, whose label switches to the text
    /// of c.b.a when SeeLevel equals C.
    /// </summary>
    void CurrentLevel( ref Rect Area )
    {
	    Area.y += 5;
	    SetCurrentLevel( ArrowBarButton( ref Area, CMenuSys.GetText(global::c.b.ab) + " " + (C+1).ToString(), C, 0, bhu.m_NbLevel - 1), false);
	    Area.y += 5;
	    SetSeeOtherLevel( ArrowBarButton(ref Area, CMenuSys.GetText(global::c.b.aC) + ": " + (SeeLevel == C ? CMenuSys.GetText(global::c.b.a) : (SeeLevel+1).ToString()), SeeLevel, 0, bhu.m_NbLevel - 1, C));
    }

    /// <summary>
    /// Returns an array of the same length, with each text id replaced by its localized string; an
    /// empty input gives an empty array.
    /// </summary>
    string[] ETc2String(global::c.b[] Tc)
    {
	    string[] Array = new string[Tc.Length];
	    for(int i = 0; i < Tc.Length; i++)
	    {
		    Array[i] = CMenuSys.GetText( Tc[i] );
	    }

	    return Array;
    }

    // The tools under the panel: the Mob, Item, Edit cells, Prop and Field brushes' settings and the wiring of a
    // switch's targets below; the Dungeon brush's dungeon file name, save or reload this level, save, load or test the
    // dungeon, the level pages of GuiConfirmMenu and the level arrows.
    void GuiExtraTool(ref Rect Area, Rect Panel, CLevel Level, CEnv Env)
    {
        if(m_Type == CEnv.ELayer.Mobs)
        {
            // The next group's behaviour (a patrol walks the path picked here), its roam limits
            // (up to the level's size and the dungeon's levels) and its random loot.
            Area.y += Area.height + 10; Area.height = 20;
            // The behaviour chosen here is only pending in blf. OnGUI copies it into bjs on the
            // next Repaint.
            blf = (CMobGroup.e)ArrowBarButton(ref Area, MobTexts[(int)blf], (int)blf, 0, MobTexts.Length - 1);
            if(blf == CMobGroup.e.B) GuiPathSelection(Level, ref Area);
            // N ranges from -2 up to the larger of Level.ayv and Level.ayw, and n from -2 up to
            // m_NbLevel. GetRoamDistValue turns each into its label, told apart by its flag.
            N = ArrowBarButton(ref Area, CMenuSys.GetText(global::c.b.bV) + ": " + GetRoamDistValue(N, false), N, -2, Mathf.Max(Level.ayv, Level.ayw));
            n = ArrowBarButton(ref Area, CMenuSys.GetText(global::c.b.bv) + ": " + GetRoamDistValue(n, true), n, -2, bhu.m_NbLevel);
            MobCanFall = CGui.Toggle(Area, MobCanFall, global::c.b.bW);
            // The group last painted (row I, column i) gets the targets of its aggro, death or battle: the target mode.
            CLevel.m Cell = Level.GetCell(I, i);
            // Each of the three buttons uses text id aZ + k, the event (CMobGroup.F)k and over
            // mode b.v.E + k. A button does nothing unless the cell exists and has a group in bdz.
            for(int k = 0; k < 3; k++)
            {
                Area.y += Area.height + 5;
                if(CGui.Button(Area, (global::c.b)((int)global::c.b.aZ + k)) && Cell != null && Cell.bdz != null) { Cell.bdz.InitEvent((CMobGroup.F)k); SetOverMode(w.a, Cell, I, i, (int)global::b.v.E + k); }
            }
            // The experience of the level's mobs (CalculateTotalXpInCurrentLevel).
            Area.y += Area.height + 5; CGui.Text(CMenuSys.GetText(global::c.b.u) + ": " + (q + Q), Area);
        }
        // Items go on the floor, or as loot on the monsters of the cell.
        if(m_Type == CEnv.ELayer.Items) { Area.y += Area.height + 10; Area.height = 20; LootMode = CGui.Toggle(Area, LootMode, global::c.b.Bc); }
        if(m_Type == CEnv.ELayer.Complements)
        {
            // The selected cells are copied or cut, then pasted in the Paste mode.
            Area.y += 10;
            if(CGui.Button(Area, global::c.b.bC)) CopyCells(false);
            Area.y += Area.height + 5;
            if(CGui.Button(Area, global::c.b.bc)) CopyCells(true);
            // The selected cells' floor (bmo) and ceiling (bmp) heights, in tenths of a metre, set or moved by them
            // (SetCellsHeight).
            Area.y += Area.height + 10;
            // The height is stepped as a whole number of tenths from -100 to 100, so bmo snaps to
            // tenths between -10 and 10. For example, 1.24 becomes 12 and then 1.2.
            bmo = ArrowBarButton(ref Area, CMenuSys.GetText(global::c.b.aY) + ": " + HeightToString(bmo), Mathf.RoundToInt(bmo * 10), -100, 100) * 0.1f;
            if(CGui.Button(Area, global::c.b.bE)) SetCellsHeight(false, false);
            Area.y += Area.height + 5;
            if(CGui.Button(Area, global::c.b.be)) SetCellsHeight(true, false);
            Area.y += Area.height + 10;
            // The second height steps from 1 to 100 tenths, so bmp is never below 0.1.
            bmp = ArrowBarButton(ref Area, CMenuSys.GetText(global::c.b.aU) + ": " + HeightToString(bmp), Mathf.RoundToInt(bmp * 10), 1, 100) * 0.1f;
            if(CGui.Button(Area, global::c.b.bF)) SetCellsHeight(false, true);
            Area.y += Area.height + 5;
            if(CGui.Button(Area, global::c.b.bf)) SetCellsHeight(true, true);
            // A paste moves the selection onto the pasted cells or not; the cells selected, and none copied yet.
            Area.y += Area.height + 10; bml = CGui.Toggle(Area, bml, global::c.b.bd);
            // The count aA is shown, followed by a second line with text c.b.bD whenever bmj is
            // false.
            Area.y += Area.height + 5; CGui.Text(CMenuSys.GetText(global::c.b.ac) + ": " + aA + (bmj ? "" : "\n" + CMenuSys.GetText(global::c.b.bD)), Area);
        }
        if(bjg == w.a)
        {
            // The switch being wired (SetOverMode): the mode of its next targets, who sets off a trigger's targets or
            // a teleporter (its side 4 or field 5), and Done to leave the target mode.
            Area.y += Area.height + 10; Area.height = 20;
            // bmq ranges over modes 0 to 22. Only modes up to 5 append CMap.GetAddValue to the
            // label.
            bmq = (b.w)ArrowBarButton(ref Area, SwitchModeToName(bmq) + ((int)bmq <= 5 ? " " + CMap.GetAddValue(bmq) : ""), (int)bmq, 0, 22);
            // The three toggles for bke, bkf and bkg appear only when G is at least 4.
            if(G >= 4)
            {
                bke = CGui.Toggle(Area, bke, global::c.b.aN);
                Area.y += Area.height + 5;
                bkf = CGui.Toggle(Area, bkf, global::c.b.an);
                Area.y += Area.height + 5;
                bkg = CGui.Toggle(Area, bkg, global::c.b.aO);
                Area.y += Area.height + 5;
            }
            if(CGui.Button(Area, global::c.b.B)) bjg = w.A;
            // The next target's delay (tenths of a second), stepped along the delay table.
            Area.y += Area.height + 5;
            // The delay is stepped by index rather than by value: it goes through DelayToStep, the
            // arrow bar and StepToDelay, and is capped at the step for 6000.
            aF = StepToDelay(ArrowBarButton(ref Area, CMenuSys.GetText(global::c.b.ak) + ": " + DelayToString(aF), DelayToStep(aF), 0, DelayToStep(6000)));
            // Its constraint (acts on activation, deactivation, once ...) and, for a repeating mode, its count (0: always).
            bmr = (b.x)ArrowBarButton(ref Area, LightTexts[(int)bmr], (int)bmr, 0, LightTexts.Length - 1);
            // The repeat count, 0 to 99, appears only for modes CLevel.IsRepeatableSwitch accepts.
            // A count of 0 shows the text of c.b.am.
            if(CLevel.IsRepeatableSwitch(bmq)) aE = ArrowBarButton(ref Area, CMenuSys.GetText(global::c.b.al) + ": " + (aE > 0 ? aE + " " + CMenuSys.GetText(global::c.b.aM) : CMenuSys.GetText(global::c.b.am)), aE, 0, 99);
        }
        // The next field is painted triggered or not (SetFromEditor), worded as its tooltip (AddFieldTip) shows it.
        if(m_Type == CEnv.ELayer.Goal) { Area.y += Area.height + 10; Area.height = 20; bna = CGui.Toggle(Area, bna, global::c.b.BB); }
        // The kind of the next field painted (outside the target mode).
        CLevel.g.H Kind = m_Type == CEnv.ELayer.Goal && bjg != w.a ? CLevel.GetFieldTypeFromName(GetSelectedAssetName(m_Type)) : CLevel.g.H.A;
        // The switch last clicked (a Shift-click copies it without painting) has its targets edited again.
        CLevel.m Last = Level.GetCell(I, i);
        if((m_Type == CEnv.p.B || m_Type == CEnv.p.C) && bjg != w.a && J < 4 && Last != null && Last.GetSwitchTarget((b.v)J) != null)
        {
            Area.y += Area.height + 10; Area.height = 20;
            if(CGui.Button(Area, global::c.b.aJ)) SetOverMode(w.a, Last, I, i, J);
        }
        // A keyhole or holder painted next takes the item set (CLevel.NewSwitchTarget), and is wired then.
        bool ItemProp = m_Type == CEnv.ELayer.Props && bjg != w.a && CLevel.IsTriggeredByItem(CLevel.GetPropTypeFromName(GetSelectedAssetName(m_Type)));
        if(ItemProp) { Area.y += Area.height + 10; Area.height = 20; bkm = CGui.Toggle(Area, bkm, global::c.b.aO); }
        if(Kind == CLevel.g.H.B || ItemProp)
        {
            // The next trigger (CLevel.I.SetFromEditor): remote or not, and triggered by the item of the Item brush
            // (SetTargetItem), any of its kind, level or sub id.
            if(!ItemProp) { Area.y += Area.height + 5; bnh = CGui.ToggleGT(Area, bnh, "TriggerRemote"); }
            if(!ItemProp) { Area.y += Area.height + 5; bkn = CGui.Toggle(Area, bkn, global::c.b.aO); }
            if(ItemProp ? bkm : bkn)
            {
                Area.y += Area.height + 5; CGui.Text(GetSelectedItemDesc(), Area);
                // This toggle stands for m_ItemNum < 0. Flipping it sets m_ItemNum to 0 when it
                // was negative, and to -1 otherwise.
                Area.y += Area.height + 5; if(CGui.Toggle(Area, m_ItemNum < 0, global::c.b.aS) != m_ItemNum < 0) m_ItemNum = m_ItemNum < 0 ? 0 : -1;
                Area.y += Area.height + 5; bkk = CGui.Toggle(Area, bkk, global::c.b.@as);
                Area.y += Area.height + 5; bkl = CGui.Toggle(Area, bkl, global::c.b.aT);
                Area.y += Area.height + 5; bkj = CGui.Toggle(Area, bkj, global::c.b.ar);
            }
        }
        if(Kind == CLevel.g.H.C)
        {
            // The next generator (CLevel.J.SetFromEditor): the Mob brush's mobs (else the Item brush's items), active from
            // the start (else once triggered), only while no mob is there; at most so many in all (the Mob brush's
            // quantity for mobs; -1 no end) and alive at once (0 no limit), one every delay.
            Area.y += Area.height + 5; blg = CGui.Toggle(Area, blg == CLevel.J.j.a, BrushTexts[(int)CEnv.ELayer.Mobs]) ? CLevel.J.j.a : CLevel.J.j.A;
            Area.y += Area.height + 5; blo = CGui.Toggle(Area, blo, global::c.b.BH);
            Area.y += Area.height + 5; blp = CGui.ToggleGT(Area, blp, "OnlyNotVisible");
            Area.y += Area.height + 5;
            // The total limit, -1 to 99, is stored in m_NbMob when mobs are generated and in bln
            // otherwise. The alive limit blj, 0 to 99, is shared by both.
            if(blg == CLevel.J.j.a) m_NbMob = ArrowBarButton(ref Area, CMenuSys.GetText("GenMaxTotal") + ": " + m_NbMob, m_NbMob, -1, 99);
            else bln = ArrowBarButton(ref Area, CMenuSys.GetText("GenMaxTotal") + ": " + bln, bln, -1, 99);
            blj = ArrowBarButton(ref Area, CMenuSys.GetText("GenMaxAlive") + ": " + blj, blj, 0, 99);
            blm = StepToDelay(ArrowBarButton(ref Area, CMenuSys.GetText("DelayAtStart") + ": " + DelayToString(blm), DelayToStep(blm), 0, DelayToStep(6000)));
            CGui.Text(blg == CLevel.J.j.a ? GetSelectedMobDesc() : GetSelectedItemDesc(), Area);
        }
        // The next dialog field's dialog (Dialog/<name>.txt) or message field's text (SetFromEditor).
        if(Kind == CLevel.g.H.a || Kind == CLevel.g.H.E)
        {
            Area.y += Area.height + 5; CGui.Text(CMenuSys.GetText(global::c.b.bj), Area);
            Area.y += Area.height + 5;
            // A null string is shown as empty, so the text field always gets a value.
            if(Kind == CLevel.g.H.a) bni = GUI.TextField(CGui.AutoGetLocal(Area), bni ?? ""); else bnl = GUI.TextField(CGui.AutoGetLocal(Area), bnl ?? "");
        }
        // The next bridge's height (CLevel.L.SetFromEditor), in tenths of a metre.
        if(Kind == CLevel.g.H.d) { Area.y += Area.height + 5; bnm = ArrowBarButton(ref Area, CMenuSys.GetText(global::c.b.aY) + ": " + HeightToString(bnm), Mathf.RoundToInt(bnm * 10), 0, 100) * 0.1f; }
        // The next lift (CLevel.l.SetFromEditor): its speed (bno), the number of its stops (ag) and their heights (ScriptParams).
        if(Kind == CLevel.g.H.e)
        {
            Area.y += Area.height + 5; CGui.Text(CMenuSys.GetText("LiftSpeed"), Area);
            // The speed field starts from "1" while bno is still null.
            Area.y += Area.height + 5; bno = GUI.TextField(CGui.AutoGetLocal(Area), bno ?? "1");
            Area.y += Area.height + 5; ag = ArrowBarButton(ref Area, CMenuSys.GetText(global::c.b.z) + ": " + ag, ag, 1, 8);
            // ag is at most 8, so up to 8 ScriptParams fields are stacked, one per row.
            for(int k = 0; k < ag; k++) { ScriptParams[k] = GUI.TextField(CGui.AutoGetLocal(Area), ScriptParams[k]); Area.y += Area.height + 5; }
        }
        // The file and level commands below appear only on layer 9.
        if(m_Type != (CEnv.p)9) return;
        Area.y += Area.height + 10;
        // The typed name passes through CLevel.CleanName on every event. Only a result that
        // differs from m_FileName renames the dungeon.
        string FileName = CLevel.CleanName(GUI.TextField(CGui.AutoGetLocal(Area), bhu.m_FileName));
        // Under a new file name the dungeon's levels are saved as files of its own (RootName NN, as the shipped ones).
        if(FileName != bhu.m_FileName) { bhu.m_FileName = bhu.m_RootName = FileName; foreach(CLevel Lvl in bhu.m_Levels) Lvl.azd = bhu.GetDefaultLevelName(Lvl.aza); }
        Area.y += Area.height + 5;
        if(CGui.Button(Area, global::c.b.aE)) Level.Save(null, null, true);
        Area.y += Area.height + 5;
        if(CGui.Button(Area, global::c.b.ae))
        {
            // A fresh level reads the file; the old one lets its objects go.
            Level.Uninit();
            // The fresh CLevel is loaded from the old level's azd into slot C, then made current
            // again with SetCurrentLevel(C, true).
            bhu.m_Levels[C] = new CLevel();
            bhu.m_Levels[C].Load(Level.azd, bhu, C, true, false, -1);
            SetCurrentLevel(C, true);
        }
        Area.y += Area.height + 5;
        if(CGui.Button(Area, global::c.b.aF)) bhu.SaveDungeon(bhu.m_FileName);
        Area.y += Area.height + 5;
        // FindAllDungeon writes the number found into CGame.m_NbPlayableDungeons. Setting bkc then
        // makes the next OnGUI show GuiConfirmMenu instead of the panel.
        if(CGui.Button(Area, global::c.b.af)) { FindAllDungeon(out CGame.m_NbPlayableDungeons); bkc = X.e; }
        Area.y += Area.height + 5;
        if(CGui.Button(Area, global::c.b.ag)) bkc = X.a;
        Area.y += Area.height + 5;
        // A new level takes the bounds of this one (AddLevel reads them).
        if(CGui.Button(Area, global::c.b.aH)) { Y = Level.ayz + 1; bmf = Level.d + 1; bmg = Level.ayz + Level.ayv; bmh = Level.d + Level.ayw; bkc = X.B; }
        Area.y += Area.height + 5;
        if(CGui.Button(Area, global::c.b.ah))
        {
            // The page starts from the level's own bounds (1-based), no shift, its height kept.
            Y = Level.ayz + 1; bmf = Level.d + 1; bmg = Level.ayz + Level.ayv; bmh = Level.d + Level.ayw;
            R = r = 0; L = Level.ayx; bkc = X.b;
        }
        Area.y += Area.height + 5;
        if(CGui.Button(Area, global::c.b.ai))
        {
            // The dungeon is saved under m_FileName before StartFromEditor is given that same
            // name.
            bhu.SaveDungeon(bhu.m_FileName);
            Game.StartFromEditor(bhu.m_FileName);
        }
        Area.y += Area.height + 5;
        // The level edited and the other level shown under it.
        CurrentLevel(ref Area);
    }
}
