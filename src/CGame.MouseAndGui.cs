/*
 * Handles per-frame mouse placement of a dragged item and the immediate-mode GUI pass for the game
 * view. DragItem casts a ray from the cursor, snaps the item to a holder, rests it on a nearby
 * surface or floats it in front of the camera, and then keeps it inside the current 3-unit cell.
 * MyOnGUI orders the HUD: menu overlay and input suppression, drag drop zone, panels stacked up
 * from the bottom, target line-of-sight expiry, tooltips and the game-over title. Shared fields
 * link these parts: amj holds the placement mode, amk and n hold the holder state, als holds the
 * view angles that RecenterCursor eases back, and aok and aol are the panel bounds.
 * BindScaleAndGetCenterY reads aok and aol, so it only sees current bounds after MyOnGUI has set
 * them in this pass.
 */
using UnityEngine;

internal partial class CGame : MonoBehaviour {
    /// <summary>
    /// Runs while an item is being dragged and writes its world position and rotation each call.
    /// Placement mode amj ends as B when the item snaps to a holder, a when it rests on a hit
    /// surface, and b when it floats at a fixed depth from the camera.
    /// </summary>
    private void DragItem() {
        // CGui.aur is the cursor position. The ray starts at the near side of the screen.
        Ray Ray = CGui.ScreenPointToRay(new Vector3(CGui.aur.x, CGui.aur.y, 0.0f));
        RaycastHit Hit;
        // flag records that a surface within reach was hit. flag2 records that the facing wall
        // blocks and is not see-through; it later limits cell clamping to one axis.
        bool flag = false;
        bool flag2 = false;
        Vector3 Pos = new Vector3();
        Transform transform = CGuiItem.A.transform;
        // Keeps the previous frame's clickable for the sound check below. The next line clears amk
        // and sets n to false, because the assignment yields null; FindHolderBase may set n true
        // again.
        CGuiClickable guiClickable = amk;
        n = (amk = null) != null;
        // Collider of the dragged object. It is enabled only around bounds reads, because a
        // disabled Unity collider reports empty bounds.
        Collider componentInChildren = CGuiItem.awc.GetComponentInChildren<Collider>();
        // The layer mask excludes CItem.a, ajp and CTrigger.a, so the item and triggers never
        // block the ray.
        if (Physics.Raycast(Ray, out Hit, 3.075f, ~(CItem.a | ajp | CTrigger.a))) {
            float num = Mathf.Abs(ako.ast.x - Hit.point.x);
            float num2 = Hit.point.y - ako.ast.y;
            float num3 = Mathf.Abs(ako.ast.z - Hit.point.z);
            // Reach test against party position ast. A hit passes inside a 1.8 box on x and z, or
            // inside a 2.5 box where one axis is under 1.5 and the height is between -1 and 2.5.
            // For example, dx=1.7, dz=1.7 passes; dx=2.0, dz=1.4, dy=0.5 passes; dx=2.0, dz=2.0
            // fails.
            if ((double)num < 1.8000001f && (double)num3 < 1.8000001f || (double)num < 2.5 && (double)num3 < 2.5 && (((double)num < 1.5 || (double)num3 < 1.5) && (double)num2 < 2.5 && (double)num2 > -1.0)) {
                flag = true;
                componentInChildren.enabled = true;
                CGuiClickable component = Hit.collider.GetComponent<CGuiClickable>();
                GameObject gameObject = null;
                // A clickable with avv set redirects to that clickable before the holder lookup.
                if (component != null) {
                    if (component.avv != null)
                        component = component.avv;
                    gameObject = FindHolderBase(component);
                }
                // Saves the mode from the previous frame so that a change can trigger the pickup
                // sound.
                global::a.Z closestElements = amj;
                // Snaps to the holder's "Base" child and copies its position and rotation exactly.
                if (gameObject != null) {
                    guiClickable = amk = component;
                    amj = global::a.Z.B;
                    Pos = gameObject.transform.position;
                    transform.rotation = gameObject.transform.rotation;
                }
                else {
                    amj = global::a.Z.a;
                    float x = 0.0f;
                    // Free placement: each frame the rotation closes 35% of the gap toward the
                    // party rotation asu, turned by yaw als.y - 90.
                    transform.rotation = Quaternion.Lerp(transform.rotation, ako.asu * Quaternion.Euler(x, als.y - 90f, 0.0f), 0.35f);
                    Pos = Hit.point;
                    // When the facing wall of the current cell blocks, the item is pushed out of
                    // it and kept within the wall's base. With no blocking wall, the item is
                    // simply pulled 0.2 back along the ray.
                    if (ako.asr.bdn[(int)ako.aso.bek].Blocking()) {
                        flag2 = !ako.asr.bdn[(int)ako.aso.bek].SeeThrough(global::b.y.B);
                        int index1;
                        int index2;
                        // index2 is the axis that points into the facing wall and index1 is the
                        // axis along it; bit a of bek selects x or z.
                        if ((ako.aso.bek & global::b.v.a) == 0) {
                            index1 = 0;
                            index2 = 2;
                        }
                        else {
                            index1 = 2;
                            index2 = 0;
                        }
                        float num4 = Mathf.Abs(Ray.direction[index2]);
                        // A ray parallel to the wall plane has a zero component, so the scaling
                        // below is skipped.
                        if ((double)num4 > 0.0) {
                            // Scales the ray so its index2 component is ±1. Backing off by the
                            // item's half size then moves exactly that far off the wall. Example:
                            // (0.3,-0.2,0.6) becomes (0.5,-0.33,1); with extent 0.2 the position
                            // moves back (0.1,0.067,0.2).
                            Ray.direction /= num4;
                            Pos -= Ray.direction * componentInChildren.bounds.extents[index2];
                            GameObject base1 = CItem.GetBase(ref ako.asr.bdn[(int)ako.aso.bek]);
                            Collider collider = base1 != null ? base1.GetComponent<Collider>() : null;
                            if (collider != null) {
                                // The wall base may be inactive. It is activated so its collider
                                // has real bounds, then restored to its prior state further down.
                                bool activeSelf = base1.activeSelf;
                                if (!activeSelf)
                                    base1.SetActive(true);
                                // When the base is narrower than the item along the wall, the item
                                // is pushed back further by the base's depth.
                                if ((double)collider.bounds.size[index1] < (double)componentInChildren.bounds.size[index1])
                                    Pos -= Ray.direction * collider.bounds.size[index2];
                                // Inside the base volume, the item is clamped along index1 so that
                                // its extents stay 0.01 inside the base. Example: base min 1.0,
                                // item offset -0.3, Pos 1.2 gives 0.9 < 1.01, so Pos becomes 1.31.
                                if (collider.bounds.Contains(Pos)) {
                                    float num5;
                                    float num6;
                                    Vector3 ExtentMin;
                                    Vector3 ExtentMax;
                                    // Prefers offsets of all child colliders relative to the root
                                    // position, because the extents of a single collider are
                                    // symmetric around its own centre.
                                    if (GetExtents(componentInChildren.gameObject, out ExtentMin, out ExtentMax)) {
                                        num5 = ExtentMin[index1];
                                        num6 = ExtentMax[index1];
                                    }
                                    else {
                                        num5 = -componentInChildren.bounds.extents[index1];
                                        num6 = componentInChildren.bounds.extents[index1];
                                    }
                                    if ((double)Pos[index1] + num5 < (double)collider.bounds.min[index1] + 0.01f)
                                        Pos[index1] = collider.bounds.min[index1] - num5 + 0.01f;
                                    else if ((double)Pos[index1] + num6 > (double)collider.bounds.max[index1] - 0.01f)
                                        Pos[index1] = collider.bounds.max[index1] - num6 - 0.01f;
                                }
                                if (!activeSelf)
                                    base1.SetActive(false);
                            }
                            else if (flag2)
                                Pos -= Ray.direction * 0.2f;
                        }
                    }
                    else
                        Pos -= Ray.direction * 0.2f;
                }
                // The pickup sound plays when the mode enters or leaves B, except when the
                // previous mode was a. guiClickable is the new holder on entry, or the previous
                // amk on exit.
                if (amj != closestElements && closestElements != global::a.Z.a && (amj == global::a.Z.B || closestElements == global::a.Z.B)) {
                    CGuiClickable cguiClickable = guiClickable.avv != null ? guiClickable.avv : guiClickable;
                    string edName = cguiClickable.avw.bdn[(int)cguiClickable.avt.bek].bax.bas.GetEdName(akp.GetLevel(cguiClickable.avt.bej), CEnv.p.C);
                    CSoundEngine.Play2D((CGuiItem.A.avz as CItem).axi.GetSoundFamilyForUse(), edName, "Generic");
                }
                // On a sloped cell whose slope direction differs from the wall axis, Pos.y is
                // raised above the terrain at both bounds corners. Example: extents.y 0.1, mHeight
                // 1, mFlags 2 gives 0.35; heights 0.4 and 0.6 give Pos.y ≥ 0.95.
                if (ako.asr.m_Sloped && (ako.aso.bek & global::b.v.a) != (ako.asr.bdv & global::b.v.a)) {
                    CEnv.CSlope slope = akp.GetLevel(ako.aso.bej).GetSlope(ako.asr);
                    float y = componentInChildren.bounds.extents.y;
                    if (slope.mFlags > 0)
                        y += (0.5f * slope.mHeight / slope.mFlags);
                    Pos.y = Mathf.Max(Pos.y, y + Mathf.Max(akp.GetExactHeight(ako.aso, componentInChildren.bounds.min), akp.GetExactHeight(ako.aso, componentInChildren.bounds.max)));
                }
                componentInChildren.enabled = false;
            }
        }
        // No surface in reach, so the item floats at depth 1 from the camera. Pitch is
        // atan2(-dir.y*0.5, max(|x|,|z|)) and yaw follows the ray; 57.29578 converts radians to
        // degrees.
        if (!flag) {
            float x1 = Mathf.Atan2(-Ray.direction.y * 0.5f, Mathf.Max(Mathf.Abs(Ray.direction.x), Mathf.Abs(Ray.direction.z)));
            float num = Mathf.Atan2(Ray.direction.x, Ray.direction.z);
            float z = 1f;
            if (CGuiItem.A.avz.afr == CEntity.T.a) {
                CItemDesc axi = (CGuiItem.A.avz as CItem).axi;
                // Weapons with cky set are turned 180 degrees (π added to yaw) and held 0.5
                // farther away.
                if (axi.axt == CItemDesc.Z.B && (axi as CWeaponDesc).cky) {
                    num += 3.14159274f;
                    z += 0.5f;
                }
            }
            Pos = CGui.ScreenToWorldPoint(new Vector3(CGui.aur.x, CGui.aur.y, z));
            transform.rotation = Quaternion.Lerp(transform.rotation, Quaternion.Euler(x1 * 57.29578f, num * 57.29578f, 0f), 0.35f);
            amj = global::a.Z.b;
        }
        // Except in a holder, or when the facing wall type is D, the item is kept within the
        // 3-unit grid cell with a 0.13 margin. The clamp is skipped when the next reachable cell's
        // opposite wall is also D.
        if (amj != global::a.Z.B && ako.asr.bdn[(int)ako.aso.bek].GetType() != CLevel.e.F.D) {
            CLevel.m cell = ako.GetNextReachableCell(ako.aso.bek, false);
            if (cell == null || cell.bdn[(int)CLevel.GetOppositeWall(ako.aso.bek)].GetType() != CLevel.e.F.D) {
                componentInChildren.enabled = true;
                // Offsets of the item's bounds from its pivot. The clamp needs them because Pos is
                // a pivot position.
                Vector3 vector3_1 = componentInChildren.bounds.max - transform.position;
                Vector3 vector3_2 = componentInChildren.bounds.min - transform.position;
                componentInChildren.enabled = false;
                int index = (ako.aso.bek & global::b.v.a) == 0 ? 0 : 2;
                for (int index1 = 0; index1 < 2; ++index1) {
                    // The first pass uses the cell of the party position on the facing axis; the
                    // second uses Pos's own cell on the other axis. Example: ast 7.4 gives limits
                    // 6.13 to 8.87; min offset -0.2 with Pos 6.2 yields 6.33.
                    float f1 = Mathf.Floor((index1 == 0 ? ako.ast : Pos)[index] / 3f) * 3f;
                    float f2 = f1 + 3f;
                    float num3 = f1 + 0.13f;
                    float num4 = f2 - 0.13f;
                    if ((double)Pos[index] + (double)vector3_2[index] < (double)num3)
                        Pos[index] = num3 - vector3_2[index];
                    else if ((double)Pos[index] + (double)vector3_1[index] > (double)num4)
                        Pos[index] = num4 - vector3_1[index];
                    // Floating items and opaque walls get only the first-axis clamp.
                    if (amj == global::a.Z.b || flag2)
                        break;
                    index = index == 0 ? 2 : 0;
                }
            }
        }
        transform.position = Pos;
        // Moves the entity into the party's cell when it has left it, then stores the local
        // position in afu.
        if (CGuiItem.A.avz.Cell != ako.asr && ako.IsOn(ako.asr))
            CGuiItem.A.avz.SetCell(ako.asr, ako.aso);
        CGuiItem.A.avz.afu = transform.localPosition;
        // Releases the item through OnMouseUp when CInput.a and awd are both set, or when CInput.B
        // is no longer held.
        if (CInput.a && CGuiItem.awd)
            CGuiItem.A.OnMouseUp();
        else {
            if (CInput.B)
                return;
            CGuiItem.A.OnMouseUp();
        }
    }

