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

	//
	// SECTION: Class Variables and Methods
	//
	
	static internal Boolean		Analytics	= false;
	static internal Boolean		AllowDev	= false;
	static internal Boolean		CheckNewVersion = false;
	static internal Boolean		AutoMapping	= false;

	static internal Boolean		m_DevMode		= false;
	static internal Boolean		m_GhostMode		= false;
	static internal Boolean		m_CheatMode		= false;
	static internal Boolean		m_ShowFps		= false;
	static internal Boolean		m_Initialized	= false;

	static internal CStopwatch	m_GameTimer;
	static internal CGameDb		m_GameDb;
	
	static internal UnityEngine.Object	m_DeathParticleSys;
	static internal CTooIni				m_Ini;
	static internal Int32				m_IgnoreRaycastLayer;
	static internal Int32				m_ObstructLayerMask;
	static internal Int32				m_IgnoreRaycastLayerMask;

	static internal String				m_Language = "English";

	static internal B.A					m_AutoCenterMouse;

	//
	// SECTION: Static Member Variables and Methods
	//
	
	static internal Single	    m_Bobbing;
	static internal Single		m_TimeFactor;
	static private CToon.H		m_CombatLogMode	= CToon.H.A;
	
	static private Color		s_Color_RectMask;
	static private Color		s_Color_RectLive;
	static private Color		s_Color_RectHurt;

	static internal CIntervalTimer	m_BlinkTimer;
	static internal CFrameStats		m_FrameStats;
	static internal CMenuManager	m_MenuManager;
	static internal Vector3			m_TempVector;
	static internal GUIStyle		m_StyleNormal;
	static internal GUIStyle		m_StyleShadow;
	static internal GUIStyle		m_StyleTitle;
	static internal GUIStyle		m_StyleSmall;

	internal static CGame m_Game;

	static internal Material	m_DyingMaterial;
	static internal Material	m_DpsLogMaterial;
	
	//
	// SECTION: Public Member Variables
	//
	
	internal CParty		m_ThePlayer;
	internal CMap		m_Map;
	internal CStory		m_Story;
	internal Boolean	m_Initial;
	internal Boolean	m_EditorMode;
	internal Boolean	m_IsBooting;
	internal Boolean	m_IsLoading;
	internal Boolean	m_HidePlayerHud;
	internal Boolean	m_SlowedTime;
	internal Boolean	m_ViewSpecialBot;
	internal Boolean	m_ShowPrimary;
	internal Boolean	m_ShowDebug;
	internal Boolean	m_Tier3;
	internal Boolean	m_ResumeSaveGame;
	
	internal KeyCode	m_TalentTreeKey;
	internal KeyCode	m_CharacterKey;

	internal CInputState	m_InputState;
	internal CSelection		m_Selection;
	internal CActionSlot[]	m_ActionSlots;
	internal CCamera		m_CameraCtrl;
	internal Camera			m_Camera;

	internal Double		m_Timer;
	internal Double		m_LastTimer;
	internal Double		m_DeltaTime;
	internal Double		m_TimerStart;
	internal Double		m_RealTime;
	internal Double		m_PauseTime;
	internal Double		m_ResumeTime;
	internal Double		m_FrameTime;

	internal a.z		m_Mode;
	
	internal float m_InterfaceAlpha;
	internal float m_Time;
	internal float m_FadeIn;
	internal float m_FadeOut;
	internal float m_Flash;

	internal Vector3	m_ViewOffset;
	internal Vector3	m_LevelCenter;

	internal bool m_DrawArrows;
	internal bool m_ShowSecondary;
	internal bool m_DrawDpsLog;

	internal CCombatEvent[]	m_CombatEvents;
	internal Int32			m_CombatEventIndex;
	internal Int32			m_SelectedIndex;
	internal Int32			m_HoverIndex;
	internal CGuiEntity		m_HoverEntity;
	internal CGuiEntity		m_DragEntity;

	internal CChainList		m_EffectList;
	internal CChainList		m_SwitchList;
	internal CChainList		m_GeneratorList;
	internal CChainList		m_ActiveList;
	internal CChainList		m_MovingLiftList;
	internal CDotList		m_AllDotList;

	internal bool[]			m_SelectedToons;
	internal CToon			m_HoverToon;
	internal CMob			m_HoverMob;
	internal bool			m_ShowPrimaryHp;
	internal bool			m_ShowPrimaryMana;
	internal a.Z			m_CursorMode;
	internal CGuiClickable	m_Clicked;
	internal float			m_ClickTime;
	private StringBuilder	m_Builder;
	internal CToon			m_DragToon;
	internal CToon			m_DropToon;
	internal CDot			m_HoverDot;
	internal CItem			m_HoverItem;
	internal CItem			m_CompareItem;
	internal CAncestor.t	m_HoverStat;
	internal CAbilityDesc	m_HoverAbility;
	internal CMapEditor		m_MapEditor;
	internal Int32			m_ClickCount;
	internal Int32			m_LastKey;
	internal Int32			m_FrameCount;
	internal Int32			m_LastFrame = -1;
	internal Int32			m_StartFrame;
	internal float			m_LoadProgress;
	internal CDifficulty	m_Difficulty;
	internal Int32			m_DifficultyLevel;
	
	internal float[] m_Overhead = new float[8] {
		0.000f,
		0.200f,
		0.500f,
		0.900f,
		1.000f,
		1.500f,
		2.000f,
 		-1.000f
	};
	
	internal CLocation		m_StartLoc = new CLocation();

	private string[] c_LoopNames = new string[] { "LoopGame", "LoopAI", "LoopGUI", "LoopInit" };

	private bool[]		m_stateActive;
	private int[]		m_runCount;
	private double[]	m_runTime;
	private double		m_stateTime;

	internal UnityStandardAssets.ImageEffects.BloomOptimized m_Bloom;
	internal UnityStandardAssets.ImageEffects.Antialiasing m_Fsaa;
	internal SSAOPro m_Ssao;
	internal FrostEffect m_FogGui;
	internal bool m_BypassChar;
	internal bool m_Deferred;
	
	internal AmplifyMotionEffect m_MotionBlur;

	internal float m_MotionBlurAmount;

	private static Texture2D[,] m_PaperDollSlotTextures;

	internal CToon	m_ActiveToon;

	private Dictionary<string, object>	m_EventData;
	private float	m_MessageTime;
	private string	m_Message;
	private float	m_MessageFade;
	private float	m_MessageDuration = 1.7f;
	private float	m_ShakeTime;
	private Vector3	m_ShakeOffset;

	internal UnityEngine.Quaternion m_OriginalRotation;
	internal float m_BottomScale = 1.0f;
	internal float m_UpperScale = 1.0f;
	internal float m_CenterScale = 1.0f;
	internal float m_OriginalZ;
	internal float m_OriginalTimeScale;

	private bool m_PPrev;
	private bool m_BPrev;
	internal bool m_FirstFrame=true;

	internal Int32	m_LastScreenWidth;
	internal Int32	m_LastScreenHeight;
	internal Int32	m_LastQuality;

	private CStory.a	m_CurrentStory;
	private CStory.a	m_NextStory;
	private CStory.a.B	m_StoryPage;
	private bool		m_Z;
	private float		m_MaxLogValue = 100.0f;
	private CChainList	m_UsedLogEntries;
	private CChainList	m_FreeLogEntries;
	private CAbilityDesc[]	m_SlotAbilities;
	private CToon.g		m_StatFilter = default(CToon.g);
	private CToon		m_LogToon;
	private CToon		m_LogTarget;

	private Int32		m_LogRows;
	private Int32		m_LogCols;
	private bool[,]		m_LogFlags;
	private float[,]	m_LogValues;
	private string[]	m_SlotLabels;
	private bool		m_ShowSecondaryHp;
	private CLocation	m_TempLoc = new CLocation();
	private CLevel.z	m_LastCell;
	private CLevel.z	m_CurrentCell;
	private bool		m_ShowSecondaryMana;
	private bool		m_ShowLogDetails;
	private string		m_ErrorText;
	private Vector2		m_ScrollPos;
	private Color[]		m_Palette;
	private Int32		m_PaletteIndex;
	private CLocation	m_PosHist = new CLocation();
	private CLocation	m_LastPos = new CLocation();
	private Int32		m_MinimapX;
	private Int32		m_MinimapY;

	internal LinkedList<CLevel.J>	m_PendingGenerators;
	internal LinkedList<CEntity>	m_PendingEntities;
	internal Int32		m_LoadSteps;
	internal Int32[][]	m_LevelTable;
	internal Int32[]	m_XpTable;
	internal Int32[]	m_GoldTable;
	internal String		m_LoadMessage;
	private bool		m_Dragging;
	internal bool		m_LoadFailed;

	//
    // SECTION: Class Variables and Methods
	//
	
	static private Boolean	m_CombatLogTotal = false;
	static private Int32	m_TimeToDisplay	= 12; 
	static private Int32	m_LogHistory	= 3;
	static private Int32	m_CombatLogBack	= 0;

	internal static CStringBuilder	m_MainTextIfString	= new CStringBuilder(2048);
	internal static CStringBuilder	m_MainTextString	= new CStringBuilder(2048);
	internal static CLocation m_HackLoc = new CLocation();

	internal static CGearDesc.Slot[,] m_PaperDollSlotTable = new CGearDesc.Slot[,]
	{
		{ CGearDesc.Slot.a, CGearDesc.Slot.A, CGearDesc.Slot.h },
        { CGearDesc.Slot.D, CGearDesc.Slot.b, CGearDesc.Slot.C },
        { CGearDesc.Slot.F, CGearDesc.Slot.E, CGearDesc.Slot.f },
        { CGearDesc.Slot.G, CGearDesc.Slot.e, CGearDesc.Slot.g }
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
    private static B.i[] c_md_FSOLogStats = new B.i[] {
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
	private static B.i[][] c_CombatLogStats = new B.i[][] {
		c_LifeStyleLogStats, c_md_FSSLogStats, c_md_AttackStyleLogStats, c_md_FSOLogStats, c_md_FSCLogStats, c_md_FARMLogStats, c_md_FARSLogStats
	};

	private static string[] c_md_LifeStyleBarLabels = new string[] {
		"Att1st", "AttGeneral", "AttMelee", "AttRanged", "AttSpell", "AttDefense", "AttResistance"
	};

    //
    // SECTION: Public Methods
    //

	internal void EnterLoop( LoopId Loop ) {
		
		// Re-entering a loop that is already active starts a new timed run: the current timer
		// becomes both this loop's run time and the shared state time, and the run count goes up.
		// The first entry only marks the loop active, so it is never counted.
		if (m_stateActive[(int)Loop] )
		{
			m_runTime[(int)Loop] = m_stateTime = m_Timer;
			m_runCount[(int)Loop] ++;
		}
		else
		{
			m_stateActive[(int)Loop] = true;
		}

	}

	internal void ExitLoop( LoopId Loop )
	{
		// Entry and exit must pair up. Exiting a loop that was never entered fails the assertion,
		// and the flag is cleared either way.
		CAssert.Check(m_stateActive[(int)Loop]);
		m_stateActive[(int)Loop] = false;
	}

    //
    // SECTION: Internal Methods
    //

	internal CDotList GetDotList(CAncestor Target)
	{
		// A target of the toon type keeps its own dot list. Every other target shares the
		// game-wide list, so duplicate detection for those targets scans one shared list.
		return Target.m_Type == CEntity.T.c ? ((CToon)Target).m_DotList : m_AllDotList;
	}
	
	internal void StartDot( CEntity Owner, CAncestor Target, CAbilityDesc Ab, Dictionary<string, double> Variables = null, CCombatEvent Ce = null, int AttackerLevel = 0 )
	{
		// With no owner there is nothing to stack or refresh against. The ability is applied at
		// once, with the attacker level passed for both level arguments, and no dot is created.
		if ( Owner == null )
		{
			CLevel.k.Apply( Ab, Target, AttackerLevel, AttackerLevel );
			return;
		}
		
		// A stun-type effect on a target that cannot be stunned only logs a combat event. No dot
		// is started and any running copy is left alone.
		if ( Ab.IsEffect( CAbilityDesc.R.b ) && Target.CantStun() )
		{
			NewCombatEvent(Owner, Target, Ab, Ab.GetDamageType(null), null, B.K.E);
			return;
		}
		
		Int32	RefreshCount	= 0;
		Int32	OldCount		= 0;
		CDotList DotList		= GetDotList(Target);
		double	SpecialHalfLife	= 0;
		
		CDot	cd	= (CDot)DotList.m_First;
		while ( cd != null )
		{
			// Only one dot per owner, target and ability may exist. A match is removed here and
			// its refresh count, special half-life and stack count are carried into the
			// replacement.
			if ( cd.m_Owner == Owner && cd.m_Target == Target && cd.m_Ability == Ab )
			{
				RefreshCount = cd.m_RefreshCount;
				SpecialHalfLife = cd.m_SpecialHalfLife;
				DotList.Remove( cd );
				
				// The old dot's override time is added to the shared static only below the refresh
				// threshold. From the threshold on, a refresh does not carry leftover time
				// forward.
				if ( RefreshCount < Ab.m_RefreshThreshold )
					CAncestor.m_DotOverrideTime += cd.m_DotOverrideTime;
				OldCount = cd.m_GainStack;
				break;
			}
			cd = (CDot)cd.m_NextLink;
		}
		
		// Only non-damaging abilities from owners whose type is at or above the lowest group get
		// the intensity and talent passes. These passes write shared ability variables that the
		// multiplier below reads back.
		if ( !Ab.IsDamaging() && Owner != null && Owner.m_Type >= CEntity.T.b )
		{
			Double talentX = 0.0;
			bool doFakeX = false;
			// The fake TalentX value is read before the effects run and written back afterwards.
			// Any change the talent pass makes to it therefore does not persist on the toon.
			if (Owner.m_Type == CEntity.T.c)
				doFakeX = ((CToon)Owner).m_FakeVariables.TryGetValue("TalentX", out talentX);
				
			Single Intensity = ((CAncestor)(Owner)).GetAttributeRatio(B.i.N, Owner.m_Level);
			CAbilityDesc.Set( B.P.E, Intensity );
			if (Ce != null)
				CAbilityDesc.ApplyAllEffects(CTalentDesc.v.b, Ce );
			else
				CAbilityDesc.ApplyAllEffects( CTalentDesc.v.b, (CAncestor)Owner, Ab, Target, Owner.m_Type == CEntity.T.c ? (( CToon )Owner).m_PassiveAbilityDescs : null );
			if (doFakeX)
				((CToon)Owner).SetVar("TalentX", (Single)talentX);
		}
			
		// The multiplier is read from shared ability variables, so it depends on whatever the last
		// Set or ApplyAllEffects call left there. This line must stay after the block above.
		Single	Multiplier	= CAbilityDesc.Get( B.P.E ) * CAbilityDesc.Get( B.P.c );
		
		// The refresh count grows by one per reapplication and is capped at the ability's limit.
		// For example, with a cap of 3 and a previous count of 3, the new count stays 3.
		CDot	NewCd = new CDot( Owner, Target, Ab, m_Timer, Mathf.Min( CAbilityDesc.GetInt( B.P.C ), RefreshCount + 1 ), Variables, Multiplier );
		if (SpecialHalfLife > 0)
			NewCd.m_SpecialHalfLife = SpecialHalfLife;
		DotList.AddDot( NewCd );
		
		// The shared override time is handed to the new dot and then reset. If the reset were
		// skipped, the time would leak into the next StartDot call.
		NewCd.m_DotOverrideTime = CAncestor.m_DotOverrideTime;
		CAncestor.m_DotOverrideTime = 0;
		
		// Stacking abilities keep the previous dot's gain stack on top of the new one. All other
		// abilities restart their stack.
		if ( Ab.Is( CAbilityDesc.r.P ) )
		{
			NewCd.m_GainStack += OldCount;
		}
	}

	internal void AddDelayedSwitch(CSwitchLocation Target, CSwitchTarget Source, CLocation SourceLocation, b.v SourceType, Boolean SwitchTogglable, Boolean Activated, Boolean Inverted, C.P Triggerer)
	{
		AddDelayedSwitch(new CDelayedSwitch(Target, Source, SourceLocation, SourceType, SwitchTogglable, Activated, Inverted, Triggerer), false);
	}

	internal void AddDelayedSwitch(CDelayedSwitch Switch, Boolean ReAdding, Boolean Loading = false)
	{
		// Whether the switch aims at a switch target is decided from its location string. Only
		// such switches count against their generator's invocations.
		var target = CLevel.IsTargettingSwitch(Switch.m_Data.m_LocStr);
		if(ReAdding)
		{
			// A re-added switch is one that just fired. It is taken out of the list first, so it
			// is never linked in twice.
			m_SwitchList.Remove(Switch);
			
			if(!target)
				return;
				
			// The invocation taken when this switch was queued is released here, and taken again
			// below if the switch is queued once more. This keeps the generator's count equal to
			// its pending switches.
			if (Switch.m_SourceGen != null)
				Switch.m_SourceGen.m_Invocations--;
			
			Switch.m_Count += 1;
			
			// Zero activations means unlimited repeats. Otherwise, for example, with 3 activations
			// the switch stops once its count reaches 3.
			if(Switch.m_Count >= Switch.m_Data.m_Activations && Switch.m_Data.m_Activations != 0)
				return;
		}
		
		// When restoring from a save, the stored call time is kept. Otherwise the delay data is in
		// tenths of a second, so a data time of 15 fires 1.5 s after now.
		if(!Loading)
			Switch.m_CallTime = Switch.m_Data.m_Time * 0.1f + m_Timer;
		
		if(target && Switch.m_SourceGen != null)
			Switch.m_SourceGen.m_Invocations++;
		
		if(m_SwitchList.m_First == null)
		{
			m_SwitchList.Add(Switch); //Base
			return; //Fast return
		}
		
		// The list is kept sorted by call time. The new switch goes after any switch with an equal
		// time, so switches due at the same moment fire in the order they were added.
		CDelayedSwitch CurSwitch = (CDelayedSwitch)m_SwitchList.m_First;
		while (true)
		{
			if (CurSwitch.m_CallTime > Switch.m_CallTime)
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
		AddGenerator( new CAGenerator( Generator ), false );
	}
	
	internal void AddGenerator( CAGenerator ActiveGen, Boolean ReAdding = false )
	{
		// The generator is unlinked before reinsertion, because its next invoke time has changed
		// and its old position would break the ordering.
		if ( ReAdding )
			m_GeneratorList.Remove( ActiveGen );
		
		if ( m_GeneratorList.m_First == null )
		{
			m_GeneratorList.Add( ActiveGen ); //Base
			return; //Fast return
		}
		
		CAGenerator	CurGen	= (CAGenerator)m_GeneratorList.m_First;
		
		// Generators are sorted by next invoke time. Unlike switches, a generator is placed before
		// others with an equal time.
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
		CAGenerator	CurGen	= (CAGenerator)m_GeneratorList.m_First;
		
		while ( CurGen != null )
		{
			// Generators are matched by their level data. Only the first match is removed.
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
		CMovingLift	CurLift	= (CMovingLift)m_MovingLiftList.m_First;
		
		// A lift that is already moving is not added again. This prevents duplicates and a second
		// loop sound.
		while ( CurLift != null )
		{
			if ( CurLift.m_Data == Lift )
			{
				return;
			}
			CurLift = (CMovingLift)CurLift.m_NextLink;
		}

		AddMovingLift( new CMovingLift( Lift ) );
	}
	
	internal void AddMovingLift( CMovingLift Lift )
	{
		// The loop sound is bound to the lift's start location, so it follows the lift and is
		// released by the unbind in Uninit.
		CSoundEngine.Play("Lift", "Loop", Vector3.zero, CBoundObj.Get(Lift.m_Data.m_LiftStartLoc));
		m_MovingLiftList.Add( Lift );
	}

	internal static CGame Get()
	{
		return m_Game;
	}

	internal void StaticInit()
	{
		CGroup.m_Map = m_Map;
		CTooIni.c Section = m_Ini.FindSection( "NW_Intern", true, false );
		Section.m_Hidden = true;
		Section = m_Ini.FindSection( "Intern", true, false );
		Section.m_Hidden = true;

		m_FrameStats.Init( 3 );
		CGui.StaticInit();
		CToon.m_BaseConstant = new CInterpreter.f( 6.0 );

		QualitySettings.vSyncCount = m_Ini.GetInt( "Video", "VSync", 1 );
		CInput.Init( m_Ini );
		Debug.Log( "Speaker: " + AudioSettings.speakerMode + "; Support : " + AudioSettings.driverCapabilities );

		m_DevMode		= m_Ini.GetBool( "Game", "DevMode", false );
		m_GhostMode		= m_Ini.GetBool( "Game", "GhostMode", false );
		m_ShowFps		= m_Ini.GetBool( "Game", "ShowFps", false );
		Analytics		= m_Ini.GetBool( "Game", "Analytics", true );
		AllowDev		= m_Ini.GetBool( "Game", "AllowDev", m_DevMode );
		CheckNewVersion	= m_Ini.GetBool( "Game", "CheckNewVersion", true );
		AutoMapping		= m_Ini.GetBool( "Game", "AutoMapping", false );
		// Ghost mode is allowed only when dev mode is on or dev access is allowed, whatever the
		// ini says.
		if ( !AllowDev && !m_DevMode )
			m_GhostMode = false;

		m_UpperScale	= m_Ini.GetFloat( "Gui", "UpperScale", 1.0f );
		m_CenterScale	= m_Ini.GetFloat( "Gui", "CenterScale", 1.0f );
		m_BottomScale	= m_Ini.GetFloat( "Gui", "BottomScale", 1.0f );

		CGameState.m_Dungeon	= m_Ini.GetString( "Dungeon", "Name", "Guardians" );
		CGameState.m_StartLevel	= m_Ini.GetInt( "Dungeon", "StartLevel", -1 );
		CSoundEngine.m_AmbienceScale = m_Ini.GetFloat( "Audio", "AmbienceScale", 1.0f );

		m_CombatLogTotal	= m_Ini.GetBool( "Gui", "CombatLogTotal", false );
		m_TimeToDisplay		= m_Ini.GetInt( "Gui", "CombatLogAverage", 12 );
		m_LogHistory		= m_Ini.GetInt( "Gui", "CombatLogHistory", 3 );
		m_CombatLogMode		= (CToon.H)m_Ini.GetInt( "Gui", "CombatLogMode", 0 );
		m_CombatLogBack		= m_Ini.GetInt( "Gui", "CombatLogBack", 0 );

		m_Bobbing			= m_Ini.GetFloat( "Controls", "Bobbing", 1.0f );
		m_AutoCenterMouse	= (B.A)m_Ini.GetInt( "Controls", "AutoCenterMouse", 0 );

		CItem.m_Layer			= LayerMask.NameToLayer( "Item" );
		// Each mask is one bit at the layer index. NameToLayer returns -1 for an unknown layer
		// name, so that layer's mask would not select it.
		CItem.m_LayerMask		= 1 << CItem.m_Layer;
		CMob.m_Layer			= LayerMask.NameToLayer( "Mob" );
		CMob.m_LayerMask		= 1 << CMob.m_Layer;
		CTrigger.m_Layer		= LayerMask.NameToLayer( "TriggeredByItem" );
		CTrigger.m_LayerMask	= 1 << CTrigger.m_Layer;
		m_IgnoreRaycastLayer	= LayerMask.NameToLayer( "Ignore Raycast" );
		m_IgnoreRaycastLayerMask = 1 << m_IgnoreRaycastLayer;
		CProjectile.m_Layer		= LayerMask.NameToLayer( "Projectile" );
		CProjectile.m_LayerMask	= 1 << CProjectile.m_Layer;

		m_GameDb			= new CGameDb();
		m_DeathParticleSys	= Resources.Load( "Particles/PS-Death", typeof( GameObject ) );
		m_BlinkTimer		= new CIntervalTimer( 0.5f );
		m_MenuManager		= new CMenuManager();

		Debug.Log( String.Format( "The Fall of the Dungeon Guardians v{0} Build {1} SubBuild {2}", CGameState.m_Version, CGameState.m_Build, m_MenuManager.m_SubBuild ) );

		s_Color_RectMask = CGui.GetColor( 0.75f, 0, 0, 0.5f );
		s_Color_RectLive = CGui.GetColor( 0.25f, 0, 0.75f, 0.5f );
		s_Color_RectHurt = CGui.GetColor( 0.75f, 0, 0.75f, 0.5f );

		// The outline shaders are looked up by name. They fail the assertion if the build does not
		// contain them.
		CGuiSelectable.m_SelectShader = Shader.Find( "Outlined/Silhouetted Bumped Specular" );
		CAssert.Check( CGuiSelectable.m_SelectShader != null, "Couldn't find CGuiSelectable.m_SelectShader" );
		CGuiSelectable.m_SelectShaderTransparent = Shader.Find( "Outlined/Silhouetted Bumped Specular Transparent" );
		CAssert.Check( CGuiSelectable.m_SelectShaderTransparent != null, "Couldn't find CGuiSelectable.m_SelectShaderTransparent" );
		CGuiSelectable.m_SelectShaderCutOut = Shader.Find( "Outlined/Silhouetted Bumped Specular CutOut" );
		CAssert.Check( CGuiSelectable.m_SelectShaderCutOut != null, "Couldn't find CGuiSelectable.m_SelectShaderCutOut" );

		CLevel.StaticInit();

		Int32 Rows = m_PaperDollSlotTable.GetLength( 0 );
		Int32 Cols = m_PaperDollSlotTable.GetLength( 1 );
		// One slot texture is loaded per paper-doll cell, and the array takes its size from the
		// slot table, so adding a row or column to the table needs no other change.
		m_PaperDollSlotTextures = new Texture2D[Rows, Cols];
		for ( Int32 Row = 0; Row < Rows; Row++ )
		{
			for ( Int32 Col = 0; Col < Cols; Col++ )
			{
				m_PaperDollSlotTextures[Row, Col] = CGui.LoadTexture( "Gui/CharacterSheet/Slot" + CGearDesc.m_SlotNames[(int)m_PaperDollSlotTable[Row, Col]], true );
			}
		}

		m_DyingMaterial		= Resources.Load( "Materials/Dying-BumpSpec" ) as Material;
		m_DpsLogMaterial	= Resources.Load( "Materials/DpsLog" ) as Material;

		if ( m_MapEditor != null )
			m_MapEditor.m_AutoViewDistance = m_Ini.GetBool( "Editor", "AutoViewDistance", true );
	}

	private void Start()
	{
		// There are four loop states, one per entry in the loop names array. These arrays must
		// exist before EnterLoop is called.
		m_stateActive	= new bool[4];
		m_runCount		= new int[4];
		m_runTime		= new double[4];
		m_stateTime		= -99999;
		EnterLoop( LoopId.Init );

		bool IsMenu = GetComponent<CGui>().m_MenuMode;
		// Static back references are set before anything below runs. Later steps, such as the map,
		// dungeon load and party, reach the game through them.
		m_Game = this;
		m_MapEditor = GetComponent<CMapEditor>();
		m_EditorMode = m_MapEditor != null;

		UnityEngine.Random.seed = DateTime.Now.TimeOfDay.Milliseconds;
		Time.timeScale = 1.0f;

		CDot.m_Game			= this;
		CDotList.m_Game		= this;
		CGroup.m_Game		= this;
		CProjectile.m_Game	= this;
		CTrigger.m_Game		= this;
		CStory.m_Game		= this;
		CMenuManager.m_Game	= this;
		CGuiEntity.m_Game	= this;
		CLevel.m_Game		= this;
		CEntity.m_Game		= this;

		// The game timer starts at 5 rather than 0, so start-time values such as 0 or -1 always
		// lie in the past.
		m_Timer = 5;

		if ( GetComponent<CInput>() == null )
			gameObject.AddComponent<CInput>();

		m_Camera = GetComponent<Camera>();
		Time.fixedDeltaTime = FIXEDTIME;
		Time.maximumDeltaTime = 0.1f;

		// Static setup runs only once per process. Later scene loads keep the already-loaded ini,
		// language and game database.
		if ( m_GameDb == null )
		{
			m_GameTimer = new CStopwatch();
			m_Ini = new CTooIni( "Dungeon.ini", true );
			m_Ini.SetExtend( 32, 2048 );

			m_Language = m_Ini.GetString( "Menu", "Lang", null );
			// With no language set in the ini, the system language is used. Any language other
			// than French or German falls back to English, and the flag marks the choice as unset.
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
			CSoundEngine.PlayTrack( "MainMenu", CSoundEngine.r.A, false, true );
		else if ( m_EditorMode )
			CSoundEngine.StopAmbience();

		// The event lists survive scene reloads together with this instance, so they are created
		// only once.
		if ( m_EffectList == null )
		{
			m_CombatEventIndex	= 0;
			m_EffectList		= new CChainList();
			m_SwitchList		= new CChainList();
			m_Builder			= new StringBuilder( 6 );
			m_CombatEvents		= CToo.NewArray<CCombatEvent>( 100 );
			m_Story				= new CStory();
			m_GeneratorList		= new CChainList();
			m_AllDotList		= new CDotList();
			m_ActiveList		= new CChainList();
			m_MovingLiftList	= new CChainList();
		}

		m_CheatMode = false;
		m_StatFilter.m_Stat = CAncestor.t.A;

		m_Difficulty.m_Global		= m_Ini.GetFloat( "Difficulty", "Global", 1.0f );
		m_Difficulty.m_AutoScale	= m_Ini.GetBool( "Difficulty", "AutoScale", true );
		m_Difficulty.m_HpScale		= m_Ini.GetFloat( "Difficulty", "HpScale", 1.0f );
		m_Difficulty.m_DpsScale		= m_Ini.GetFloat( "Difficulty", "DpsScale", 1.0f );
		m_DifficultyLevel			= m_Ini.GetInt( "Difficulty", "Level", 2 );
		UpdateDifficulty();

		CStory.a.Init();

		m_DrawArrows	= m_Ini.GetBool( "Gui", "DrawArrows", true );
		m_DrawDpsLog	= m_Ini.GetBool( "Gui", "DrawDpsLog", false );

		m_SelectedIndex	= -1;
		m_Mode			= a.z.A;
		m_ViewOffset.x	= 5.0f;
		// Entity and generator id counters are reset, so ids restart at zero for each scene.
		CEntity.m_NextId = CLevel.J.m_NextId = 0;

		m_ThePlayer = new CParty( this );
		m_ThePlayer.SetCommandBuffering( (CParty.m)m_Ini.GetInt( "Controls", "BufferMode", 1 ) );
		m_SelectedToons = new bool[m_ThePlayer.m_Toon.Length];
		// The first toon starts selected and active.
		m_SelectedToons[0] = true;
		m_ActiveToon = m_ThePlayer.m_Toon[0];

		m_ActionSlots	= new CActionSlot[10];
		m_SlotAbilities	= new CAbilityDesc[10];
		m_UsedLogEntries = new CChainList();
		m_FreeLogEntries = new CChainList();
		for ( Int32 i = 0; i < 40; i++ )
			m_FreeLogEntries.Add( new CLogEntry() );
		m_SlotLabels = new string[m_ThePlayer.m_Toon[0].m_Gear.Length];

		m_StartLoc.m_Level = -1;

		m_Bloom		= GetComponent<UnityStandardAssets.ImageEffects.BloomOptimized>();
		m_Ssao		= GetComponent<SSAOPro>();
		m_FogGui	= GetComponent<FrostEffect>();
		m_Fsaa		= GetComponent<UnityStandardAssets.ImageEffects.Antialiasing>();
		m_MotionBlur = GetComponent<AmplifyMotionEffect>();

		SetMaxDist( m_Ini.GetFloat( "Video", "MaxDist", 30.0f ) );
		QualitySettings.vSyncCount = m_Ini.GetInt( "Video", "VSync", QualitySettings.vSyncCount );

		m_MotionBlurAmount = m_Ini.GetFloat( "Video", "MotionBlur", 1.5f );
		if ( m_MotionBlur != null )
			m_MotionBlur.MotionScale = m_MotionBlurAmount;
		if ( CMath.IsZero( m_MotionBlurAmount ) )
			m_MotionBlur.enabled = false;

		// Deferred rendering is requested first so that the camera can report whether the hardware
		// supports it. Only after that check is the ini choice applied.
		m_Camera.renderingPath = RenderingPath.DeferredLighting;
		m_Deferred = m_Camera.actualRenderingPath == RenderingPath.DeferredLighting;
		m_Camera.renderingPath = m_Ini.GetBool( "Video", "Deferred", true ) ? RenderingPath.DeferredLighting : RenderingPath.Forward;

		if ( m_Bloom != null )
			m_Bloom.enabled = m_Ini.GetBool( "Video", "Bloom", true ) && m_Camera.actualRenderingPath == RenderingPath.DeferredLighting;
		if ( m_Ssao != null )
			m_Ssao.enabled = m_Ini.GetBool( "Video", "Ssao", true );
		if ( m_Fsaa != null )
			m_Fsaa.enabled = m_Ini.GetBool( "Video", "Fsaa", false ) && m_Camera.actualRenderingPath == RenderingPath.DeferredLighting;

		m_StartFrame = Time.frameCount;
		m_CameraCtrl = GetComponent<CCamera>();
		m_Map = GetComponent<CMap>();

		if ( m_Map != null )
		{
			m_Map.m_Game				= this;
			CLevel.m_Map				= m_Map;
			CEntity.m_Map				= m_Map;
			CGroup.m_Map				= m_Map;
			CTrigger.m_Map				= m_Map;
			CDontGoThroughStuff.m_Map	= m_Map;

			bool PlaceParty = true;
			bool Sequential = true;
			m_LoadSteps = 3;

			if ( IsMenu )
			{
				m_Map.LoadDungeon( "DG-Menu", false, true );
				Sequential = false;
			}
			else if ( !m_EditorMode )
			{
				// An empty save name means resume the save last recorded in the ini. A null name
				// means start the configured dungeon fresh.
				if ( CGameState.m_SaveName == String.Empty )
					CGameState.m_SaveName = m_Ini.GetString( "Game", "LastSave", null );

				if ( CGameState.m_SaveName != null )
				{
					if ( Load( CGameState.m_SaveName, false, CGameState.m_SaveData ) )
					{
						m_ResumeSaveGame = true;
						PlaceParty = false;
					}
					else
					{
						m_Map.LoadDungeon( CGameState.m_Dungeon, false, false );
					}
					// The pending save request is cleared whether or not it loaded, so it is not
					// run again on the next scene start.
					CGameState.m_SaveName = null;
					CGameState.m_SaveData = null;
				}
				else
				{
					m_Map.LoadDungeon( CGameState.m_Dungeon, false, false );
				}
			}
			else if ( CGameState.m_LoadFromEditor )
			{
				m_Map.LoadDungeon( CGameState.m_Dungeon, false, false );
			}
			else
			{
				m_Map.DefaultInit();
				PlaceParty = false;
			}

			if ( PlaceParty )
			{
				m_ThePlayer.SetLocation( m_Map.m_Entrance, false, 0, false );
				if ( !m_EditorMode )
				{
					foreach ( CToon Toon in m_ThePlayer.m_Toon )
						Toon.LoadPortrait();

					m_Mode = a.z.B;
					// A normal start finalizes the map over several frames. The menu scene only
					// updates the camera at once.
					if ( Sequential )
						StartCoroutine( m_Map.SequencialFinalizing() );
					else
						UpdateCamera();
				}
			}

			// The party's current level is marked visited, and the deepest level reached is raised
			// to at least this level.
			m_Map.m_Levels[m_ThePlayer.m_Location.m_Level].m_Visited = true;
			m_ThePlayer.m_MaxLevel = Mathf.Max( m_ThePlayer.m_MaxLevel, m_ThePlayer.m_Location.m_Level );
		}

		Debug.Log( String.Format( "GC Memory Used: {0:0.0}MB", CMemory.GetUsedMemory() ) );

		if ( m_MapEditor != null )
			m_MapEditor.m_LastTime = m_MapEditor.m_StartTime = m_RealTime;

		if ( !IsMenu && !m_EditorMode && CGameState.m_SaveName == null )
			m_Map.m_Levels[m_ThePlayer.m_Location.m_Level].PlayAmbience();

		Input.ResetInputAxes();
		m_Initial = true;
		ExitLoop( LoopId.Init );
	}

	internal void GiveExtraGear()
	{
		m_ThePlayer.AutoAssignVoices();
		m_Map.FinalizeTargetedItem(false);
		
		// A start at level 0 or below gives no extra levels or gear.
		if (m_Map.m_Entrance.m_Level <= 0)
			return;
		else
		{
			// Toons are levelled to one more than the entrance level. For example, an entrance at
			// level 4 gives toons level 5 and adds 4 to the base value.
			Int32 minLevel = m_Map.m_Entrance.m_Level + 1;
			foreach (CToon t in m_ThePlayer.m_Toon)
			{
				t.SetLevel(minLevel, true);
				t.m_Varraw.m_Base += minLevel - 1;
				t.m_CombatStyles.m_Base = t.m_Varraw.m_Base;
				
				for (CGearDesc.Slot gearSlot = CGearDesc.Slot.A; gearSlot < CGearDesc.Slot.I; gearSlot++)
				{
					if (!CGearDesc.m_ValidSlot[(Int32)gearSlot])
						continue;
					
					CGearDesc.Slot	pdSlot = gearSlot;
					// Two slots are mapped to their paper-doll counterparts before loot is looked
					// up. The item is still stored in the original slot.
					if (gearSlot == CGearDesc.Slot.G)
						pdSlot = CGearDesc.Slot.g;
					else if (gearSlot == CGearDesc.Slot.H)
						pdSlot = CGearDesc.Slot.h;
					
					// Item level is the toon level minus 1 and minus a random amount from
					// GetRand(3). A slot is left empty when the result is 0 or less.
					Int32 levelMin = minLevel - 1 - GetRand(3);
					if (levelMin <= 0)
						continue;
					
					if ( gearSlot == CGearDesc.Slot.f && t.m_Gear[(int)CGearDesc.Slot.F] != null && t.m_Gear[(int)CGearDesc.Slot.F].m_Desc.nameEquip == CItemDesc.Z.B
					&& t.GetHand(((CWeaponDesc)(t.m_Gear[(int)CGearDesc.Slot.F].m_Desc)).hand) == CWeaponDesc.ce.C) // don't give second weapon to twohander
						continue;
					
					CItemDesc.cb rarity = CItemDesc.cb.B;
					// Better rarity becomes more likely as the level rises. For example, at item
					// level 20 the first tier's chance is 0.15 × 5 / 5 = 0.15.
					if (levelMin > 15 && GetRand() < 0.15f * (levelMin-15) / 5.0f)
						rarity = CItemDesc.cb.c;
					else if (levelMin > 10 && GetRand() < 0.25f * (levelMin-10) / 10.0f)
						rarity = CItemDesc.cb.C;
					else if (levelMin > 5 && GetRand() < 0.5f * (levelMin-5) / 15.0f)
						rarity = CItemDesc.cb.b;
					
					CEnchantmentDesc enchDesc;
					CItemDesc lootDesc = m_ThePlayer.FindRandomLoot(t, rarity, pdSlot, levelMin, out enchDesc, true, true);
					if (lootDesc != null)
					{
						CItem loot = new CItem(lootDesc, levelMin, CItemDesc.cb.a , 0, -1,0,0, null, CItemDesc.AffixTable.e);
						
						loot.m_special = rarity;
						if (enchDesc != null)
							loot.m_EnchantNum = enchDesc.m_num;
						else
							loot.m_EnchantNum = 0;
						
						t.m_Gear[(int)gearSlot] = loot;
					}
					else
					{
						Debug.LogWarning(String.Format("Couldn't find gear for slot '{0}' for Toon '{1}'", gearSlot, t));
					}
				}
				
				
				t.GearUpdated();
				
				// Hit points and mana are refilled after gear updates the maxima.
				t.m_Hp = t.m_MaxHp;
				t.m_Mana = t.m_MaxMana;
			}
		}
	}

	internal void StartFromEditor(String DungeonName)
	{
		CGameState.m_Dungeon = DungeonName;
		Application.LoadLevel("Game");
		CGameState.m_StartingFromEditor = true;
	}
	
	internal void Uninit()
	{
		// Any active pause is lifted first, so time and the frost overlay do not stay paused into
		// the next scene.
		if (ActivePaused())
		{
			SetActivePause(a.z.A, false, true);
			m_FogGui.enabled = false;
		}

		m_Story.m_TopTier.m_CastTime = 0; 
		m_Story.m_TopTier.m_RefreshTime = -1;
		m_Tier3 = false;
		
		CSoundEngine.UnbounAll();
		
		// Marking every combat event as long expired lets all their slots be reused.
		foreach (CCombatEvent ce in m_CombatEvents)
			ce.m_TimeRemove = -100;
		
		m_ThePlayer.ClearAllTarget();
		
		m_AllDotList.Clear();
		m_ActiveList.Clear();
		m_SwitchList.Clear();
		m_GeneratorList.Clear();
		m_MovingLiftList.Clear();
		
		System.GC.Collect();
	}
}
