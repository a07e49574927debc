/*
 * Holds the shared runtime state of the game as a Unity component and sets that state up when the
 * scene starts. Start registers this instance in many static back-references and opens the ini
 * settings. It runs StaticInit only while the static ajd is still null, so static setup carries
 * over to later scenes, then builds the timed lists and loads the menu dungeon, a save, a named
 * dungeon or an editor default map. During play, StartDot feeds per-target dot lists, and delayed
 * switches and generators wait in lists kept sorted by due time. Uninit empties these lists and
 * expires the pooled combat events.
 */
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

partial class CGame : MonoBehaviour
{
	//
	// SECTION: Public Member Variables
	//

	public Boolean m_AbortLoading = false;

	public Single	m_DefaultLag		= 3.0f;
	public Single	m_LagHalfLife		= 0.04f;
	public Single	m_LagCutOff			= 0.04f;
	public Boolean	m_FixedUpdates		= true;
	public Int32	m_DumpImageID		= -1;

	//
	// SECTION: Constants
	//

	internal const Int32 N = 20;
	internal const Int32 N_Extended = 25;
	internal const Int32 TARGET_FPS = 60;
	internal const Int32 N_EditableSlots = 6;
	private const Int32		MAX_PARTY_LEVEL		= 40;
	internal const String	GUARDIANS_DUNGEON	= "DungeonBreaker1-c";
	internal const Int32	MAX_AUDIO_SOURCES	= 100;
	private const Int32		ID_RandCyc			= 249;
	internal const Int32	GameStatus_OK		= 100;
	internal const Int32	GameStatus_OutOfMem	= 101;
	
	internal const float	FIXEDTIME		= 1.0f/60.0f;	// The FixedTime used by a fixed rate of 60 fps
	
	internal const float	FALL_TIME		= 5.0f;
	internal const float	GUI_XSIZE		= 1.7f;
	internal const Int32	UI_SCALE		= 2;
	private const Single	ANIMATION_TIME	= 45.0f;
	private const Single	WARNING_TIME	= 1.8000001f;

	// Extra panel (akz): A character sheet and inventory (D is the same value), a talent tree, B chat log, b map;
	// C is no panel: ShowExtra(true, C) opens the last one again, ShowExtra(false, C) shuts it.
	internal enum a { A = 0, a = 1, B = 2, b = 3, C = 4, D = 0 }
	// Quick-consumable pick-list (ala): A none, a slot A, B slot B.
	internal enum QuickMenu { A = 0, a = 1, B = 2 }
	// Side of the screen a panel may cover (BindScaleAndGetCenterY): A not, a up to the screen edge, B the whole edge.
	internal enum G { A = 0, a = 1, B = 2 }
	// Timed loops (EnterLoop/ExitLoop, c_LoopNames): A game, a AI, B GUI, b init.
	internal enum D { A = 0, a = 1, B = 2, b = 3 }
	// Save mode: A overwrite, a keep two backups (-1, -2), B new numbered name if taken.
	internal enum h { A = 0, a = 1, B = 2 }

	//
	// SECTION: Class Variables and Methods
	//
	
	static internal Boolean		m_Analytics	= false;
	static internal Boolean		AllowDev	= false;
	static internal Boolean		CheckNewVersion = false;
	static internal Boolean		AutoMapping	= false;
	static internal Boolean		ajl	= false;	// the party selection is locked (select-all icon, right click); saved
	static internal Boolean		Verbose	= false;

	static internal Boolean		m_DevMode		= false;
	static internal Boolean		m_GhostMode		= false;
	static internal Boolean		m_CheatMode		= false;
	static internal Boolean		m_ShowFps		= false;
	static internal Boolean		m_Initialized	= false;

	/// <summary>
	/// Created in Start only when ajd is still null, and used there to time StaticInit in
	/// milliseconds.
	/// </summary>
	static internal CStopwatch	m_GameTimer;
	/// <summary>
	/// Created by StaticInit. Start treats a null value as the sign that static setup has not run
	/// yet, so it must stay non-null afterwards.
	/// </summary>
	static internal CGameDb		ajd;
	
	static internal UnityEngine.Object	m_DeathParticleSys;
	/// <summary>
	/// Settings read from Dungeon.ini and opened in Start before StaticInit. Every config read in
	/// StaticInit and Start goes through it, so it must exist before either one reads.
	/// </summary>
	static internal CTooIni				ajn;
	static internal Int32				m_IgnoreRaycastLayer;
	static internal Int32				m_ObstructLayerMask;
	/// <summary>
	/// Mask for the Ignore Raycast layer, 1 shifted by m_IgnoreRaycastLayer. For example, layer 2
	/// gives mask 4.
	/// </summary>
	static internal Int32				ajp;
	static internal Int32				m_NbPlayableDungeons;	// number of dungeons found (CMapEditor.FindAllDungeon)

	static internal String				m_Language = "English";

	static internal B.A					m_AutoCenterMouse;

	//
	// SECTION: Static Member Variables and Methods
	//
	
	static internal Single	    m_Bobbing;
	static internal Single		ajz;
	static private CToon.H		m_CombatLogMode	= CToon.H.A;
	
	static private Color		s_Color_RectMask;
	static private Color		s_Color_RectLive;
	static private Color		s_Color_RectHurt;

	static internal CIntervalTimer	m_BlinkTimer;
	static internal CFpsCounter	akd = new CFpsCounter(1.5f);
	static internal CAverageRate		ake;
	static internal CMenuManager	akf;
	static internal Vector3			akj;
	static internal GUIStyle		akk;
	static internal GUIStyle		akl;
	static internal GUIStyle		akm;
	static internal GUIStyle		akn;

	/// <summary>
	/// Set to the instance whose Start ran last and returned by Get. Start also copies this
	/// instance into the static fields of many other classes.
	/// </summary>
	internal static CGame m_Game;

	static internal Material	m_DyingMaterial;
	static internal Material	m_DpsLogMaterial;
	
	//
	// SECTION: Public Member Variables
	//
	
	internal CParty		ako;
	internal CMap		akp;
	internal CMap		Hov { get { return akp; } }	// TOClient's name for the map (cell and height queries, GetMobs)
	internal CStory		akq;
	internal Boolean	m_Initial;
	internal Boolean	aks;
	internal Boolean	m_IsBooting;
	internal Boolean	akt;	// mouse look (right button) active
	internal Boolean	m_IsLoading;
	internal Boolean	aku;	// the view turned while right-dragging
	internal Boolean	m_HidePlayerHud;
	internal Boolean	akv;	// recenter the cursor
	internal Boolean	m_SlowedTime;
	internal Boolean	akw;	// the mouse is over the inventory drop zone
	internal Boolean	m_ViewSpecialBot;
	internal Boolean	m_ShowPrimary;
	internal Boolean	m_ShowDebug;
	internal Boolean	m_Tier3;
	internal Boolean	m_ResumeSaveGame;
	