    /// <summary>
    /// Unions the bounds of all child colliders and returns them as offsets from Obj's position.
    /// With no colliders it returns false and zero vectors. Example: x spans [1,2] and [1.5,3] at
    /// position x 2 give Min.x -1 and Max.x 1.
    /// </summary>
    private static bool GetExtents(GameObject Obj, out Vector3 Min, out Vector3 Max) {
        Collider[] componentsInChildren = Obj.GetComponentsInChildren<Collider>();
        if (componentsInChildren.Length == 0) {
            Min = Max = Vector3.zero;
            return false;
        }
        Min = componentsInChildren[0].bounds.min;
        Max = componentsInChildren[0].bounds.max;
        for (int index = 1; index < componentsInChildren.Length; ++index) {
            Collider collider = componentsInChildren[index];
            Min = Vector3.Min(Min, collider.bounds.min);
            Max = Vector3.Max(Max, collider.bounds.max);
        }
        Vector3 position = Obj.transform.position;
        Min = Min - position;
        Max = Max - position;
        return true;
    }

    /// <summary>
    /// Eases the view angles back to rest. Yaw above 5 shrinks by 10% per call; yaw from 0.75 to 5
    /// steps 0.75 toward zero; yaw at 0.75 or less snaps to zero. For example, 3 becomes 2.25, 1.5,
    /// 0.75 and then 0. Pitch within 60 of 5 is passed to RecenterCursorVertically; otherwise it
    /// lerps 5% toward 5.
    /// </summary>
    internal void RecenterCursor() {
        int num = 0;
        if ((double)Mathf.Abs(als.y) > 5.0)
            als.y *= 0.9f;
        else if ((double)Mathf.Abs(als.y) <= 0.75) {
            ++num;
            als.y = 0.0f;
        }
        else
            als.y = (double)als.y > 0.0 ? als.y - 0.75f : als.y + 0.75f;
        if ((double)Mathf.Abs(als.x - 5f) < 60.0) {
            RecenterCursorVertically();
            // Counts even when RecenterCursorVertically returns early. akv and akt are cleared
            // once yaw is zero and pitch is within 60.
            ++num;
        }
        else
            als.x = Mathf.Lerp(als.x, 5f, 0.05f);
        if (num != 2)
            return;
        akv = akt = false;
    }

