using UnityEngine;

internal partial class CMapEditor : MonoBehaviour {
	const int VisibleAssetCount=8, UndoSize=1250, CopySize=1000, AssetScrollMargin=3;
	const float AssetRowHeight=25f;
	const string DefaultMobHP="MobHP * 0.25";
	const float DefaultMobHPRatio=0.25f;
	public Camera s_EditorCamGui;
	public GUITexture PanelTexture;
	internal static CMap bhu;
	internal static CGame Game;
	internal int C, SeeLevel, TargetLevel;
	internal static c.b[] m_desc={c.b.J, c.b.j, c.b.K, c.b.k}, LevelTextIds={c.b.L}, CellTextIds={
		c.b.l, c.b.M, c.b.m, c.b.N, c.b.n, c.b.O, c.b.o, c.b.P,
		c.b.p, c.b.Q, c.b.q, c.b.R, c.b.r, c.b.S, c.b.s, c.b.T, c.b.t, c.b.U
	}, m_desccomplements={c.b.Y, c.b.y, c.b.Z}, BrushTextIds={
		c.b.Bt, c.b.BU, c.b.Bu, c.b.BV, c.b.Bv, 
		c.b.BX, c.b.BW, c.b.Bw, c.b.Bx, c.b.BY
	}, LightTextIds={c.b.V, c.b.v, c.b.W, c.b.w, c.b.X, c.b.x};
	internal static c.b[] MobTextIds={c.b.bR, c.b.br, c.b.bS, c.b.bs, c.b.bT, c.b.bt, c.b.bU}, ItemTextIds={
		c.b.CA, c.b.Ca, c.b.CB, c.b.Cb, c.b.CC, c.b.Cc, c.b.CD
	}, BrushAltTextIds={c.b.Bw, c.b.BW}, TriggerTextIds={c.b.Bz, c.b.bA, c.b.ba}, sel_WallGround={c.b.bB, c.b.bb};
	internal b.W[] biu={b.W.d, b.W.A, b.W.a, b.W.D, b.W.E, b.W.B, b.W.c, b.W.C, b.W.b};
	internal static string[] BrushPopupTexts=null, ItemPopupTexts=null;
	static int[] GoldValues={3000, 150, 1800, 100, 600, 50, 300, 10, 50, 5, 0, 1};
	internal static string[] BrushTexts, CellTexts, ItemTexts, ItemNames;
	internal static string[] bil, GearTexts, MobTexts, SoundTexts, MusicTexts, LightTexts, WeaponNames;
	internal static b.c[] Slots;
	internal static int[] SlotIndex;
	CEnv.p biv, bix, m_PrevType;
	internal v[] biy;
	v m_PrevValue;
	int m_PrevLevel;	// item type the filtered item list of the panel was built for
	internal V[] bja;
	internal int[] BrushModes;
	internal int[][] SelectedAssets;
	int AssetCount;
	float[] CamHeights;
	bool[] LayerVisible;
	w bjg;
	int EditStep;
	int HoverRow, HoverCol, HoverLevel;
	CLevel.m CopiedCell;
	string[] m_tmpcomplements;
	int[] m_AllowedItems;
	Vector2[] m_Scroll;
	Vector2 bjm, bjn;
	internal CEnv bjo, m_PrevEnv;
	float LastClickTime, LastKeyTime;
	internal int SelStartRow, SelStartCol, SelEndRow, SelEndCol, DragRow, DragCol, m_pz, m_px, CopyRow;
	internal int UndoLast, UndoFirst, UndoTop;
	internal int PasteRow, PasteCol, CopyRows, CopyCols, MobRow, MobCol;
	internal CMobGroup.e bjs;
	Vector3 m_CellWhenPressed, DragEnd;
	Vector2 m_MouseScreenPosWhenPressed;	// mouse at the middle-button press (Vector2: Vector2 - Vector3 is ambiguous)
	internal bool m_bSomethingChanged, PopupOpen, ShowGrid, ShowPaths, ShowLights;
	internal bool m_bEditorCamSet, m_bMovingCameraWithMiddleMouseButton, m_bEditorGuiItemEffects;	// a middle-button pan moved the view; panning; the preview has something visible
	internal CCamera EditorCCamera;
	X bkc;
	internal enum EMenu { Modified, Locked }	// panel state: 0 shows the asset panel (an arrow change keeps it there); Locked hides Undo/Redo
	EMenu m_menu;
	internal bool ShowMobs, ShowItems, ShowTriggers, ShowSounds, ShowDoors, ShowDecals, ShowWater, ShowFog, ShowMinimap, ShowStats, ShowHelp;
	int MenuRow, MenuCol, PickRow, PickCol;
	CPath.Z bkt;
	Rect m_Area;
	CMob bkv;
	internal double LastBackupTime, LastLongBackupTime;
	internal bool m_AutoViewDistance = true;	// "Editor","AutoViewDistance" (set by CGame.StaticInit)
	KeyCode PendingKey;
	CEnv.p NextBrushType;
	V blc;
	v NextBrushSubType;
	int NextSlotIndex;
	CGearDesc.GearKind m_GearPartNeeded;
	int t;
	int NextBrushParam;
	CMobGroup.e blf;
	internal CLevel.J.j blg;
	internal int o, P, O, p;
	internal bool ItemIdentified, ItemCursed, ItemUnique;
	internal short blr;
	int ItemSlotIndex, ItemToon;
	b.c m_PrevItemSlot;
	CGearDesc.GearKind m_GearPart, m_PrevGearPart;
	CItem blx;
	CWeaponDesc.cf m_PrevSsubtype2;
	CWeaponDesc.ce m_PrevOnHandWeaponSlot;
	x[] UndoBuffer, bme;
	int PopupX, PopupY, PopupW, PopupH, PopupSel, PopupHover, PopupId;
	bool ShiftDown, CtrlDown, AltDown, MouseDown;
	y bmm;
	Z Border;
	float PanX, PanY;
	internal int BrushParam, BrushParam2, BrushParam3;
	internal b.x bmr;
	internal float CamHeightOffset, LastCamHeightOffset;
	internal bool ShowCeilingLights;
	internal float TrapTimer;
	internal bool TrapActive;
	internal CStringBuilder bnv, bnu;
	Object m_OldItem;
	GameObject m_EditorGuiItem;
	float LastFarDecrease, LastFarIncrease;
	bool MiddleDown, MiddleUp, MiddleHeld;
	int StatMobs, StatItems, StatGold, StatXP, StatTraps;
	string[] StatTexts;
	bool[] StatFlags;
	int StatLevel, StatRow, StatCol;
	internal int d=-1, E=-1;
	public float CamHeight=50, ZoomSpeed=50;
	internal int N=-2, n=-2;
	float PanelWidth=204.8f;
	internal bool ShowCeiling=true, ShowWalls=true, ShowFloor=true, ShowObjects=true, ShowOther=true;
	internal float MobRadius=5;
	internal string MobHPFormula=DefaultMobHP;
	internal int MobChance=100;
	internal int ItemCount=1;
	internal CItemDesc.cb bly=CItemDesc.cb.a;
	CWeaponDesc.cf m_ssubtype=CWeaponDesc.cf.f;
	CWeaponDesc.ce m_OnHandWeaponSlot=CWeaponDesc.ce.c;
	int ItemQuantity=1, ItemStack=1;
	int GoldMin=30, GoldMax=30;
	internal b.w bmq=b.w.b;
	internal int DoorKey=1, DoorLink=-1;
	internal b.v AmbientSound=b.v.C, StepSound=b.v.C, EventSound=b.v.C;
	internal float CamHeightStep=3;
	internal bool DrawFloors=true, DrawWalls=true, DrawCeilings=true, DrawObjects=true, DrawLights=true, DrawMobs=true, DrawItems=true, DrawTriggers=true, DrawPaths=true;
	internal string DungeonName="D01";
	internal string TrapEffect="PoisonField";
	internal string TrapEffect2="PoisonField";
	internal string LevelFlag="NoLevelSave";
	internal int LinkedLevel=-1;
	internal int TrapDamage=2;
	internal float TrapDelay=3;
	internal float TrapRadius=1.5f;
	internal string[] ScriptParams=new string[24];
	internal bool EdLight=true;
	internal bool AmbientOn=true;
	internal bool AutoFarClip=true;
	int StatSel=-1;
	internal static string[] bkw, bkx;	// dungeon names: the full list (built-in first, then user maps) and the cached built-in ones
	internal static string[] bio, bip;	// names for the path picker and for the selected path's points
	internal static int[] bod={600, 100, 100, 10, 0, 1};	// delay slider table, pairs of (threshold, step) in tenths of a second: 0.1 s steps to 10 s, 1 s to 1', then 10 s
	internal static c.b[] bia=CellTextIds;	// switch mode names from mode 5 on (SwitchModeToName): Add (5) to SetTo (22)
	internal float bjq, bjr;	// grid cell width and height on the 1024x768 screen
	internal int H, h;	// last visible row and column of the grid
	internal int j, aJ;	// selected asset number in the grid pass; cells holding the selected monster
	internal GameObject bnw;	// selected wall asset
	internal int s, S;	// increment of a new path point; selected point of the path
	internal CLevel.m bji;	// cell whose switch targets are edited (SetOverMode)
	internal int bjh, f, G, g;	// its row, column, side and level
	internal bool bjz, bjw;	// wait for button up before the next Assign; level was just changed
	internal int U, ad, aE, aF;	// switch target values: ced read by copy, ced of a new target, a, delay B
	internal bool bke, bkf, bkg, bkh;	// target flags: bits 1, 2, 4 clear; bit 16 (follows the monster)
	internal string bnk;	// ability name of an ApplyAbility target
	internal bool DragSelects, LootMode, MobCanFall, bks;	// drag selects or unselects; loot mode; monsters can fall; pasting
	internal bool bkm, bki, bkj, bkk, bkl;	// item switch settings: item set, triggering, bit 8, any level, any sub id
	internal int ae;	// switch position index / number of items held
	internal global::b.v bms = global::b.v.C, bmt = global::b.v.C;	// copied cell sides (bdv, bdw), as an empty cell's
	internal float bmv, bmx;	// copied floor and room heights
	internal bool bmj, bmk, bml, bmy;	// cells copied; cut; move on paste; undo already pushed
	internal int aA, aa, aB, ab, aC, ac, aD;	// selection count and level; copied rows aB..aC, columns ab..ac, level aD
	internal int blt, aj, aL, aK, ak;	// toon for targeted random items, last value and level shown, counts
	internal string[] boe;	// targeted random text per slot
	internal bool[] bof;	// slots that the paper doll uses
	internal int Y, bmg, bmf, bmh;	// resize bounds, 1-based: first row, last row, first column, last column
	internal int R, r, L;	// pending level shift in rows and columns; level height before the change
	internal bool bkd;	// level move or height change waiting for confirmation
	internal int I, i, J;	// row, column and side of the last Assign
	internal int D, af, ag, aG;	// env of the level; level or duration; elevation count; effect content index
	internal int q, Q, ah, ai, aH, aI;	// XP and group counts above and up to the monster level
	internal float bmo, bmp, bnm, bnn;	// floor and ceiling height offsets; lift heights
	internal bool bna, bnb, bkn, bnh, blo, blp, blq;	// copied field settings
	internal bool bnc, bnd, bne, bnf, bng;	// copied field: party, monsters, items affected
	internal string bni, bnl, bno;	// copied field name, path, lift speed
	internal int blh, bli, blj, blk, bll, blm, bln;	// copied generator settings
	internal CStringBuilder bnj;	// copied ability of an ability field
	internal int m_NbMob {
		get {
			return (int)bja[6];
		}
		set {
			bja[6]=(V)value;
		}
	}
	internal int m_MobLevel {
		get {
			return BrushModes[6];
		}
		set {
			BrushModes[6]=value;
		}
	}
	internal CItemDesc.Z m_ItemType {
		get {
			return (CItemDesc.Z)BrushModes[7];
		}
		set {
			BrushModes[7]=(int)value;
		}
	}
	internal int m_ItemLevel {
		get {
			return (int)bja[7];
		}
		set {
			bja[7]=(V)value;
		}
	}
	/// <summary>
	/// SelectedAssets stores the number plus one, so a stored 0 reads as -1.
	/// </summary>
	internal int m_ItemNum {
		get {
			return SelectedAssets[7][(int)m_ItemType]-1;
		}
		set {
			SelectedAssets[7][(int)m_ItemType]=value+1;
		}
	}
	internal b.c m_ItemSlot {
		get {
			return Slots[ItemSlotIndex];
		}
		set {
			ItemSlotIndex=SlotIndex[(int)value];
		}
	}
	// The names the asset panel (CMapEditor.AssetPanel.cs) gives to the brush state above.
	internal CEnv.p m_Type { get { return biv; } set { biv=value; } }
	internal CEnv.p m_TypeNeeded { get { return NextBrushType; } set { NextBrushType=value; } }
	internal int[][] m_Selection { get { return SelectedAssets; } }
	internal v[] m_CurAssetPack { get { return biy; } }
	internal v m_AssetPackNeeded { get { return NextBrushSubType; } set { NextBrushSubType=value; } }
	internal int[] m_CurEditedItemLevelsHA { get { return BrushModes; } }
	internal int m_LevelNeeded { get { return t; } set { t=value; } }
	internal V[] m_CurEditedItemComponentHA { get { return bja; } }
	internal V m_ExtraAssetSpawn { get { return blc; } set { blc=value; } }
	internal int m_GridWidth { get { return H; } set { H=value; } }
	internal int m_GridHeight { get { return h; } set { h=value; } }
	internal static string[] m_ddtext { get { return ItemTexts; } }
	internal static string[] ItemTypeName { get { return ItemTexts; } }
	internal static string[] m_itemslot { get { return GearTexts; } }
	internal static string[] m_ssubtypetext { get { return WeaponNames; } }
	internal static string[] m_itemuseattr { get { return ItemNames; } }
	internal static string[] m_itemtype { get { return bil; } }
	// The mouse is on the map view, not over the panel (a middle-button pan measures cells on the ground).
	bool m_bMouseOnGround { get { return !m_Area.Contains(CGui.aur); } }
	/// <summary>
	/// For item type Z.d the sub id is packed as toon in bits 0-1 and slot in bits 2 and up. For
	/// example, toon 2 and slot 5 give 2 + 5*4 = 22.
	/// </summary>
	internal short GetItemSubId() {
		if(m_ItemType!=CItemDesc.Z.d) return blr;
		return (short) (ItemToon+(((int)m_ItemSlot)<<2));
	}
	/// <summary>
	/// This is the reverse of GetItemSubId. Slot is masked to 5 bits, so only slots 0-31 come back,
	/// and toon is masked to 0-3.
	/// </summary>
	internal static void UnpackRandomSubId(short SubId, out int Toon, out b.c Slot) {
		Toon=SubId & 3;
		Slot=(b.c) ((SubId >> 2) & 31);
	}
	internal void CopyRandomSubId(short SubId) {
		if(m_ItemType==CItemDesc.Z.d) {
			b.c TempSlot;
			UnpackRandomSubId(SubId, out ItemToon, out TempSlot);
			m_ItemSlot=TempSlot;
		}
		else blr=(sbyte) SubId;
	}
	z m_CellEditMode {
		get {
			return (z)BrushModes[(int)biv];
		}
	}
	void Start() {
		bhu=GetComponent<CMap>();
		EditorCCamera=s_EditorCamGui.GetComponent<CCamera>();
		Game=GetComponent<CGame>();
		m_bSomethingChanged=true;
		bja=new V[10];
		biy=new v[10];
		SelectedAssets=new int[10][];
		m_Scroll=new Vector2[10];
		
		BrushTexts=new string[BrushTextIds.Length];
		ItemTexts=new string[ItemTextIds.Length];
		GearTexts=new string[7];
		ItemNames=new string[6];
		WeaponNames=new string[12];
		MobTexts=new string[7];
		CellTexts=new string[CellTextIds.Length];
		LightTexts=new string[LightTextIds.Length];
		CamHeights=new float[10];
		
		// Every entry in both buffers is initialised up front, so later edits only call Set on
		// existing entries.
		UndoBuffer=CToo.NewArray<x>(UndoSize);
		for(int i=0; i<UndoSize; i++) UndoBuffer[i].Init();
		ClearUndo();
		bme=CToo.NewArray<x>(CopySize);
		for(int i=0; i<CopySize; i++) bme[i].Init();
		for(int i=0; i<10; i++) {
			// Brush type 7 keeps one selection per item type, which is 18 entries. Every other
			// brush type keeps 3.
			if(i==7) SelectedAssets[i]=new int[18];
			else SelectedAssets[i]=new int[3];
			CamHeights[i]=EditorCCamera.B;
		}

		for(int i=0; i<BrushTexts.Length; i++) BrushTexts[i]=CMenuSys.GetText(BrushTextIds[i], 0);
		for(int i=0; i<ItemTextIds.Length; i++) ItemTexts[i]=CMenuSys.GetText(ItemTextIds[i], 0);
		for(int i=0; i<GearTexts.Length; i++) GearTexts[i]=CMenuSys.GetText("Gear"+CGearDesc.KindNames[i], true, 0);
		for(int i=0; i<ItemNames.Length; i++) ItemNames[i]=CItemDesc.GetName((CItemDesc.cb) i);
		for(int i=0; i<WeaponNames.Length; i++) WeaponNames[i]=CWeaponDesc.GetName((CWeaponDesc.cf) i);
		for(int i=0; i<MobTexts.Length; i++) MobTexts[i]=CMenuSys.GetText(MobTextIds[i], 0);
		for(int i=0; i<CellTextIds.Length; i++) CellTexts[i]=CMenuSys.GetText(CellTextIds[i], 0);
		for(int i=0; i<LightTextIds.Length; i++) LightTexts[i]=CMenuSys.GetText(LightTextIds[i], 0);
		
		for(int i=0; i<ScriptParams.Length; i++) ScriptParams[i]="0";
		int MainSlots=0;
		for(int i=0; i<18; i++) if(CGearDesc.ash[i]==b.c.J) MainSlots++;
		bil=new string[MainSlots];
		Slots=new b.c[MainSlots];
		SlotIndex=new int[19];
		// The first pass gives each slot that maps to b.c.J its own index in Slots. The second
		// pass then gives every other slot the index of the slot it maps to. That lookup needs the
		// first pass to be complete.
		for(int i=0, j=0; i<18; i++) {
			b.c Cell=CGearDesc.ash[i];
			if(Cell==b.c.J) {
				SlotIndex[i]=j;
				bil[j]=CGearDesc.GetName((b.c) i);
				Slots[j++]=(b.c) i;
			}
		}
		for(int i=0; i<18; i++) {
			b.c CellUnpacked=CGearDesc.ash[i];
			if(CellUnpacked!=b.c.J) SlotIndex[i]=SlotIndex[(int)CellUnpacked];
		}
		
		BrushModes=new int[10];
		LayerVisible=new bool[7];
		SelectedAssets[3][0]=2;
		SelectedAssets[0][0]=1;

		bjo=CMap.s_Envs[0];
		m_tmpcomplements=null;
		PopupOpen=false;
		bjg=w.A;
		bkc=X.A;
		
		bnv=new CStringBuilder();
		bnu=new CStringBuilder();
		m_ItemSlot=b.c.J;
		m_GearPart=CGearDesc.GearKind.All;
		blx=new CItem();
		m_NbMob=1;
		m_MobLevel=1;
		SelectedAssets[7][6]=1;
		ClearLastAssigned();
		ResetNextValues();
	}
	internal void StartFromGame() {
		Input.ResetInputAxes();
		Game.aks=true;
		bhu.Uninit();
		Game.Uninit();
		CGui.ComputeContext();
		PanelTexture.enabled=true;
		SetEdLight(false);
		Game.aqb=6;
		Game.alc.Start();
		ForceReSetCam();
	}
	/// <summary>
	/// The panel is anchored to the right edge of a 1024x768 layout, inset by CGui.aun.
	/// </summary>
	void SetPanel() {
		CGui.Set(PanelTexture, m_Area=new Rect(1024-PanelWidth-CGui.aun, 0, PanelWidth, 768));
	}
	internal void SetCam() {
		CLevel Level=bhu.m_Levels[C];
		// The view's top-left corner is moved onto cell (d, E). Cells are 3 units wide,
		// and the 0.01 offset keeps the edge just inside the cell.
		Vector3 CornerPos=CGui.ScreenToWorldPoint(new Vector3(CGui.aun, 768, CamHeight)),
			NewPos=new Vector3((E+Level.d)*3f+0.01f, Level.ayx+CamHeightOffset, (d+Level.ayz)*3f+0.01f);
		CGui.atg.atd.transform.position+=NewPos-CornerPos;
		SetPanel();
		m_bSomethingChanged=true;
	}
	/// <summary>
	/// Adds an entry and then swaps it with the one that was last, so the new entry sits before the
	/// previous last one and is undone after it. When the buffer was empty there is nothing to
	/// swap.
	/// </summary>
	internal void AddPreviousUndo(CLevel Level, int Row, int Col, CLevel.m Cell) {
		int OldLast=UndoLast;
		AddUndo(Level, Row, Col, Cell);
		if(OldLast>=0) CToo.Swap(ref UndoBuffer[OldLast], ref UndoBuffer[UndoLast]);
	}
	/// <summary>
	/// Undo history is a ring of UndoSize entries. UndoFirst is the oldest entry, UndoLast the
	/// newest applied one and UndoTop the newest that can be redone. -1 in all three means empty.
	/// </summary>
	internal void AddUndo(CLevel Level, int Row, int Col, CLevel.m Cell) {
		// If everything has been undone, the ring restarts, so the new entry becomes the oldest.
		if(UndoLast<0) UndoFirst=-1;
		if(++UndoLast>=UndoSize) UndoLast-=UndoSize;
		UndoBuffer[UndoLast].Set(Level.aza, Row+Level.ayz, Col+Level.d, Cell);
		// A new edit drops any redo entries past this point.
		UndoTop=UndoLast;
		if(UndoFirst<0) UndoFirst=UndoLast;
		else if(UndoLast==UndoFirst && ++UndoFirst>=UndoSize) UndoFirst-=UndoSize;
	}
	internal void ClearUndo() {
		UndoLast=UndoFirst=UndoTop=-1;
	}
	/// <summary>
	/// Steps backwards through the ring. It keeps going while the entry just undone has kind x.Y.B,
	/// so a group of such entries is undone in one call. Reaching UndoFirst empties the history,
	/// but UndoFirst and UndoTop stay set so Redo can replay from the start.
	/// </summary>
	internal void Undo() {
		if(UndoLast>=0) {
			while(true) {
				UndoBuffer[UndoLast].Undo();
				if(UndoLast==UndoFirst) {
					UndoLast=-1;
					break;
				}
				bool IsGroup=(UndoBuffer[UndoLast].a==x.Y.B);
				if(--UndoLast<0) UndoLast+=UndoSize;
				if(!IsGroup) break;
			}
			if(biv==CEnv.p.E) FindAllTargetedRandom(true);
		}
	}
	internal void Redo() {
		// The first step is always replayed. Later steps are taken only while the next entry has
		// kind x.Y.B, which matches the grouping Undo uses. With UndoLast at -1, replay starts at
		// UndoFirst.
		for(bool First=true; UndoLast!=UndoTop; First=false) {
			int Next=UndoLast;
			if(Next>=0) {
				if(++Next>=UndoSize) Next-=UndoSize;
			}
			else Next=UndoFirst;
			if(!First && UndoBuffer[Next].a!=x.Y.B) break;
			UndoLast=Next;
			UndoBuffer[UndoLast].Undo();
		}
		if(biv==CEnv.p.E) FindAllTargetedRandom(true);
	}
	void ResetNextValues() {
		NextBrushType=biv;
		t=BrushModes[(int)biv];
		blc=bja[(int)biv];
		NextSlotIndex=ItemSlotIndex;
		if(NextBrushType==CEnv.p.E) {
			if(m_ItemType==CItemDesc.Z.d) NextBrushSubType=(v)GetItemSubId();
		}
		else NextBrushSubType=biy[(int)biv];
		m_GearPartNeeded=m_GearPart;
		blf=bjs;
		NextBrushParam=BrushParam;
	}
	/// <summary>
	/// The flag is returned once and cleared, so only one caller sees each press. Update sets it
	/// again every frame.
	/// </summary>
	internal bool UseMiddleButtonDown() {
		bool BtnDown=MiddleDown;
		MiddleDown=false;
		return BtnDown;
	}
	internal bool UseMiddleButtonUp() {
		bool BtnUp=MiddleUp;
		MiddleUp=false;
		return BtnUp;
	}
	void Update() {
		// The pending key and the middle-button flags are read before the early return, so a key
		// press is consumed even on frames that do no editing.
		KeyCode PressedKey=PendingKey;
		PendingKey=KeyCode.None;
		MiddleDown=CInput.GetKeyDown(b.t.aU);
		MiddleUp=CInput.GetKeyUp(b.t.aU);
		MiddleHeld=CInput.GetKey(b.t.aU);
		
		if(!Game.aks || CGame.akf.Active() || bhu.m_Levels==null) return;
		
		Game.alg+=Time.deltaTime;
		// This runs a backup every 300 seconds of Game.ali. When at least 1800 seconds have passed
		// since the last long backup, that tick writes the "30min" backup in place of the "5min"
		// one, so the two never happen on the same tick.
		if(Game.ali>LastBackupTime+300) {
			LastBackupTime=Game.ali;
			if(Game.ali>LastLongBackupTime+1800) {
				LastLongBackupTime=Game.ali;
				bhu.BackupDungeon("30min", false);
			}
			else bhu.BackupDungeon("5min", true);
		}
		
		if(CInput.GetKeyReapeat(b.t.ak)) SetCurrentLevel(C-1, false);
		else if(CInput.GetKeyReapeat(b.t.aK)) SetCurrentLevel(C+1, false);
		else if(CInput.GetKeyReapeat(b.t.al)) SetSeeOtherLevel(SeeLevel-1);
		else if(CInput.GetKeyReapeat(b.t.aL)) SetSeeOtherLevel(SeeLevel+1);
		
		// While the camera orbits, the only input handled here is the stop-orbiting input. The two
		// input flags are then cleared so nothing else reacts to them this frame.
		if(EditorCCamera.acd) {
			if(CInput.a) EditorCCamera.StopOrbiting();
			CInput.awi=CInput.B=false;
			return;
		}
		if(CGui.atf.acd) {
			if(CGui.atf.acl!=CCamera.q.B) {
				if(CInput.b) SetAmbient(!AmbientOn);
				if(CInput.awi) { EdLight=!EdLight; SetEdLight(true); }
			}
			CGame.ake.Update(Time.deltaTime);
			// The far clip plane shrinks by 1.5% while the frame rate is below FarLow and grows by
			// 0.35% once it reaches FarHigh. The gap between the two values keeps it from going
			// back and forth. Each change waits until a second has passed since the last change
			// the other way. The range is limited to Game.ana..200. The thresholds are lower when
			// another level is shown as well.
			if(AutoFarClip) {
				float Fps=CGame.ake.Get();
				float FarLow, FarHigh;
				if(SeeLevel!=C) {
					FarLow=35; FarHigh=47.5f;
				}
				else {
					FarLow=50; FarHigh=59.5f;
				}
				
				if(Fps<FarLow) {
					if(Time.time>LastFarIncrease+1) {
						Game.ald.farClipPlane=Mathf.Max(Game.ana, Game.ald.farClipPlane*0.985f);
						LastFarDecrease=Time.time;
					}
				}
				else if(Fps>=FarHigh) {
					if(Time.time>LastFarDecrease+1) {
						Game.ald.farClipPlane=Mathf.Min(200, Game.ald.farClipPlane*1.0035f);
						LastFarIncrease=Time.time;
					}
				}
				
			}
			return;
		}
		
		CLevel Level=bhu.m_Levels[C];
		bool MovedHorizontally=true, MovedVertically=true;
		if(CInput.GetKeyReapeat(b.t.aN)) E=Mathf.Max(-10, E-1);
		else if(CInput.GetKeyReapeat(b.t.an)) E=Mathf.Min(Level.ayw-2, E+1);
		else MovedHorizontally=false;
		if(CInput.GetKeyReapeat(b.t.am)) d=Mathf.Max(-10, d-1);
		else if(CInput.GetKeyReapeat(b.t.aM)) d=Mathf.Min(Level.ayv-2, d+1);
		else MovedVertically=false;
		Vector3 OldHoveredCell=Vector3.zero;
		float OldCamHeight=CamHeight;
		// Zoom is scaled by the current height, so each wheel step changes height by the same
		// fraction. Height is clamped to 3..150, and wheel input over the side panel is ignored.
		if(!m_Area.Contains(CGui.aur)) CamHeight=Mathf.Clamp(CamHeight-Input.GetAxis("Mouse ScrollWheel")*Time.deltaTime*ZoomSpeed*CamHeight, 3, 150);
		bool CamHeightOffsetChanged=(Mathf.Abs(CamHeight+(Level.ayx+CamHeightOffset)-CGui.atg.atd.transform.position.y)>0.001f);
		if(CamHeightOffsetChanged) {
			OldHoveredCell=GetCellUnderMouse(OldCamHeight);
			Vector3 LocalCamPos=CGui.atg.atd.transform.position;
			LocalCamPos.y=CamHeight;
			CGui.atg.atd.transform.position=LocalCamPos;
		}
		if(CamHeightOffsetChanged || MovedHorizontally || MovedVertically || LastCamHeightOffset!=CamHeightOffset) {
			SetCam();
			LastCamHeightOffset=CamHeightOffset;
			// After a zoom, the camera is shifted by whole cells so that the cell under the mouse
			// before the zoom is under it again. This is skipped when that cell lay past the
			// level's far edges.
			if(Mathf.Abs(CamHeight-OldCamHeight)>0.001f
				&& OldHoveredCell.x<=Level.d+Level.ayw-1 && OldHoveredCell.z<=Level.ayz+Level.ayv-1)
			{
				Vector3 ResetOffset=GetCellUnderMouse()-OldHoveredCell;
				E=Mathf.Clamp(E-(int) ResetOffset.x, -m_px+1, Level.ayw-2);
				d=Mathf.Clamp(d-(int) ResetOffset.z, -m_pz+1, Level.ayv-2);
				SetCam();
			}
		}
		if(PressedKey!=KeyCode.None) {
			if(CInput.IsKey(PressedKey, b.t.aJ)) {
				bhu.SaveDungeon();
				Game.StartFromEditor(bhu.m_FileName);
				Input.ResetInputAxes();
			}
			else if(CInput.IsKey(PressedKey, b.t.aI)) Level.Save(null, null, true);
			else if(CInput.IsKey(PressedKey, b.t.ai)) bhu.SaveDungeon();
			else {
				// Ten consecutive brush keys map in order to brush types 0..9. The choice only
				// takes effect through NextBrushType.
				for(b.t Key=b.t.aO; Key<=b.t.aO+9; Key++) {
					if(CInput.IsKey(PressedKey, Key)) {
						NextBrushType=(CEnv.p)(Key-b.t.aO);
						break;
					}
				}
			}
		}
	}
	internal void SetAmbient(bool On) {
		AmbientOn=On;
		RenderSettings.ambientLight=CCamera.GetAmbientColor(On? 6 : CGame.ajn.GetFloat("Video", "Ambient", 1));
	}
	internal void SetEdLight(bool On) {
		// Which light is set depends on the current EdLight field. The On parameter only switches
		// Game.ako.PartyLight.
		if(EdLight) Game.ako.SetCustomLight(1.2f, 15, Color.white, new Vector3(0.5f, -0.25f, 0));
		else Game.ako.SetAmbientLight();
		if(Game.ako.PartyLight!=null) Game.ako.PartyLight.enabled=On;
	}
	Vector3 GetCellUnderMouse() {
		return GetCellUnderMouse(CamHeight);
	}
	/// <summary>
	/// Converts the mouse position at the given height to world space, then to cell indices by
	/// flooring over the 3-unit cell size.
	/// </summary>
	Vector3 GetCellUnderMouse(float CamHeight) {
		Vector3 Out=CGui.ScreenToWorldPoint(new Vector3(CGui.aur.x, CGui.aur.y, CamHeight));
		Out.x=Mathf.Floor(Out.x/3f);
		Out.z=Mathf.Floor(Out.z/3f);
		return Out;
	}
	/// <summary>
	/// These brush types put auto and none entries at the head of their asset list. That shifts
	/// stored selections by one.
	/// </summary>
	bool NeedAutoAndNone(CEnv.p BrushType, v BrushSubType) {
		return (BrushType==CEnv.p.B && BrushSubType==0) || BrushType==CEnv.p.b || BrushType==CEnv.p.C;
	}
	bool NeedNone(CEnv.p BrushType, v BrushSubType) {
		return (BrushType==CEnv.p.B && BrushSubType==0)
			|| BrushType==CEnv.p.b || BrushType==CEnv.p.C || BrushType==CEnv.p.A || BrushType==CEnv.p.E || BrushType==CEnv.p.c;
	}
	int GetStartIndex(CEnv.p BrushType, v BrushSubType) {
		return NeedAutoAndNone(BrushType, BrushSubType)? -1 : 0;
	}
	internal int GetSelectedAsset(CEnv.p Type) {
		int SelectedAsset=SelectedAssets[(int)Type][(int)biy[(int)Type]];
		if(NeedAutoAndNone(Type, biy[(int)Type])) SelectedAsset--;
		return SelectedAsset;
	}
	int GetSelectedAssetNum(bool Clearing=false) {
		if(Clearing) return 0;
		int SelectedAsset;
		if(biv==CEnv.p.E) SelectedAsset=SelectedAssets[(int)biv][(int)m_ItemType];
		else SelectedAsset=SelectedAssets[(int)biv][(int)biy[(int)biv]];
		if(NeedAutoAndNone(biv, biy[(int)biv])) SelectedAsset--;
		return SelectedAsset;
	}
	internal string GetSelectedAssetName(CEnv.p Type) {
		return GetAssetName(Type, GetSelectedAsset(Type)-1);
	}
	/// <summary>
	/// A negative number stands for the placeholder entry and returns its menu text, not an asset
	/// name.
	/// </summary>
	internal string GetAssetName(CEnv.p Type, int Num) {
		if(Num<0) return CMenuSys.GetText("<"+c.b.A+">", true, 0);
		return bhu.GetLevel(C).GetEnv(bjo.age).GetObj(Type, Num).name;
	}
	/// <summary>
	/// The stored selection is one-based, and it gets one more step when the brush list begins with
	/// the extra entries of NeedAutoAndNone. The scroll is clamped so the selected row stays within
	/// the visible window. For example, with Asset=10 the range is rows (10-8+3)*25=125 to
	/// 10*25=250, scaled by CGui.GetH.
	/// </summary>
	void SetAssetSelectionNum(int EnvNum, int Asset, CEnv.p BrushType=CEnv.p.f) {
		if(BrushType==CEnv.p.f) BrushType=this.biv;
		if(EnvNum!=bjo.age && EnvNum>=0) bjo=bhu.GetEnv(EnvNum);
		if(NeedAutoAndNone(BrushType, biy[(int)BrushType])) Asset++;
		SelectedAssets[(int)BrushType][(int)biy[(int)BrushType]]=Asset=Asset+1;
		m_Scroll[(int)BrushType].y=Mathf.Clamp(m_Scroll[(int)BrushType].y, CGui.GetH((Asset-VisibleAssetCount+AssetScrollMargin)*AssetRowHeight), CGui.GetH(Asset*AssetRowHeight));
	}
	void StartOrbiting(int Row, int Col) {
		if(EditorCCamera.acd) return;
		
		CGui.atf.StartOrbiting(bhu.m_Levels[C].GetExactCellPos(Row, Col), 1.5f);
		PanelTexture.enabled=false;
		s_EditorCamGui.enabled=false;
		SetEdLight(true);
	}
	void ForceReSetCam() {
		LastCamHeightOffset=3;
		SetCam();
	}
}