	internal KeyCode	akx;
	internal KeyCode	aky;

	internal CInputState	m_InputState;
	internal a			akz;	// extra panel shown while k is set
	internal QuickMenu	ala;	// quick-consumable pick-list: none, slot A, slot B
	internal CSelection		m_Selection;
	internal ItemStack[]	alb;
	internal CCamera		alc;
	internal Camera			ald;

	/// <summary>
	/// Game clock as this code reads it. StartDot stamps new dots with it, AddDelayedSwitch adds
	/// the switch delay to it, and EnterLoop records it. Start sets it to 5 at the beginning.
	/// </summary>
	internal Double		ale;
	internal Double		alf;
	internal Double		alg;
	internal Double		alh;
	/// <summary>
	/// Copied into both backup times of the map editor at the end of Start.
	/// </summary>
	internal Double		ali;
	internal Double		alj;
	internal Double		m_ResumeTime;
	internal Double		all;

	internal global::a.z		alm;
	
	internal float aln;
	internal float alo;
	internal float alp;
	internal float alq;
	internal float alr;

	internal Vector3	als;
	internal Vector3	alt;

	internal bool l;
	internal bool m_ShowSecondary;
	internal bool m;
	internal bool i;	// recenter the view vertically
	internal bool j;	// auto save pending
	internal bool k;	// the extra panel (akz) is open
	internal bool K;	// a matching consumable is dragged over a quick slot
	internal bool M;	// true for one fixed step every 5 s
	internal bool n;	// a holder was found for the dragged item (FindHolderBase)
	internal bool O;	// frost fading after unpause
	internal bool P = true;	// frost effect allowed (story script Frost On/Off)
	internal bool q;	// the panel overlaps the bottom bar
	internal bool R;	// the dragged inventory item moved far enough to count as a drag
	internal bool r;	// a map note edit has just begun
	internal bool T;	// importing the party only (Load)
	internal bool m_IsClient = false;
	internal bool mHeadless;	// no display: objects get no selectables (never set here)
	internal bool mThumbnail;	// a load that only builds a preview: entities keep fresh Nums (never set here)
	internal float aiv = 1f;	// head bob: speed factor of the step phase
	internal float aiw = 0.05f;	// head bob: vertical amplitude
	internal float aix = 0.03f;	// head bob: sideways amplitude

	/// <summary>
	/// Fixed pool of 100 combat events made in Start. Uninit does not free them; it expires all of
	/// them through their removal time.
	/// </summary>
	internal CCombatEvent[]	alu;
	internal Int32			alv;
	internal Int32			alw;
	internal Int32			alx;
	internal CGuiEntity		aly;
	internal CGuiEntity		alz;

	/// <summary>
	/// Start treats a null ama as the sign that none of the lists below exist yet, so it creates
	/// them together only once per instance.
	/// </summary>
	internal CChainList		ama;
	/// <summary>
	/// Pending delayed switches, kept in ascending Delay order by AddDelayedSwitch.
	/// </summary>
	internal CChainList		m_SwitchList;
	/// <summary>
	/// Active generators, kept in ascending next invoke time by AddGenerator.
	/// </summary>
	internal CChainList		m_GeneratorList;
	internal CChainList		m_ActiveList;
	/// <summary>
	/// Lifts in motion. AddMovingLift(CLevel.l) adds a given lift only once.
	/// </summary>
	internal CChainList		m_MovingLiftList;
	/// <summary>
	/// Dots on targets that are not toons. Toons keep their own list, and GetDotList chooses
	/// between the two.
	/// </summary>
	internal CDotList		amf;

	/// <summary>
	/// One flag per party member, sized from the party in Start. Only the first flag is set at the
	/// start.
	/// </summary>
	internal bool[]			amg;
	internal CToon			amh;
	internal CMob			ami;
	internal bool			m_ShowPrimaryHp;
	internal bool			m_ShowPrimaryMana;
	internal global::a.Z			amj;
	internal CGuiClickable	amk;
	internal float			aml;
	private StringBuilder	amm;
	internal CToon			amn;
	internal CToon			amo;
	internal CDot			amp;
	internal CItem			amq;
	internal CItem			amr;
	internal CAncestor.t	ams;
	internal CAbilityDesc	amt;
	internal CMapEditor		amu;
	internal Int32			amw;
	internal Int32			m_LastKey;
	internal Int32			amv;
	internal Int32			amx;	// level shown in the map panel
	internal Int32			amy = -1;
	internal Int32			m_StartFrame;
	internal float			ana;
	internal CGeneralParams	anb;
	/// <summary>
	/// Difficulty level read from the ini (default 2) just before UpdateDifficulty runs in Start.
	/// </summary>
	internal Int32			anc;
	
	internal float[] ane = new float[8] {
		0.000f,
		0.200f,
		0.500f,
		0.900f,
		1.000f,
		1.500f,
		2.000f,
 		-1.000f
	};
	
	internal CLocation		anf = new CLocation();

	/// <summary>
	/// Must keep the same order and count as the D enum, because the loops index it by value.
	/// </summary>
	private string[] c_LoopNames = new string[] { "LoopGame", "LoopAI", "LoopGUI", "LoopInit" };

	/// <summary>
	/// Per-loop state for EnterLoop and ExitLoop. Each array has four entries, one per D value, and
	/// Start creates them before it enters any loop.
	/// </summary>
	private bool[]		m_stateActive;
	private int[]		m_runCount;
	private double[]	m_runTime;
	/// <summary>
	/// Set to -99999 in Start. EnterLoop overwrites it with the game time.
	/// </summary>
	private double		m_stateTime;

	internal UnityStandardAssets.ImageEffects.BloomOptimized ann;
	internal UnityStandardAssets.ImageEffects.Antialiasing ano;
	internal SSAOPro anp;
	internal FrostEffect anq;
	internal bool m_BypassChar;
	internal bool m_Deferred;
	
	internal AmplifyMotionEffect anr;

	internal float ans;

	/// <summary>
	/// One texture per cell of the ant slot grid, loaded in StaticInit. Its shape follows ant.
	/// </summary>
	private static Texture2D[,] m_PaperDollSlotTextures;

	internal CToon	anv;

	private Dictionary<string, object>	m_EventData;
	private float	aoa;
	private string	aob;
	private float	aoc;
	private float	aod = 1.7f;
	private float	aoe;
	private Vector3	aof;