    internal void RecenterCursorVertically() {
        // Only acts while i is set and no dialog is running.
        if (!i || akq.IsDialogRunning())
            return;
        // Lerps toward the resting pitch of 5, snaps to it within 1 and clears i.
        if ((double)Mathf.Abs(als.x - 5f) < 1.0) {
            als.x = 5f;
            i = false;
        }
        else
            als.x = Mathf.Lerp(als.x, 5f, 0.1f);
    }

    /// <summary>
    /// Returns the "Base" child of the holder on the clickable's wall slot, or null. The slot must
    /// be of kind C with a holder baz. The slot also counts as occupied when any item in the bdp
    /// chain has afs equal to twice bek.
    /// </summary>
    internal GameObject FindHolderBase(CGuiClickable GuiClickable) {
        if (GuiClickable == null || GuiClickable.avt == null)
            return null;
        if (GuiClickable.avw.bdn[(int)GuiClickable.avt.bek].bax.bar == CLevel.c.D.C && GuiClickable.avw.bdn[(int)GuiClickable.avt.bek].baz != null) {
            if (GuiClickable.avw.bdp != null) {
                CItem item = GuiClickable.avw.bdp.A as CItem;
                while (item != null) {
                    if ((int)item.afs == (int)GuiClickable.avt.bek * 2)
                        return null;
                    item = ((CChainElement)item).a as CItem;
                }
            }
            // n is set once the slot qualifies, even if the dragged item is not holdable.
            n = true;
            if (GuiClickable.avw.bdn[(int)GuiClickable.avt.bek].baz.IsHoldable(CGuiItem.A.avz as CItem))
                return FindInChildren(GuiClickable.avw.bdn[(int)GuiClickable.avt.bek].bax.bas.bau, "Base");
        }
        return null;
    }

    internal static GameObject FindInChildren(GameObject Obj, string Name) {
        return CGame.FindInChildren(Obj.transform, Name);
    }

    /// <summary>
    /// Depth-first preorder search that includes Trans itself. It returns the first object with an
    /// exact name match, or null. Recursion depth follows the hierarchy depth.
    /// </summary>
    internal static GameObject FindInChildren(Transform Trans, string Name) {
        if (Trans.name == Name)
            return Trans.gameObject;
        for (int childIndex = 0; childIndex < Trans.childCount; ++childIndex) {
            GameObject inChildren = CGame.FindInChildren(Trans.GetChild(childIndex), Name);
            if (inChildren != null)
                return inChildren;
        }
        return null;
    }

    /// <summary>
    /// Any alm state other than A counts as paused.
    /// </summary>
    internal bool ActivePaused() {
        return this.alm != global::a.z.A;
    }

    internal bool CanSave() {
        // Saving needs no running dialog, a state other than B, and NbAlive above zero unless m_DevMode is
        // set.
        return !this.akq.IsDialogRunning() && this.alm != global::a.z.B && (this.ako.NbAlive > 0 || CGame.m_DevMode);
    }

    /// <summary>
    /// Does nothing while amw is above zero; MyOnGUI counts amw down once per repaint. Selection is
    /// cleared only when nothing is hovered. A dragged item is dropped. Otherwise, unless CGui.atr
    /// is set, the panel is closed when k is set, or the wall-knock check runs when no entity is
    /// under the mouse.
    /// </summary>
    internal void ClickedOnNothing() {
        if (this.amw > 0)
            return;
        if (this.alz == null)
            CGuiSelectable.ClearSelection();
        if (this.DraggingItem())
            this.DropDraggedItem(false, null);
        else {
            if (CGui.atr)
                return;
            if (!this.k) {
                if (CGuiEntity.A == null)
                    this.CheckWall();
            }
            else
                this.ShowExtra(false, CGame.a.C);
        }
    }

    private void CheckWall() {
        Ray Ray = CGui.ScreenPointToRay(new Vector3(CGui.aur.x, CGui.aur.y, 0.0f));
        RaycastHit Hit;
        // The reach here is 2.625, which is shorter than the 3.075 used for dragging.
        if (!Physics.Raycast(Ray, out Hit, 2.625f, ~(CItem.a | CGame.ajp | CTrigger.a)))
            return;
        // The hit must lie within 1.5 on every axis of a point 1.5 above the party. Example: party
        // (6,0,6) accepts a hit at (7.4,2.8,6.1) but rejects one at y 3.1.
        Vector3 Center = this.ako.ast;
        Center.y += 1.5f;
        for (int index = 0; index < 3; ++index) {
            if ((double)Mathf.Abs(Hit.point[index] - Center[index]) > 1.5)
                return;
        }
        CSoundEngine.Play2D("Check", "Wall");
    }