	internal UnityEngine.Quaternion aog;
	internal float aoh = 1.0f;
	internal float aoi = 1.0f;
	internal float aoj = 1.0f;
	internal float aok;
	internal float aol;

	private bool Q;
	private bool p;
	internal bool m_FirstFrame=true;

	internal Int32	aom;
	internal Int32	aon;
	internal Int32	aoo;

	private CStory.ChatLog	aop;
	private CStory.ChatLog	aoq;
	private CStory.ChatLog.Entry	aor;
	private bool		m_Z;
	private float		aos = 100.0f;
	private CChainList	aot;
	private CChainList	aou;
	private CAbilityDesc[]	aov;
	private CToon.g		aow = default(CToon.g);
	private CToon		aox;
	private CToon		aoy;

	private Int32		apj;
	private Int32		apk;
	private bool[,]		apl;
	private float[,]	apm;
	private string[]	apn;
	private bool		m_ShowSecondaryHp;
	private CLocation	apo = new CLocation();
	private CLevel.z	app;
	private CLevel.z	apq;
	private bool		m_ShowSecondaryMana;
	private bool		m_ShowLogDetails;
	private string		apr;
	private Vector2		aps;
	private Color[]		m_Palette;
	private Int32		m_PaletteIndex;
	private CLocation	apv = new CLocation();
	private CLocation	apw = new CLocation();
	private Int32		apx;
	private Int32		apy;

	internal LinkedList<CLevel.J>	apz;
	internal LinkedList<CEntity>	aqa;
	internal Int32		aqb;
	internal Int32[][]	aqc;
	internal Int32[]	aqd;
	internal Int32[]	aqe;
	internal String		aqf;
	private bool		S;
	internal bool		s;

	//
    // SECTION: Class Variables and Methods
	//
	
	static private Boolean	m_CombatLogTotal = false;
	/// <summary>
	/// These defaults equal the fallbacks that StaticInit passes for the Gui CombatLog keys, so a
	/// missing key leaves the value unchanged.
	/// </summary>
	static private Int32	m_TimeToDisplay	= 12; 
	static private Int32	m_LogHistory	= 3;
	static private Int32	m_CombatLogBack	= 0;

	internal static CStringBuilder	akg	= new CStringBuilder(2048);
	internal static CStringBuilder	akh	= new CStringBuilder(2048);
	internal static CLocation aki = new CLocation();

	/// <summary>
	/// Gear slot grid of 4 rows by 3 columns. StaticInit loads one slot texture per cell, named by
	/// that cell's slot.
	/// </summary>
	internal static global::b.c[,] ant = new global::b.c[,]
	{
		{ global::b.c.a, global::b.c.A, global::b.c.h },
        { global::b.c.D, global::b.c.b, global::b.c.C },
        { global::b.c.F, global::b.c.E, global::b.c.f },
        { global::b.c.G, global::b.c.e, global::b.c.g }
	};

	private static Single[]		m_TimeInterval = new Single[] { 0.0f, 0.5f, 0.2f, 0.75f,
																	0.5f, 0.9f, 0.9f, 0.95f,
																	1.0f, 1.0f, 2.0f, 1.15f };
	private static Single[]		m_TimeIntervalSquared = new Single[] { 0.0f, 0.25f, 0.2f, 0.5f,
																		   0.5f, 0.75f, 0.9f, 0.9f,
																		   1.0f, 1.0f, 2.0f, 1.04f };

    private static B.i[] c_LifeStyleLogStats = new B.i[] {
		B.i.A, B.i.a, B.i.C, B.i.B, B.i.b
    };
    private static B.i[] c_md_AttackStyleLogStats = new B.i[] {
		B.i.G, B.i.n, B.i.Q, B.i.r
    };
    private static B.i[] apb = new B.i[] {
		B.i.g, B.i.O, B.i.r
    };
    private static B.i[] c_md_FSFLogStats = new B.i[] {
		B.i.H, B.i.o
    };
    private static B.i[] c_md_FARMLogStats = new B.i[] {
		B.i.h, B.i.I, B.i.i, B.i.J
    };
    private static B.i[] c_md_FARSLogStats = new B.i[] {
		B.i.j, B.i.K, B.i.k, B.i.L, B.i.l, B.i.M
    };
    private static B.i[] c_md_FSSLogStats = new B.i[] {
		B.i.R, B.i.c, B.i.d, B.i.E, B.i.e, B.i.P, B.i.p, B.i.N
    };
    private static B.i[] c_md_FSCLogStats = new B.i[] {
		B.i.H, B.i.o, B.i.F, B.i.f
    };
	/// <summary>
	/// Seven stat groups in this order. The FSS group is second here even though it is declared
	/// later than the attack, apb and FSF groups, so an index picks by this order, not by
	/// declaration order.
	/// </summary>
	private static B.i[][] c_CombatLogStats = new B.i[][] {
		c_LifeStyleLogStats, c_md_FSSLogStats, c_md_AttackStyleLogStats, apb, c_md_FSCLogStats, c_md_FARMLogStats, c_md_FARSLogStats
	};

	private static string[] c_md_LifeStyleBarLabels = new string[] {
		"Att1st", "AttGeneral", "AttMelee", "AttRanged", "AttSpell", "AttDefense", "AttResistance"
	};

    //
    // SECTION: Public Methods
    //

	internal void EnterLoop( D Loop ) {
		
		// If the loop is already marked active, this records the game time as its run time and in
		// m_stateTime and counts one more run. Otherwise it only marks the loop active. Start
		// enters D.b this way, and ExitLoop clears the mark.
		if (m_stateActive[(int)Loop] )
		{
			m_runTime[(int)Loop] = m_stateTime = ale;
			m_runCount[(int)Loop] ++;
		}
		else
		{
			m_stateActive[(int)Loop] = true;
		}

	}

	internal void ExitLoop( D Loop )
	{
		// Asserts that the loop was entered, then clears its mark so that the next EnterLoop takes
		// the not-active branch.
		CAssert.Check(m_stateActive[(int)Loop]);
		m_stateActive[(int)Loop] = false;
	}

    //
    // SECTION: Internal Methods
    //

	internal CDotList GetDotList(CAncestor Target)
	{
		// Toon targets (afr equal to CEntity.T.c) keep their own dot list. Every other target
		// shares the game-wide amf list.
		return Target.afr == CEntity.T.c ? ((CToon)Target).m_DotList : amf;
	}
	