    internal void MyOnGUI() {
        // flag1 marks the game as not ready: aks set, no levels yet, or still loading.
        bool flag1 = this.aks || this.akp == null || this.akp.m_Levels == null || Loading();
        bool flag2 = false;
        if (Event.current.type == UnityEngine.EventType.Repaint) {
            // On each repaint the key stored in akx moves to aky and akx is reset.
            this.aky = this.akx;
            this.akx = KeyCode.None;
        }
        if (CGame.akf.Active()) {
            // Over menu F in a ready game, the HUD is still drawn. Input flags are saved to Q and
            // p and then cleared so the HUD ignores clicks; they are restored before the menu
            // renders at the end.
            if (CGame.akf.CurrentMenu == global::c.c.F && !flag1) {
                flag2 = true;
                this.Q = CInput.C;
                this.p = CInput.B;
                CInput.c = CInput.C = CInput.b = CInput.a = CInput.awi = CInput.B = false;
            }
            else {
                this.aml = 767.5f;
                CGame.akf.Render();
                if (CGame.m_ShowFps && Event.current.type == UnityEngine.EventType.Repaint) {
                    CGui.SetFontSize(0.0f, global::b.p.b);
                    CGui.Text(CGame.akd.Get().ToString("f1") + " Fps", 5f, 5f, CGui.S.a, CGui.S.a, true, false, 99999f, (GUIStyle)null, 5f);
                }
                return;
            }
        }
        if (flag1) {
            if (!this.aks)
                this.GuiLoadingBar();
            return;
        }
        // State B hides the HUD unless menu F is shown over it.
        if (this.alm == global::a.z.B && (!CGame.akf.Active() || CGame.akf.CurrentMenu != global::c.c.F))
            return;
        float Scale = this.aoh * 0.7111f;
        if (Event.current.type == UnityEngine.EventType.Repaint) {
            this.GuiDamageIndicator();
            this.GuiCrash();
            this.GuiCombatEvent(true, Vector3.zero, 1f);
            // alg is read as seconds for the clock; 3725 shows as 1:02:05. Level and coordinates
            // display 1-based.
            int num = (int)this.alg;
            CGui.ResetMatrix();
            CGui.SetFontSize(0.0f, global::b.p.b);
            if (CGame.m_DevMode) {
                CGui.Text("[" + (this.ako.aso.bej + 1) + "] (" + (this.ako.aso.a + 1) + " ; " + (this.ako.aso.B + 1) + ") - " + CMenuSys.GetText(CLevel.bag[(int)this.ako.aso.bek], 0) + " - " + (num / 3600) + ":" + (num / 60 % 60).ToString("00") + ":" + (num % 60).ToString("00") + "\n" + CGame.akd.Get().ToString("f1") + " Fps", 5f, 5f, CGui.S.a, CGui.S.a, true, false, 99999f, (GUIStyle)null, 5f);
            }
            else if (CGame.m_ShowFps) {
                CGui.Text(CGame.akd.Get().ToString("f1") + " Fps", 5f, 5f, CGui.S.a, CGui.S.a, true, false, 99999f, (GUIStyle)null, 5f);
            }
            // While an item is dragged, only the 75-unit inventory drop zone at the bottom right
            // is drawn, and the pass ends. The zone shows state b when no slot is free and the
            // item cannot stack. Otherwise akw tracks hover and the icon wobbles ±5 degrees.
            if (CGuiItem.A != null) {
                if (CGuiItem.A.avz.afr == CEntity.T.a) {
                    float num1 = 75f;
                    CGui.SetRelativeGuiMatrix(new Vector2(1016f - num1 - CGui.aun, 760f - num1), Scale);
                    Rect rect = new Rect(0.0f, 0.0f, num1, num1);
                    CGui.DeclareZone(rect);
                    CGui.r stateForZone;
                    if (this.ako.NbFreeInventorySlot == 0 && this.ako.GetInventoryStackIndex(CGuiItem.A.avz as CItem) < 0) {
                        stateForZone = CGui.r.b;
                        this.akw = false;
                    }
                    else {
                        this.akw = rect.Contains(CGui.avj);
                        stateForZone = this.akw ? CGui.r.B : CGui.r.A;
                        CGui.RotateAroundPivot(Mathf.Sin((float)(this.ali * 5.0)) * 5f, rect.center);
                    }
                    CGui.DrawTexture(rect, CGui.GetTexture(CGui.q.K, stateForZone));
                    CGui.DeclareZone(rect);
                    GUI.matrix = CGui.auo;
                }
                CGui.ResetMatrix();
                return;
            }
            // Each repaint lowers amw by one and clears CInput.a, which swallows clicks for that
            // many passes.
            if (this.amw > 0) {
                CInput.a = false;
                --this.amw;
            }
        }
        else if (CGuiItem.A != null)
            return;
        // Return, Enter and the function keys remove keyboard focus from any GUI text control.
        if (Event.current != null && Event.current.isKey) {
            KeyCode keyCode = Event.current.keyCode;
            switch (keyCode) {
                case KeyCode.Return:
                case KeyCode.KeypadEnter:
                case KeyCode.F1:
                case KeyCode.F2:
                case KeyCode.F3:
                case KeyCode.F4:
                case KeyCode.F5:
                case KeyCode.F6:
                case KeyCode.F7:
                case KeyCode.F8:
                case KeyCode.F9:
                case KeyCode.F10:
                case KeyCode.F11:
                case KeyCode.F12:
                    GUIUtility.keyboardControl = 0;
                    break;
            }
        }
        // Layout stacks upward from bottom centre (512,768) of the 1024x768 reference. Dst keeps
        // the original bottom for combat events.
        Vector3 Pos = new Vector3(512f, 768f, 0.0f);
        Vector3 Dst = Pos;
        if (!this.akq.HideGui()) {
            if (Event.current.type == UnityEngine.EventType.Repaint) {
                CGui.SetUserScale(this.aoh);
                if (this.l)
                    this.GuiArrows(Pos, Scale);
                this.GuiToon(Pos, Scale, this.l);
            }
            CGui.SetUserScale(this.aoi);
            // aok receives the value returned by GuiTargetedMob and is later the top bound for
            // panels.
            this.aok = this.GuiTargetedMob(new Vector2(512f, 0.0f), this.aoi);
        }
        Pos.y -= 120f * Scale;
        if (!this.akq.HideGui()) {
            if (Event.current.type == UnityEngine.EventType.Repaint) {
                CGui.SetUserScale(this.aoh);
                this.GuiGlobalIcon((Vector2)Pos, Scale);
            }
            if (this.m && !this.k)
                this.GuiDpsLog((Vector2)Pos, Scale);
        }
        Pos.y -= 60f * Scale;
        // aol is the bottom bound used for panels by BindScaleAndGetCenterY.
        this.aol = Pos.y;
        if (!this.akq.HideGui()) {
            // akz picks the open panel: chat, character sheet with inventory, map or talent tree.
            // Forced menu F always shows the sheet.
            if (this.k || flag2) {
                float Scale1 = this.aoj * 0.7111f;
                CGui.SetUserScale(this.aoj);
                if (this.akz == CGame.a.B && !flag2)
                    this.GuiChatLog((Vector2)Pos, Scale1 * 1.15f);
                else if (this.akz == CGame.a.A || flag2) {
                    this.GuiCharacterSheet((Vector2)Pos, Scale1);
                    if (Event.current.type == UnityEngine.EventType.Repaint) {
                        CGui.SetUserScale(this.aoj);
                        this.GuiInventory((Vector2)Pos, Scale1);
                    }
                }
                else if (this.akz == CGame.a.b)
                    this.GuiMap((Vector2)Pos, Scale1);
                else if (Event.current.type == UnityEngine.EventType.Repaint && this.akz == CGame.a.a)
                    this.GuiTalentTree((Vector2)Pos, Scale1);
                if (Event.current.type == UnityEngine.EventType.Repaint)
                    this.GuiSystemIcon(new Vector2(1019f, 5f), this.aoi * 0.7111f);
            }
            CMob cmob1 = (CMob)null;
            CGroup cgroup1 = (CGroup)null;
            bool flag3 = true;
            if (CGuiSelectable.A != null && CGuiSelectable.A.avz.afr == CEntity.T.C) {
                cmob1 = CGuiSelectable.A.avz as CMob;
                cgroup1 = cmob1.GetGroup();
                // Targets out of line of sight for more than 5 seconds are dropped; SavedTime1 and cja
                // hold the last time each was seen.
                flag3 = !cgroup1.asr.Is(CLevel.m.N.b) || this.ako.IsTargetInLOS(cgroup1.aso, 30, 0.26f);
                if (!flag3 && this.ale > this.ako.SavedTime1 + 5.0) {
                    this.ako.ClearTarget(CGuiSelectable.A.avz as CMob);
                    CGuiSelectable.ClearSelection();
                    foreach (CToon cToon in this.ako.bvt) {
                        if (cToon.cif != null && cToon.cif.MobGroup == cgroup1)
                            this.ako.ClearTarget(cToon.cif);
                    }
                }
            }
            if (flag3)
                this.ako.SavedTime1 = this.ale;
            // Each toon's own target reuses flag3 when it is the selected mob or in the same
            // group. Otherwise it gets its own line-of-sight check, and cja is refreshed only when
            // that target is seen.
            foreach (CToon cToon in this.ako.bvt) {
                bool flag4 = true;
                if (cToon.cif != null) {
                    if (cToon.cif == cmob1 || cToon.cif.MobGroup == cgroup1) {
                        flag4 = flag3;
                    }
                    else {
                        flag4 = this.ako.IsTargetInLOS(cToon.cif.MobGroup.aso, 30, 0.26f);
                        if (!flag4 && this.ale > cToon.cja + 5.0)
                            this.ako.ClearTarget(cToon.cif);
                    }
                }
                if (flag4)
                    cToon.cja = this.ale;
            }
        }
        if (Event.current.type == UnityEngine.EventType.Repaint && !this.akq.HideGui()) {
            CGui.SetUserScale(this.aoh);
            this.GuiCombatEvent(false, Dst, Scale);
        }
        Pos.x = 0.0f;
        // The dialog layer is drawn from the left edge at the current stack height.
        this.akq.OnGui(Pos, 1f, 0.0f);
        if (Event.current.type == UnityEngine.EventType.Repaint) {
            if (!this.akq.HideGui()) {
                GUI.matrix = CGui.auo;
                if (this.GuiTargeting()) {
                    if (this.amo != null) {
                        // In targeting mode, the cursor shows B when amq cannot be used on amo,
                        // when flag J disagrees with amo's death state, or when flag N is set and
                        // amo is amn. A click then selects amo.
                        CGui.aux = this.amq != null && !this.amo.CanUse(this.amq) || (this.amt.Is(CAbilityDesc.r.J) ^ this.amo.IsDead() || this.amt.Is(CAbilityDesc.r.N) && this.amo == this.amn) ? CGui.R.B : CGui.R.a;
                        if (CInput.awi)
                            SelectTargetedToon(amo, this.amp);
                    }
                    else
                        CGui.aux = CGui.R.B;
                }
                else if (!CGui.IsMouseOnGui() && this.alz != null && (!this.akt || !CInput.c)) {
                    CGuiItem o = (CGuiItem)null;
                    if (this.alz.avy == CGuiEntity.s.B)
                        o = this.alz as CGuiItem;
                    else if (this.alz.avz != null && this.alz.avz.afr == CEntity.T.C) {
                        CMob avz = this.alz.avz as CMob;
                        if (avz.IsVisible())
                            SetToolTip(avz);
                    }
                    if (o != null && o.Grabbable())
                        this.SetToolTip(o.avz as CItem, false, 0, false);
                }
            }
            CGui.ResetMatrix();
            if (this.all > 0.0 && !this.akq.HideGui())
                CGame.akf.Title("GameOver", global::c.b.Cn, 307.2f);
        }
        else
            CGui.ResetMatrix();
        // With a menu active, the saved input flags are restored and the menu renders on top of
        // the HUD.
        if (!CGame.akf.Active())
            return;
        CInput.C = this.Q;
        CInput.B = this.p;
        CGame.akf.Render();
    }

    internal void GuiLoadingBar() {
        CGui.SetFontSize(35f, global::b.p.b);
        string Txt = "";
        // A 1365.33-wide background (768 high at 16:9) is offset by -170.67 to centre it on the
        // 1024-wide reference.
        Rect rect1 = new Rect(-170.66669f, 0.0f, 1365.3334f, 768f);
        CGui.DrawTexture(rect1, CGui.GetTexture(CGui.q.aN, CGui.r.A));
        if (Loading() || CGui.atg.ate) {
            Txt = CMenuSys.GetText("LoadingGame");
            Txt += "\n";
            if (!CGui.atg.ate) {
                Rect rect2 = new Rect(512f, 384f, 256f, 0.0f);
                // The bar is 256 wide and 256*1.2*32/512 = 19.2 high.
                rect2.height = rect2.width * 1.2f * 32f / 512f;
                rect2.x -= rect2.width * 0.5f;
                CGui.DrawTexture(rect2, CGui.GetTexture(CGui.q.aL, CGui.r.A));
                float x1 = rect2.center.x;
                // Progress is frames since m_StartFrame divided by m_NbLevel + 3 when resuming a
                // save, or + 1 otherwise. Example: 3 frames and 5 levels give 0.5, a half-filled
                // bar.
                float num = (float)((Time.frameCount - this.m_StartFrame) / (this.akp.m_NbLevel + (this.m_ResumeSaveGame ? 3.0 : 1.0)));
                rect2.width *= num;
                Rect sourceRect = new Rect(0.0f, 0.0f, num, 1f);
                GUI.DrawTextureWithTexCoords(CGui.AutoGetLocal(rect2), CGui.GetTexture(CGui.q.aL, CGui.r.B), sourceRect);
                Rect rect3 = rect2;
                rect3.y -= rect3.height * 0.3f;
                rect3.height *= 1.6f;
                rect3.width = rect3.height * 89f / 167f;
                rect3.x -= rect3.width * 0.25f;
                CGui.DrawTexture(rect3, CGui.GetTexture(CGui.q.al, CGui.r.A));
                // The right cap mirrors the left one around the bar's centre through a negative
                // width.
                rect3.x = (float)((double)x1 * 2.0 - (double)rect3.x);
                rect3.width = -rect3.width;
                CGui.DrawTexture(rect3, CGui.GetTexture(CGui.q.al, CGui.r.A));
                float x2 = rect2.xMax;
                rect2.y -= rect2.height * 0.2f;
                rect2.height *= 1.4f;
                // A marker 1.4 times the bar height, with a 220:200 aspect, is centred on the
                // fill's end.
                rect2.width = rect2.height * 220f / 200f;
                rect2.x = (float)((double)x2 - (double)rect2.width * 0.5);
                CGui.DrawTexture(rect2, CGui.GetTexture(CGui.q.aL, CGui.r.a));
            }
        }
        else
            Txt = CMenuSys.GetText("LoadingFailed");
        CGui.Text(Txt, 512f, 384f, CGui.S.A, CGui.S.A, true, false, 99999f, (GUIStyle)null, 5f);
    }