	/// <summary>
	/// Starts or refreshes a damage-over-time on Target. An existing dot with the same owner,
	/// target and ability is removed first, and its stack count, special half-life and gain stack
	/// carry into the new dot. The new stack count is the old count plus one, capped by parameter
	/// C. With C at 3, a first cast gives 1, and refreshing a dot already at 3 keeps 3.
	/// </summary>
	internal void StartDot( CEntity Owner, CAncestor Target, CAbilityDesc Ab, Dictionary<string, double> Variables = null, CCombatEvent Ce = null, int AttackerLevel = 0 )
	{
		if ( Owner == null )
		{
			// With no owner, the ability is applied at once through CLevel.k, with AttackerLevel
			// passed for both level arguments, and no dot is stored.
			CLevel.k.Apply( Ab, Target, AttackerLevel, AttackerLevel );
			return;
		}
		
		if ( Ab.IsEffect( CAbilityDesc.R.b ) && Target.CantStun() )
		{
			// An effect of kind R.b on a target whose CantStun is true only logs a combat event
			// with result B.K.E. No dot is created.
			NewCombatEvent(Owner, Target, Ab, Ab.GetDamageType(null), null, B.K.E);
			return;
		}
		
		Int32	RefreshCount	= 0;
		Int32	OldCount		= 0;
		CDotList DotList		= GetDotList(Target);
		double	SpecialHalfLife	= 0;
		
		// Only the first matching dot is taken, because the loop breaks after removing it.
		CDot	cd	= (CDot)DotList.m_First;
		while ( cd != null )
		{
			if ( cd.m_Owner == Owner && cd.m_Target == Target && cd.m_Ability == Ab )
			{
				RefreshCount = cd.m_NbStack;
				SpecialHalfLife = cd.m_SpecialHalfLife;
				DotList.Remove( cd );
				
				// While the old stack count is below the ability's refresh threshold, the old
				// dot's override time is added to the static CAncestor.m_DotOverrideTime. Further
				// down, that sum moves onto the new dot and the static is reset to zero.
				if ( RefreshCount < Ab.m_RefreshThreshold )
					CAncestor.m_DotOverrideTime += cd.m_DotOverrideTime;
				OldCount = cd.m_GainStack;
				break;
			}
			cd = (CDot)cd.m_NextLink;
		}
		
		// For a non-damaging ability from an owner of kind b or higher, parameter B.P.E starts
		// from the owner's N attribute ratio and then passes through every effect of kind
		// CTalentDesc.v.b. The result stays in the static CAbilityDesc parameter set that is read
		// below.
		if ( !Ab.IsDamaging() && Owner != null && Owner.afr >= CEntity.T.b )
		{
			Double talentX = 0.0;
			bool doFakeX = false;
			if (Owner.afr == CEntity.T.c)
				doFakeX = ((CToon)Owner).m_FakeVariables.TryGetValue("TalentX", out talentX);
				
			Single Intensity = ((CAncestor)(Owner)).GetAttributeRatio(B.i.N, Owner.B);
			CAbilityDesc.Set( B.P.E, Intensity );
			if (Ce != null)
				CAbilityDesc.ApplyAllEffects(CTalentDesc.v.b, Ce );
			else
				CAbilityDesc.ApplyAllEffects( CTalentDesc.v.b, (CAncestor)Owner, Ab, Target, Owner.afr == CEntity.T.c ? (( CToon )Owner).m_PassiveAbilityDescs : null );
			if (doFakeX)
				((CToon)Owner).SetVar("TalentX", (Single)talentX);
		}
			
		// Product of parameters E and c from the static set. For example, 1.2 and 0.5 give 0.6.
		Single	Multiplier	= CAbilityDesc.Get( B.P.E ) * CAbilityDesc.Get( B.P.c );
		
		CDot	NewCd = new CDot( Owner, Target, Ab, ale, Mathf.Min( CAbilityDesc.GetInt( B.P.C ), RefreshCount + 1 ), Variables, Multiplier );
		// A special half-life above zero carries over from the replaced dot. Otherwise the new dot
		// keeps the value it was built with.
		if (SpecialHalfLife > 0)
			NewCd.m_SpecialHalfLife = SpecialHalfLife;
		DotList.AddDot( NewCd );
		
		// Moves the accumulated override time onto the new dot and zeroes the shared static, so
		// the next StartDot begins from 0.
		NewCd.m_DotOverrideTime = CAncestor.m_DotOverrideTime;
		CAncestor.m_DotOverrideTime = 0;
		
		// With flag r.P, gain stacks keep adding up across refreshes. Without it, the new dot
		// keeps only the gain stack it was built with.
		if ( Ab.Is( CAbilityDesc.r.P ) )
		{
			NewCd.m_GainStack += OldCount;
		}
	}

	internal void AddDelayedSwitch(CSwitchLocation Target, CSwitchTarget Source, CLocation SourceLocation, b.v SourceType, Boolean SwitchTogglable, Boolean Activated, Boolean Inverted, C.P Triggerer)
	{
		// Queues a newly built switch as a fresh entry that is neither being re-added nor loaded.
		AddDelayedSwitch(new CDelayedSwitch(Target, Source, SourceLocation, SourceType, SwitchTogglable, Activated, Inverted, Triggerer), false);
	}

	/// <summary>
	/// Inserts the switch into m_SwitchList in ascending Delay order. When the switch is re-added,
	/// it is first removed and its Counter is raised, and it may be dropped at that point instead
	/// of being queued again.
	/// </summary>
	internal void AddDelayedSwitch(CDelayedSwitch Switch, Boolean ReAdding, Boolean Loading = false)
	{
		// Whether the switch aims at a switch target is decided from its location string. Only
		// such switches count in the repeat counter (CondFlags) of the switch target they come from.
		var target = CLevel.IsTargettingSwitch(Switch.Source.A);
		if(ReAdding)
		{
			m_SwitchList.Remove(Switch);
			
			// A re-added switch that is not aimed at a switch target leaves the list for good.
			if(!target)
				return;
				
			// The invocation taken when this switch was queued is released here, and taken again
			// below if the switch is queued once more. This keeps the switch target's count equal to
			// its pending switches.
			if (Switch.Target != null)
				Switch.Target.CondFlags--;
			
			Switch.Counter += 1;
			
			// Source.a is the repeat limit, and zero means no limit. For example, with Source.a of
			// 3, a switch whose Counter reaches 3 is not queued again.
			if(Switch.Counter >= Switch.Source.a && Switch.Source.a != 0)
				return;
		}
		
		// During loading the saved Delay is kept. Otherwise the due time is Source.B tenths of a
		// second from now, so B = 15 at time 100 gives 101.5.
		if(!Loading)
			Switch.Delay = Switch.Source.B * 0.1f + ale;
		
		if(target && Switch.Target != null)
			Switch.Target.CondFlags++;
		
		// If the list is empty, the switch becomes its only entry.
		if(m_SwitchList.m_First == null)
		{
			m_SwitchList.Add(Switch); //Base
			return; //Fast return
		}
		
		CDelayedSwitch CurSwitch = (CDelayedSwitch)m_SwitchList.m_First;
		while (true)
		{
			// The test is strictly greater, so a switch goes after others with the same Delay and
			// switches with equal delays stay in the order they were queued.
			if (CurSwitch.Delay > Switch.Delay)
			{
				m_SwitchList.AddBefore(Switch, CurSwitch);
				break;
			}
			if (CurSwitch.m_NextLink == null)
			{
				m_SwitchList.AddAfter(Switch, CurSwitch);
				break;
			}

			CurSwitch = (CDelayedSwitch)CurSwitch.m_NextLink;
		}
		
	}

	internal void AddGenerator( CLevel.J Generator )
	{
		// Wraps the level generator in a new active entry and inserts it by its next invoke time.
		AddGenerator( new CAGenerator( Generator ), false );
	}
	
	/// <summary>
	/// Inserts into m_GeneratorList in ascending next invoke time. When re-adding, the entry is
	/// removed first, so a changed invoke time gets a new place. The test is &gt;=, so a generator
	/// goes before others due at the same time, unlike switches.
	/// </summary>
	internal void AddGenerator( CAGenerator ActiveGen, Boolean ReAdding = false )
	{
		if ( ReAdding )
			m_GeneratorList.Remove( ActiveGen );
		
		if ( m_GeneratorList.m_First == null )
		{
			m_GeneratorList.Add( ActiveGen ); //Base
			return; //Fast return
		}
		
		CAGenerator	CurGen	= (CAGenerator)m_GeneratorList.m_First;
		
		Double nextInvokeTime = ActiveGen.m_GeneratorData.m_NextInvokeTime;
		while ( true )
		{
			if ( CurGen.m_GeneratorData.m_NextInvokeTime >= nextInvokeTime )
			{
				m_GeneratorList.AddBefore( ActiveGen, CurGen );
				break;
			}
			if ( CurGen.m_NextLink == null )
			{
				m_GeneratorList.AddAfter( ActiveGen, CurGen );
				break;
			}

			CurGen = (CAGenerator)CurGen.m_NextLink;
		}
	}
	
	internal void RemoveGenerator( CLevel.J Generator )
	{
		// Removes only the first active entry that wraps Generator. If no entry does, nothing
		// changes.
		CAGenerator	CurGen	= (CAGenerator)m_GeneratorList.m_First;
		
		while ( CurGen != null )
		{
			if ( CurGen.m_GeneratorData == Generator )
			{
				m_GeneratorList.Remove( CurGen );
				break;
			}
			CurGen	= (CAGenerator)CurGen.m_NextLink;
		}
	}
	
	internal void AddMovingLift( CLevel.l Lift )
	{
		// Adds the lift only if no moving entry already wraps it, so repeated calls with the same
		// lift add it and start its sound once.
		CMovingLift	CurLift	= (CMovingLift)m_MovingLiftList.m_First;
		
		while ( CurLift != null )
		{
			if ( CurLift.Lift == Lift )
			{
				return;
			}
			CurLift = (CMovingLift)CurLift.m_NextLink;
		}

		AddMovingLift( new CMovingLift( Lift ) );
	}
	
	internal void AddMovingLift( CMovingLift Lift )
	{
		// Plays the looping Lift sound, bound to the object at the lift's start location, and
		// appends the lift without any check.
		CSoundEngine.Play("Lift", "Loop", Vector3.zero, CBoundObj.Get(Lift.Lift.m_LiftStartLoc));
		m_MovingLiftList.Add( Lift );
	}

	internal static CGame Get()
	{
		// Returns the instance stored by the last Start. Before any Start has run, the result is
		// null.
		return m_Game;
	}