    /// <summary>
    /// Prefers CGuiEntity.A. With no hovered entity and CTrigger.ckr set, it raycasts 3.075, with
    /// items able to block this ray. On a click it fires over, down and exit on the hit entity.
    /// Clickables of kind b resolve to their attached item.
    /// </summary>
    internal CGuiEntity GetMouseOver() {
        CGuiEntity cguiEntity = CGuiEntity.A;
        if (cguiEntity == null && CTrigger.ckr != null) {
            CGui.ResetMatrix();
            Ray Ray = CGui.ScreenPointToRay(new Vector3(CGui.aur.x, CGui.aur.y, 0.0f));
            RaycastHit Hit;
            if (Physics.Raycast(Ray, out Hit, 3.075f, ~(CGame.ajp | CTrigger.a))) {
                cguiEntity = Hit.collider.GetComponent<CGuiEntity>();
                if (cguiEntity != null && CInput.awi) {
                    cguiEntity.OnMouseOver();
                    cguiEntity.OnMouseDown();
                    cguiEntity.OnMouseExit();
                }
            }
        }
        if (cguiEntity != null && cguiEntity.avy == CGuiEntity.s.b)
            cguiEntity = (cguiEntity as CGuiClickable).GetAttachedItem();
        return cguiEntity;
    }