	internal void StaticInit()
	{
		// Setup shared by all instances, which Start runs only while ajd is null. It reads ini
		// settings into static fields, turns layer names into masks, finds shaders, loads
		// materials and slot textures, and creates the game database. It needs ajn to be open
		// before it runs.
		CGroup.asm = akp;
		CTooIni.Section Section = ajn.FindSection( "NW_Intern", true, false );
		Section.DoNotSave = true;
		Section = ajn.FindSection( "Intern", true, false );
		Section.DoNotSave = true;

		ake.Init( 3 );
		CGui.StaticInit();
		CToon.m_BaseConstant = new CInterpreter.f( 6.0 );

		QualitySettings.vSyncCount = ajn.GetInt( "Video", "VSync", 1 );
		CInput.Init( ajn );
		Debug.Log( "Speaker: " + AudioSettings.speakerMode + "; Support : " + AudioSettings.driverCapabilities );

		m_DevMode		= ajn.GetBool( "Game", "DevMode", false );
		m_GhostMode		= ajn.GetBool( "Game", "GhostMode", false );
		m_ShowFps		= ajn.GetBool( "Game", "ShowFps", false );
		m_Analytics		= ajn.GetBool( "Game", "Analytics", true );
		AllowDev		= ajn.GetBool( "Game", "AllowDev", m_DevMode );
		CheckNewVersion	= ajn.GetBool( "Game", "CheckNewVersion", true );
		AutoMapping		= ajn.GetBool( "Game", "AutoMapping", false );
		// Ghost mode stays on only if dev mode is on or allowed. AllowDev itself defaults to the
		// DevMode setting.
		if ( !AllowDev && !m_DevMode )
			m_GhostMode = false;

		aoi	= ajn.GetFloat( "Gui", "UpperScale", 1.0f );
		aoj	= ajn.GetFloat( "Gui", "CenterScale", 1.0f );
		aoh	= ajn.GetFloat( "Gui", "BottomScale", 1.0f );

		CGameState.B	= ajn.GetString( "Dungeon", "Name", "Guardians" );
		CGameState.arv	= ajn.GetInt( "Dungeon", "StartLevel", -1 );
		CSoundEngine.m_AmbienceScale = ajn.GetFloat( "Audio", "AmbienceScale", 1.0f );

		m_CombatLogTotal	= ajn.GetBool( "Gui", "CombatLogTotal", false );
		m_TimeToDisplay		= ajn.GetInt( "Gui", "CombatLogAverage", 12 );
		m_LogHistory		= ajn.GetInt( "Gui", "CombatLogHistory", 3 );
		m_CombatLogMode		= (CToon.H)ajn.GetInt( "Gui", "CombatLogMode", 0 );
		m_CombatLogBack		= ajn.GetInt( "Gui", "CombatLogBack", 0 );

		m_Bobbing			= ajn.GetFloat( "Controls", "Bobbing", 1.0f );
		m_AutoCenterMouse	= (B.A)ajn.GetInt( "Controls", "AutoCenterMouse", 0 );

		// Each mask is 1 shifted by the layer number. A missing layer name gives -1, and 1 << -1
		// is int.MinValue, because C# uses only the low five bits of the shift count.
		CItem.m_Layer			= LayerMask.NameToLayer( "Item" );
		CItem.m_LayerMask		= 1 << CItem.m_Layer;
		CMob.m_Layer			= LayerMask.NameToLayer( "Mob" );
		CMob.m_LayerMask		= 1 << CMob.m_Layer;
		CTrigger.m_Layer		= LayerMask.NameToLayer( "TriggeredByItem" );
		CTrigger.m_LayerMask	= 1 << CTrigger.m_Layer;
		m_IgnoreRaycastLayer	= LayerMask.NameToLayer( "Ignore Raycast" );
		ajp = 1 << m_IgnoreRaycastLayer;
		CProjectile.Layer		= LayerMask.NameToLayer( "Projectile" );
		CProjectile.TriggerMask	= 1 << CProjectile.Layer;

		ajd			= new CGameDb();
		m_DeathParticleSys	= Resources.Load( "Particles/PS-Death", typeof( GameObject ) );
		m_BlinkTimer		= new CIntervalTimer( 0.5f );
		akf		= new CMenuManager();

		Debug.Log( String.Format( "The Fall of the Dungeon Guardians v{0} Build {1} SubBuild {2}", CGameState.gGameVersion, CGameState.m_Build, akf.BuildDate ) );

		s_Color_RectMask = CGui.GetColor( 0.75f, 0, 0, 0.5f );
		s_Color_RectLive = CGui.GetColor( 0.25f, 0, 0.75f, 0.5f );
		s_Color_RectHurt = CGui.GetColor( 0.75f, 0, 0.75f, 0.5f );

		CGuiSelectable.m_SelectShader = Shader.Find( "Outlined/Silhouetted Bumped Specular" );
		CAssert.Check( CGuiSelectable.m_SelectShader != null, "Couldn't find CGuiSelectable.m_SelectShader" );
		CGuiSelectable.m_SelectShaderTransparent = Shader.Find( "Outlined/Silhouetted Bumped Specular Transparent" );
		CAssert.Check( CGuiSelectable.m_SelectShaderTransparent != null, "Couldn't find CGuiSelectable.m_SelectShaderTransparent" );
		CGuiSelectable.m_SelectShaderCutOut = Shader.Find( "Outlined/Silhouetted Bumped Specular CutOut" );
		CAssert.Check( CGuiSelectable.m_SelectShaderCutOut != null, "Couldn't find CGuiSelectable.m_SelectShaderCutOut" );

		CLevel.StaticInit();

		// Loads "Slot" plus the slot name for every cell of ant, which makes 12 textures for its 4
		// by 3 grid.
		Int32 Rows = ant.GetLength( 0 );
		Int32 Cols = ant.GetLength( 1 );
		m_PaperDollSlotTextures = new Texture2D[Rows, Cols];
		for ( Int32 Row = 0; Row < Rows; Row++ )
		{
			for ( Int32 Col = 0; Col < Cols; Col++ )
			{
				m_PaperDollSlotTextures[Row, Col] = CGui.LoadTexture( "Gui/CharacterSheet/Slot" + CGearDesc.SlotNames[(int)ant[Row, Col]], true );
			}
		}

		m_DyingMaterial		= Resources.Load( "Materials/Dying-BumpSpec" ) as Material;
		m_DpsLogMaterial	= Resources.Load( "Materials/DpsLog" ) as Material;

		// The editor view-distance setting applies only when Start found an editor component.
		// Start sets amu before it calls this method.
		if ( amu != null )
			amu.m_AutoViewDistance = ajn.GetBool( "Editor", "AutoViewDistance", true );
	}

	private void Start()
	{
		// Sized 4, one entry per D loop. These arrays must exist before the EnterLoop call below.
		m_stateActive	= new bool[4];
		m_runCount		= new int[4];
		m_runTime		= new double[4];
		m_stateTime		= -99999;
		EnterLoop( D.b );

		bool IsMenu = GetComponent<CGui>().m_MenuMode;
		m_Game = this;
		amu = GetComponent<CMapEditor>();
		aks = amu != null;

		// Seeds Unity's random generator with the millisecond part of the time of day, which gives
		// seeds from 0 to 999.
		UnityEngine.Random.seed = DateTime.Now.TimeOfDay.Milliseconds;
		Time.timeScale = 1.0f;

		CDot.m_Game			= this;
		CDotList.m_Game		= this;
		CGroup.asl		= this;
		CProjectile.Game	= this;
		CTrigger.m_Game		= this;
		CStory.Game		= this;
		CMenuManager.Game	= this;
		CGuiEntity.m_Game	= this;
		CLevel.m_Game		= this;
		CEntity.A		= this;

		ale = 5;

		if ( GetComponent<CInput>() == null )
			gameObject.AddComponent<CInput>();

		ald = GetComponent<Camera>();
		// Fixed steps run 60 times per second. maximumDeltaTime caps a slow frame at 0.1 s, which
		// is at most 6 fixed steps per frame.
		Time.fixedDeltaTime = FIXEDTIME;
		Time.maximumDeltaTime = 0.1f;

		// ajd is static, so this block runs only for the first game scene of the process. Later
		// scenes keep the ini, the language and the static setup.
		if ( ajd == null )
		{
			m_GameTimer = new CStopwatch();
			ajn = new CTooIni( "Dungeon.ini", true );
			ajn.SetExtend( 32, 2048 );

			m_Language = ajn.GetString( "Menu", "Lang", null );
			// When no language is saved, French or German is taken from the system language and
			// anything else becomes English. The language is also flagged as unset.
			if ( m_Language == null )
			{
				CGameState.m_LanguageUnset = true;
				Debug.Log( "Application.systemLanguage = " + Application.systemLanguage );
				switch ( Application.systemLanguage )
				{
					case SystemLanguage.French:
						m_Language = "Français";
						break;
					case SystemLanguage.German:
						m_Language = "Deutsch";
						break;
					case SystemLanguage.English:
					case SystemLanguage.Estonian:
					case SystemLanguage.Faroese:
					case SystemLanguage.Finnish:
					default:
						m_Language = "English";
						break;
				}
			}
			CMenuSys.ParseLanguageFile( "Menu", m_Language, 0 );

			m_GameTimer.Start();
			StaticInit();
			m_GameTimer.Stop();
			Debug.Log( "CGame.StaticInit = " + m_GameTimer.GetElapsedMs() + "ms" );
		}

		CSoundEngine.Init( 16 );
		if ( IsMenu )
			CSoundEngine.PlayTrack( "MainMenu", CSoundEngine.TRACK.MENU, false, true );
		else if ( aks )
			CSoundEngine.StopAmbience();

		// The lists and the story are built once per instance. A null ama stands for all of them.
		if ( ama == null )
		{
			alv	= 0;
			ama		= new CChainList();
			m_SwitchList		= new CChainList();
			amm			= new StringBuilder( 6 );
			alu		= CToo.NewArray<CCombatEvent>( 100 );
			akq				= new CStory();
			m_GeneratorList		= new CChainList();
			amf		= new CDotList();
			m_ActiveList		= new CChainList();
			m_MovingLiftList	= new CChainList();
		}

		m_CheatMode = false;
		aow.m_Stat = CAncestor.t.A;

		anb.A		= ajn.GetFloat( "Difficulty", "Global", 1.0f );
		anb.aqi	= ajn.GetBool( "Difficulty", "AutoScale", true );
		anb.a		= ajn.GetFloat( "Difficulty", "HpScale", 1.0f );
		anb.B		= ajn.GetFloat( "Difficulty", "DpsScale", 1.0f );
		anc			= ajn.GetInt( "Difficulty", "Level", 2 );
		UpdateDifficulty();

		CStory.ChatLog.Init();

		l	= ajn.GetBool( "Gui", "DrawArrows", true );
		m	= ajn.GetBool( "Gui", "DrawDpsLog", false );

		alw	= -1;
		alm			= global::a.z.A;
		als.x	= 5.0f;
		CEntity.afo = CLevel.J.m_NextId = 0;

		// A new party is created on every Start. amg marks its first member, and anv points to
		// that member.
		ako = new CParty( this );
		ako.SetCommandBuffering( (CParty.BufferingMode)ajn.GetInt( "Controls", "BufferMode", 1 ) );
		amg = new bool[ako.bvt.Length];
		amg[0] = true;
		anv = ako.bvt[0];

		alb	= new ItemStack[10];
		aov	= new CAbilityDesc[10];
		aot = new CChainList();
		aou = new CChainList();
		for ( Int32 i = 0; i < 40; i++ )
			aou.Add( new g() );
		apn = new string[ako.bvt[0].m_Gear.Length];

		anf.bej = -1;

		ann		= GetComponent<UnityStandardAssets.ImageEffects.BloomOptimized>();
		anp		= GetComponent<SSAOPro>();
		anq	= GetComponent<FrostEffect>();
		ano		= GetComponent<UnityStandardAssets.ImageEffects.Antialiasing>();
		anr = GetComponent<AmplifyMotionEffect>();

		SetMaxDist( ajn.GetFloat( "Video", "MaxDist", 30.0f ) );
		// VSync is read again with the current value as fallback, so a missing key keeps the value
		// StaticInit set, which defaults to 1.
		QualitySettings.vSyncCount = ajn.GetInt( "Video", "VSync", QualitySettings.vSyncCount );

		ans = ajn.GetFloat( "Video", "MotionBlur", 1.5f );
		if ( anr != null )
			anr.MotionScale = ans;
		if ( anr != null && CMath.IsZero( ans ) )
			anr.enabled = false;

		// Deferred support is tested by requesting deferred rendering and checking the path Unity
		// actually uses, before the ini choice is applied. m_Deferred keeps the result of that
		// test.
		ald.renderingPath = RenderingPath.DeferredLighting;
		m_Deferred = ald.actualRenderingPath == RenderingPath.DeferredLighting;
		ald.renderingPath = ajn.GetBool( "Video", "Deferred", true ) ? RenderingPath.DeferredLighting : RenderingPath.Forward;

		// Bloom and FSAA are on only when the path in use after the ini choice is deferred. SSAO
		// follows its own setting alone.
		if ( ann != null )
			ann.enabled = ajn.GetBool( "Video", "Bloom", true ) && ald.actualRenderingPath == RenderingPath.DeferredLighting;
		if ( anp != null )
			anp.enabled = ajn.GetBool( "Video", "Ssao", true );
		if ( ano != null )
			ano.enabled = ajn.GetBool( "Video", "Fsaa", false ) && ald.actualRenderingPath == RenderingPath.DeferredLighting;

		m_StartFrame = Time.frameCount;
		alc = GetComponent<CCamera>();
		akp = GetComponent<CMap>();

		if ( akp != null )
		{
			akp.m_Game				= this;
			CLevel.m_Map				= akp;
			CEntity.afn				= akp;
			CGroup.asm				= akp;
			CTrigger.m_Map				= akp;
			CDontGoThroughStuff.m_Map	= akp;

			bool PlaceParty = true;
			bool Sequential = true;
			aqb = 3;

			if ( IsMenu )
			{
				akp.LoadDungeon( "DG-Menu", false, true );
				Sequential = false;
			}
			else if ( !aks )
			{
				// An empty save name means the last save listed in the ini. Null means no save was
				// requested, and the configured dungeon loads instead.
				if ( CGameState.m_SaveName == String.Empty )
					CGameState.m_SaveName = ajn.GetString( "Game", "LastSave", null );

				if ( CGameState.m_SaveName != null )
				{
					// A failed load falls back to the configured dungeon. In both cases the
					// requested save name and data are cleared, so a later Start does not take
					// this branch again.
					if ( Load( CGameState.m_SaveName, false, CGameState.m_SaveData ) )
					{
						m_ResumeSaveGame = true;
						PlaceParty = false;
					}
					else
					{
						akp.LoadDungeon( CGameState.B, false, false );
					}
					CGameState.m_SaveName = null;
					CGameState.m_SaveData = null;
				}
				else
				{
					akp.LoadDungeon( CGameState.B, false, false );
				}
			}
			else if ( CGameState.m_LoadFromEditor )
			{
				akp.LoadDungeon( CGameState.B, false, false );
			}
			else
			{
				akp.DefaultInit();
				PlaceParty = false;
			}

			// The party is placed at the map's start unless a save was resumed or the editor
			// default map was made. Without an editor, portraits load and the dungeon is then
			// finished either step by step in a coroutine or, in menu mode, by a direct camera
			// update.
			if ( PlaceParty )
			{
				ako.SetLocation( akp.m_PartyStart, false, 0, false );
				if ( !aks )
				{
					foreach ( CToon Toon in ako.bvt )
						Toon.LoadPortrait();

					alm = global::a.z.B;
					if ( Sequential )
						StartCoroutine( akp.SequencialFinalizing() );
					else
						UpdateCamera();
				}
			}

			// Marks the party's current level as visited and raises ako.B to at least ako.aso.bej.
			akp.m_Levels[ako.aso.bej].m_Visited = true;
			ako.B = Mathf.Max( ako.B, ako.aso.bej );
		}

		Debug.Log( String.Format( "GC Memory Used: {0:0.0}MB", CMemory.GetUsedMemory() ) );

		if ( amu != null )
			amu.LastBackupTime = amu.LastLongBackupTime = ali;

		// Any load attempt above sets CGameState.m_SaveName to null, so this test is also true
		// after a load.
		if ( !IsMenu && !aks && CGameState.m_SaveName == null )
			akp.m_Levels[ako.aso.bej].PlayAmbience();

		Input.ResetInputAxes();
		// Input axes are reset so that keys held during loading do not carry into play. m_Initial
		// then marks setup as done.
		m_Initial = true;
		ExitLoop( D.b );
	}