    internal void SetToolTip(CMob Mob) {
        // The tooltip lists name and family, a level unless btr is C, a coloured genus unless btr
        // is a, hp abo over m_MaxHp, and the ability being cast when abt is not A.
        string str1 = Mob.brb.GetName() + "\n" + Mob.brb.GetFamily();
        if (Mob.brb.btr != CMobDesc.n.C)
            str1 = str1 + " " + string.Format(CMenuSys.GetText("ItemLevelN"), (object)((CEntity)Mob).B);
        if (Mob.brb.btr != CMobDesc.n.a)
            str1 = str1 + "\n" + CGui.ColorTag(Mob.brb.GetGenus(), CMobDesc.GenusColors[(int)Mob.brb.btr]);
        string str2 = str1 + "\n" + Mob.abo + "/" + Mob.m_MaxHp;
        if (Mob.abt != CAncestor.t.A) {
            CAbilityDesc cabilityDesc = Mob.brb.bug[(int)Mob.abt].A;
            str2 = str2 + "\n" + CMenuSys.GetText("Casting") + ": " + cabilityDesc.GetName();
        }
        bool flag = true;
        // Attributes at 5 or below are hidden unless m_DevMode is set, which shows all attributes.
        float Limit = !CGame.m_DevMode ? 5f : 0.0f;
        // Attributes run from h up to, but not including, i. Each group gets its header once:
        // AttDefense below index 17, AttResistance above. The flag is reset after J so the next
        // group gets its own header.
        for (global::B.i index = global::B.i.h; index < global::B.i.i; ++index) {
            float num = CDictionary.Eval(Mob.brb.bud[(int)index], ((CEntity)Mob).B);
            if ((double)num > (double)Limit) {
                // Shown as a percentage with format "0.#"; a ratio of 0.125 prints as 12.5%.
                float num1 = Mob.GetAttributeRatio(index, ((CEntity)Mob).B) * 100f;
                if (flag) {
                    flag = false;
                    str2 = str2 + "\n\n" + CGui.ColorTag(CMenuSys.GetText((int)index < 17 ? "AttDefense" : "AttResistance"), false);
                }
                string str3 = CMenuSys.GetText(CClassDesc.GetName(index));
                str2 = str2 + "\n" + str3 + ": " + num1.ToString("0.#") + "%";
            }
            if (index == global::B.i.J)
                flag = true;
        }
        CGui.SetToolTip(str2, global::b.p.a, false);
    }

    /// <summary>
    /// Draws a 180x120 zone above Pos as 60x60 buttons, three per row, wrapping after q.b. While
    /// dragging, every button shows A. Otherwise the current direction or a pressed hover shows C,
    /// and a hover shows B. Pressing runs the command unless dragging or paused.
    /// </summary>
    private void GuiArrows(Vector3 Pos, float Scale) {
        CGui.SetRelativeGuiMatrix(Pos, Scale);
        Pos.x = -90f;
        Pos.y = -120f;
        Rect rect = new Rect(Pos.x, Pos.y, 180f, 120f);
        CGui.DeclareZone(rect);
        rect.width = rect.height = 60f;
        for (CGui.q index = CGui.q.a; index <= CGui.q.D; ++index) {
            bool flag = rect.Contains(CGui.avj);
            bool zoneActive = this.ako.asv == CParty.bvr[(int)index];
            CGui.r state = this.DraggingItem() ? CGui.r.A : (zoneActive ? CGui.r.C : (flag ? CInput.B ? CGui.r.C : CGui.r.B : CGui.r.A));
            CGui.DrawTexture(rect, CGui.GetTexture(index, state));
            if (index == CGui.q.b) {
                rect.x = Pos.x;
                rect.y += 60f;
            }
            else
                rect.x += 60f;
            if (flag && CInput.B && (!this.DraggingItem() && !this.ActivePaused()))
                this.ako.Process(CParty.bvr[(int)index], CInput.awi);
        }
    }

    /// <summary>
    /// Centres a panel of Height*Scale between aok, or 0 when CoverUp is B, and aol, or 768 when
    /// CoverDown is B. A panel that fits stays centred. Otherwise sides left at a widen to the
    /// screen edge; a panel still too tall shrinks by the ratio and CGui.h grows by its inverse;
    /// else the panel shifts inside. Example: both B, Height 1000, Scale 1 give Scale 0.768 and y
    /// 384.
    /// </summary>
    private void BindScaleAndGetCenterY(float Height, ref float Scale, ref float y, CGame.G CoverUp = CGame.G.a, CGame.G CoverDown = 0) {
        float num1 = CoverDown == CGame.G.B ? 768f : this.aol;
        float num2 = CoverUp == CGame.G.B ? 0.0f : this.aok;
        float num3 = num1 - num2;
        float num4 = Height * Scale;
        y = (num1 + num2) * 0.5f;
        float num5 = y + num4 * 0.5f;
        // q records whether the panel's bottom edge lies more than 15 below aol.
        this.q = (double)num5 > (double)this.aol + 15.0;
        if ((double)num4 < (double)num3)
            return;
        // With both sides at a, a panel that overlaps the bounds but stays on screen keeps its
        // centred position.
        if (CoverUp == CGame.G.a && CoverDown == CGame.G.a && ((double)y - (double)num4 * 0.5 >= 0.0 && (double)num5 <= 768.0))
            return;
        if (CoverUp == CGame.G.a)
            num2 = 0.0f;
        if (CoverDown == CGame.G.a)
            num1 = 768f;
        float num6 = num1 - num2;
        if ((double)num4 > (double)num6) {
            float num7 = num6 / num4;
            Scale *= num7;
            y = (num1 + num2) * 0.5f;
            CGui.h *= 1f / num7;
            num5 = y + num6 * 0.5f;
        }
        else {
            float num7 = (float)((double)y - (double)num4 * 0.5);
            if ((double)num7 < (double)num2)
                y += num2 - num7;
            float num8 = y + num4 * 0.5f;
            if ((double)num8 > (double)num1)
                y -= num8 - num1;
            num5 = y + num4 * 0.5f;
        }
        this.q = (double)num5 > (double)this.aol + 15.0;
    }
}