	internal void GiveExtraGear()
	{
		// When the party starts deeper than level 0, this raises every toon to the start level
		// plus one and gives it random loot a little below that level in each slot that
		// CGearDesc.A allows, then refills hp and mana. At start level 0, only voices and targeted
		// items are set up.
		ako.AutoAssignVoices();
		akp.FinalizeTargetedItem(false);
		
		if (akp.m_PartyStart.bej <= 0)
			return;
		else
		{
			Int32 minLevel = akp.m_PartyStart.bej + 1;
			foreach (CToon t in ako.bvt)
			{
				t.SetLevel(minLevel, true);
				// The m_Varraw base grows by minLevel - 1. For example, start level 4 gives
				// minLevel 5 and adds 4. The m_CombatStyles base is then set equal to it.
				t.m_Varraw.m_Base += minLevel - 1;
				t.m_CombatStyles.m_Base = t.m_Varraw.m_Base;
				
				for (global::b.c gearSlot = global::b.c.A; gearSlot < global::b.c.I; gearSlot++)
				{
					if (!CGearDesc.A[(Int32)gearSlot])
						continue;
					
					// Slots G and H search for loot as slots g and h, but the item is stored in
					// the original slot.
					global::b.c	pdSlot = gearSlot;
					if (gearSlot == global::b.c.G)
						pdSlot = global::b.c.g;
					else if (gearSlot == global::b.c.H)
						pdSlot = global::b.c.h;
					
					// Item level is the toon level less one, minus GetRand(3). With minLevel 5 and
					// GetRand(3) returning 2, it is 2. A slot whose level ends up at 0 or below
					// stays empty.
					Int32 levelMin = minLevel - 1 - GetRand(3);
					if (levelMin <= 0)
						continue;
					
					if ( gearSlot == global::b.c.f && t.m_Gear[(int)global::b.c.F] != null && t.m_Gear[(int)global::b.c.F].m_Desc.nameEquip == CItemDesc.Z.B
					&& t.GetHand(((CWeaponDesc)(t.m_Gear[(int)global::b.c.F].m_Desc)).hand) == CWeaponDesc.ce.C) // don't give second weapon to twohander
						continue;
					
					CItemDesc.cb rarity = CItemDesc.cb.B;
					// Checks run from the rarest rarity down, each with a new GetRand(). At level
					// 20, the first check passes below 0.15*(20-15)/5 = 0.15. Failing that, the
					// next passes below 0.25*10/10 = 0.25, then the last below 0.5*15/15 = 0.5. If
					// all fail, the rarity stays B.
					if (levelMin > 15 && GetRand() < 0.15f * (levelMin-15) / 5.0f)
						rarity = CItemDesc.cb.c;
					else if (levelMin > 10 && GetRand() < 0.25f * (levelMin-10) / 10.0f)
						rarity = CItemDesc.cb.C;
					else if (levelMin > 5 && GetRand() < 0.5f * (levelMin-5) / 15.0f)
						rarity = CItemDesc.cb.b;
					
					CEnchantmentDesc enchDesc;
					CItemDesc lootDesc = ako.FindRandomLoot(t, rarity, pdSlot, levelMin, out enchDesc, true, true);
					if (lootDesc != null)
					{
						// The item is built with rarity a, then given the chosen rarity in
						// m_special and the enchantment number, which is 0 when there is none.
						CItem loot = new CItem(lootDesc, levelMin, CItemDesc.cb.a , 0, -1,0,0, null, CItemDesc.AffixTable.e);
						
						loot.m_special = rarity;
						if (enchDesc != null)
							loot.m_EnchantNum = enchDesc.afg;
						else
							loot.m_EnchantNum = 0;
						
						t.m_Gear[(int)gearSlot] = loot;
					}
					else
					{
						Debug.LogWarning(String.Format("Couldn't find gear for slot '{0}' for Toon '{1}'", gearSlot, t));
					}
				}
				
				
				// Hp and mana are filled after GearUpdated, so they take m_MaxHp and m_MaxMana as
				// they stand once the new gear is in place.
				t.GearUpdated();
				
				t.m_Hp = t.m_MaxHp;
				t.m_Mana = t.m_MaxMana;
			}
		}
	}

	internal void StartFromEditor(String DungeonName)
	{
		// Stores the dungeon name and flags, then requests the Game scene. Application.LoadLevel
		// does not switch scenes at once, so flags set after the call are still seen when Start
		// takes the m_LoadFromEditor branch and loads this dungeon.
		CGameState.B = DungeonName;
		Application.LoadLevel("Game");
		CGameState.arz = true;
		// The test game may go back to the editor (key BackToEditor), which then reloads this dungeon.
		CGameState.asa = CGameState.m_LoadFromEditor = true;
	}
	
	internal void Uninit()
	{
		// Leaves active pause and turns off frost, resets the top tier, unbinds sounds and expires
		// every pooled combat event. It then clears party targets, empties the dot, active,
		// switch, generator and lift lists, and forces a garbage collection. The lists are emptied
		// but not replaced, so Start's null check on ama keeps the same instances.
		if (ActivePaused())
		{
			SetActivePause(global::a.z.A, false, true);
			anq.enabled = false;
		}

		akq.m_TopTier.m_CastTime = 0; 
		akq.m_TopTier.m_RefreshTime = -1;
		m_Tier3 = false;
		
		CSoundEngine.UnbounAll();
		
		// The pool stays allocated. A removal time of -100 lies well before the game clock, which
		// starts at 5.
		foreach (CCombatEvent ce in alu)
			ce.m_TimeRemove = -100;
		
		ako.ClearAllTarget();
		
		amf.Clear();
		m_ActiveList.Clear();
		m_SwitchList.Clear();
		m_GeneratorList.Clear();
		m_MovingLiftList.Clear();
		
		System.GC.Collect();
	}
}
