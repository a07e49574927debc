/*
 * Loads a mob's model, animation clips, icon and effect prefab from Resources and builds scalable
 * attribute formulas for it. CMobAnimList maps each AnimType to a clip slot and a percentage
 * speed. CMobDesc.InstantiateObj first calls GetObj, which loads the prefab and the anim lists
 * once. It then binds the clips either into an AnimatorOverrideController built from the "Base"
 * anim list or into a legacy Animation component. Clips missing from the lists are filled from the
 * AnimFallbacks table. Clip names, lengths and hit times are cached on the description on the
 * first instantiation, and later copies reuse them.
 */
using System;
using System.Text;
using System.Collections.Generic;
using UnityEngine;
using M = CMath;
using I = CInterpreter; using G = CGame;
using T = CToo;


/// <summary>
/// Holds one clip per AnimType slot, plus percentage tables for playback speed (bry) and the
/// fraction of an attack at which it hits (brx), both indexed by AnimType or attack number.
/// </summary>
public class CMobAnimList : MonoBehaviour
{ public AnimationClip A, a, B, b, C,c, D,d, E,e, F,f, G,g, H,h, I,i, J,j, K; 
	public float[] brx, bry;
	
	internal AnimationClip GetClip( CMobDesc.AnimType Anim ) { float _; return GetClip(Anim, out _); }
	/// <summary>
	/// Speed comes from bry as a percentage: bry[Index] = 150 gives 1.5. A zero entry, or an index
	/// past the end of bry, gives 1.
	/// </summary>
	internal AnimationClip GetClip( CMobDesc.AnimType Anim, out float Speed )
	{	int Index = (int)Anim;
		if (bry != null && Index < bry.Length) Speed = M.IsZero(bry[Index]) ? 1f : bry[Index] * 0.01f;
		else Speed = 1f;
		
		switch (Anim) {
		case CMobDesc.AnimType.Idle:		return A;
		case CMobDesc.AnimType.Run:		return a;
		case CMobDesc.AnimType.Walk:		return B;
		case CMobDesc.AnimType.Back:		return b;
		case CMobDesc.AnimType.Left:		return C;
		case CMobDesc.AnimType.Right:		return c;
		case CMobDesc.AnimType.TurnLeft:	return D;
		case CMobDesc.AnimType.TurnRight:	return d;
		case CMobDesc.AnimType.IdleBattle:	return E;
		case CMobDesc.AnimType.Cast:		return e;
		case CMobDesc.AnimType.Attack:		return F;
		case CMobDesc.AnimType.Attack2:	return f;
		case CMobDesc.AnimType.Attack3:	return G;
		case CMobDesc.AnimType.Attack4:	return g;
		case CMobDesc.AnimType.Hit:		return H;
		case CMobDesc.AnimType.Fall:		return h;
		case CMobDesc.AnimType.Die:		return I;
		case CMobDesc.AnimType.Taunt:		return i;
		case CMobDesc.AnimType.Sleep:		return J;
		case CMobDesc.AnimType.GetUp:		return j;
		case CMobDesc.AnimType.Hide:		return K;
		}
		// Only reached for AnimType.Count, because every real AnimType has a case above.
		Debug.LogError(string.Format("Anim {0} isn't implement in CMobAnimList !!", CMobDesc.GetAnimName(Anim) ));
		return null;
	}
	
	// Index 0 = Ratio 1 attack, Index 1 = ratio 2 attack etc ...
	internal float GetAttackRatioToHit( int n = 0 )
	{	return brx != null && n < brx.Length && !M.IsZero(brx[n]) ? brx[n] * 0.01f : 0.33f; }
}


/// <summary>
/// A mob description holds its loaded prefab, its clip tables and its attribute formulas. Its
/// static tables are shared by every mob and are indexed by AnimType, FamilyType or the n enum.
/// </summary>
class CMobDesc : CDictionary
{	const string AnimListPath = "Models/MobAnimList/";
	
	
	internal static bool DebugBasicMob;	// Flag for debug Basic Mob
	internal static int[] AnimTriggers, AnimSpeedParams;	// Animator hashes
	internal static int[][] bsg;	// Animator state hashes per layer
	internal static int InBattleParam;	// Animator param InBattle
	internal static float[] BaseAttackHitTimes;	// Attack hit times for basic mob
	
	
	internal static string[] AnimNames = new string[] {"Idle","Run","Walk","Back","Left","Right","TurnLeft","TurnRight","IdleBattle","Cast","Attack","Attack2","Attack3","Attack4","Hit","Fall","Die","Taunt","Sleep","GetUp","Hide"};
	
	/// <summary>
	/// Each entry is the type to borrow a clip from when this one has none, and Count means no
	/// fallback. Run and Walk point at each other. The fill loop only writes empty slots, so the
	/// two cannot loop forever.
	/// </summary>
	internal static AnimType[] AnimFallbacks = new AnimType[] {AnimType.Count, AnimType.Walk, AnimType.Run, AnimType.Walk, AnimType.Walk, AnimType.Walk, AnimType.Walk, AnimType.Walk,		// walk
	                                 AnimType.Idle, AnimType.IdleBattle, AnimType.Cast, AnimType.Attack, AnimType.Attack, AnimType.Attack, AnimType.Count, AnimType.Count, AnimType.Hit, AnimType.Count,		// attack
	                                 AnimType.Idle, AnimType.Taunt, AnimType.Sleep}; // idle
	/// <summary>
	/// Wrap mode per AnimType in the same order as AnimNames. Attacks, Hit, Die, Taunt, Sleep and
	/// GetUp play once, and Fall stays looping.
	/// </summary>
	internal static WrapMode[] bsb = new WrapMode[] {WrapMode.Loop, WrapMode.Loop, WrapMode.Loop, WrapMode.Loop, WrapMode.Loop, WrapMode.Loop, WrapMode.Loop, WrapMode.Loop,		// walk
		WrapMode.Loop, WrapMode.Loop, WrapMode.Once, WrapMode.Once, WrapMode.Once, WrapMode.Once, WrapMode.Once, WrapMode.Loop, WrapMode.Once, WrapMode.Once,		// attack
		WrapMode.Loop, WrapMode.Once, WrapMode.Once};
	/// <summary>
	/// Family names indexed by FamilyType; "Fam" is prefixed to them to build text codes, and
	/// FamilyFlags is a parallel table of the same length.
	/// </summary>
	internal static string[] a = new string[] {"Critter","Humanoid","Undead","Beast","Unknown","Elemental","Mechanical","Demon","Dragonkin","Giant"};
	internal static string[] GenusNames = new string[] {"Common","Elite","Rare","RareElite","Boss"};
	internal static bool[] FamilyFlags = new bool[] {true,false,false,true,false,false,false,false,true,false};
	/// <summary>
	/// Hex colours parallel to GenusNames.
	/// </summary>
	internal static string[] GenusColors = new string[] {"ffffff","dd00dd","0000dd","7700dd","ffff11"};
	
	internal static string[] BaseClipNames;
	internal static Texture2D[] bsj;
	internal static Material[] bsk;
	
	
	internal enum FamilyType { Critter, Humanoid, Undead, Beast, Unknown, Elemental, Mechanical, Demon, Dragonkin, Giant, Count }
	internal enum n { A, a, B, b, C }
	/// <summary>
	/// AnimListCount is an alias equal to Left (4), not a separate slot.
	/// </summary>
	internal enum AnimType { Idle, Run, Walk, Back, Left, Right, TurnLeft, TurnRight, IdleBattle, Cast, Attack, Attack2, Attack3, Attack4, Hit, Fall, Die, Taunt, Sleep, GetUp, Hide, Count, AnimListCount = Left };


		

	public override string ToString()
	{ return bsl; }

	internal string bsl, bsm, Model, bso, AnimListName, AnimListOverrideName, FxName, E, IconName;
		
	internal int bsp, bsq, bsr, bss, bst, bsu;
	
	internal float bsv, bsw, bsx, bsy, bsz, bta;
	internal float btb, btc, btd, bte;
	internal float[] btf, ClipLengths, ClipSpeeds;
	
	internal I.F XpFormula;

	
	internal GameObject Prefab, AnimListPrefab, AnimListOverridePrefab;	// Prefab/Loaded instanciated object
	internal CMobAnimList AnimList, AnimListOverride;	// AnimList in Prefab
	internal UnityEngine.AnimatorOverrideController AnimatorOverride;
	internal Texture2D IconTexture;

	
	internal FamilyType btq;
	internal n btr;
	internal bool bts, btt, btu, btv, btw, btx, bty, btz, bua;
	
	internal bool F, f;
		

	
	internal B.m bub;
	internal string[] ClipNames;
	internal I.F[] bud;
	internal UnityEngine.Object FxPrefab;
	
	internal float buf;	// sound level ("SoundLvl")
	internal MobAbility[] bug;
	
	/// <summary>
	/// One ability of the mob, with an attack offset and an optional fixed cooldown.
	/// </summary>
	internal struct MobAbility
	{ internal CAbilityDesc A;
		internal int buh;
		internal float bui;
		internal float a;
		
		/// <summary>
		/// buh counts from Attack, so buh = 2 gives Attack3.
		/// </summary>
		internal AnimType GetAttack() { return (AnimType)((int)AnimType.Attack + buh); }
		/// <summary>
		/// A negative a means no fixed cooldown, so the ability's own cooldown for this mob is
		/// used.
		/// </summary>
		internal float GetCooldown( CMob Mob ) { return a >= 0 ? a : A.GetCoolDown(Mob); }
	}
	

	/// <summary>
	/// Placeholder model used when the real model fails to load. The cube is raised 0.5 so it sits
	/// on y = 0. The trigger collider, with the default unit size, is centred on it.
	/// </summary>
	internal void CreateCube()
	{	Prefab = new GameObject();
		
		GameObject _Cube = GameObject.CreatePrimitive(PrimitiveType.Cube);
		_Cube.transform.parent = Prefab.transform;
		_Cube.transform.position = new Vector3(0f,0.5f,0f);

		BoxCollider _Collider = Prefab.AddComponent<BoxCollider>();
		_Collider.center = _Cube.transform.position;
		_Collider.isTrigger = true;
	}

	
	/// <summary>
	/// Loads the prefab and anim lists the first time it is called and returns the cached prefab
	/// after that.
	/// </summary>
	internal GameObject GetObj()
	{
		
		if (Prefab == null) {
			// Init once
			if (AnimTriggers == null) {
				AnimTriggers = new int[AnimNames.Length];
				bsg = new int[2][]; bsg[0] = new int[AnimNames.Length]; bsg[1] = new int[AnimNames.Length];
				for (int i=0; i<AnimNames.Length; i++) { AnimTriggers[i] = Animator.StringToHash(AnimNames[i]); bsg[0][i] = Animator.StringToHash("Base."+AnimNames[i]); bsg[1][i] = Animator.StringToHash("Legs."+AnimNames[i]); }
				InBattleParam = Animator.StringToHash("InBattle");
				AnimSpeedParams = new int[(int)AnimType.Count];
				for (int i=0; i<(int)AnimType.Count; i++) AnimSpeedParams[i] = Animator.StringToHash("Speed"+AnimNames[i]);
			}

			if (DebugBasicMob) {
				// Debug mode use BasicMob
				Prefab = Resources.Load("Models/Mob/BasicMob", typeof(GameObject)) as GameObject;
			}
			else {
				// try to find Mob model
				Prefab = Resources.Load("Models/Mob/"+Model, typeof(GameObject)) as GameObject;
				
				// Load AnimList
				if (AnimListOverrideName != null) { // load override first
					// The override list is loaded first because it takes the main list's place
					// when the main list fails to load.
					AnimListOverridePrefab = Resources.Load(AnimListPath+AnimListOverrideName, typeof(GameObject)) as GameObject;
					if (AnimListOverridePrefab != null) AnimListOverride = AnimListOverridePrefab.GetComponent<CMobAnimList>();
				}
				AnimListPrefab = Resources.Load(AnimListPath+AnimListName, typeof(GameObject)) as GameObject;
				if (AnimListPrefab != null) AnimList = AnimListPrefab.GetComponent<CMobAnimList>();
				else { AnimList = AnimListOverride; AnimListOverride = null; }
			}
			// Both the debug path and the normal path can leave Prefab null, so either one ends
			// with the cube.
			if (Prefab == null) {
				Debug.LogError ("Error: can't find Model "+ Model);
				CreateCube();
			}
			
			Debug.Log("Loaded '"+Model+"' at "+Prefab.GetInstanceID());
				
			GetIcon();
		}
		return Prefab;
	}
	
	
	internal Texture2D GetIcon()
	{	if (IconTexture == null) IconTexture = CGui.LoadTexture("Gui/Mobs/"+IconName, true);
		return IconTexture;
	}
	
	
	/// <summary>
	/// Returns the first child Animator, unless it has no avatar. In that case it returns the first
	/// child Animator that does have one, falling back to the first Animator.
	/// </summary>
	internal static Animator GetAnimator( GameObject Obj )
	{	Animator _ = Obj.GetComponentInChildren<Animator>();
		if (_ != null && _.avatar == null) {
			Animator[] _List = Obj.GetComponentsInChildren<Animator>();
			for (int i=0; i<_List.Length; i++) if (_List[i].avatar != null) return _List[i];
		}
		return _;
	}

	
	/// <summary>
	/// Clones the prefab and binds animations to it. The Animator path is preferred, and the legacy
	/// Animation component is only looked up when no Animator exists.
	/// </summary>
	internal GameObject InstantiateObj()
	{
		GameObject Obj = GameObject.Instantiate(GetObj());
		
		UnityEngine.Animator AnimatorComp = GetAnimator(Obj);
		UnityEngine.Animation AnimationComp = AnimatorComp == null ? Obj.GetComponentInChildren<UnityEngine.Animation>() : null;
		
		if (ClipLengths == null) {ClipLengths = new float[(int)AnimType.Count]; ClipSpeeds = new float[(int)AnimType.Count]; }
		if (AnimatorComp != null) {
			// One override controller per description, created on first use and assigned to every
			// instance afterwards. Building it also rebuilds the static BaseClipNames and
			// BaseAttackHitTimes from the "Base" anim list.
			if (AnimatorOverride == null) {
				AnimatorOverride = new UnityEngine.AnimatorOverrideController();
				AnimatorOverride.runtimeAnimatorController = AnimatorComp.runtimeAnimatorController;

                var ClipsPrefab = Resources.Load("Models/MobAnimList/Base", typeof(GameObject)) as GameObject; // AnimList in Prefab
                BaseAttackHitTimes = new float[5];
                if (ClipsPrefab != null){
                    var AnimListComp = ClipsPrefab.GetComponent<CMobAnimList>();

                    BaseClipNames = new string[(int)AnimType.Count];
                    for (int i=0; i<(int)AnimType.Count; i++) {
                        float Speed;
                        var Clip = AnimListComp.GetClip((AnimType)i, out Speed);
                        if (Clip != null){
                            BaseClipNames[i] = Clip.name;
                            if (i >= 10 && i < 14) { // prepare ratio for hit
                                int j = i - 10;
                                // Hit time in seconds for attack j+1, so index 0 stays 0. A 1.2 s
                                // clip with brx = 50 and speed 1.5 hits at 1.2 × 0.5 / 1.5 = 0.4
                                // s.
                                BaseAttackHitTimes[j+1] = Clip.length * AnimListComp.GetAttackRatioToHit(j) / Speed;
                            }
                            ClipLengths[i] = Clip.length;
                            ClipSpeeds[i] = Speed;
                        }else{
                            // A missing base clip gets length and speed 1, so later divisions by
                            // these values stay finite.
                            ClipLengths[i] = 1;
                            ClipSpeeds[i] = 1;
                            Debug.LogError(string.Format("Missing Clip '{0}' in '{1}'", AnimNames[i], "Models/MobAnimList/Base"));
                        }
                    }
                }
			}
			AnimatorComp.runtimeAnimatorController = AnimatorOverride;
			AnimatorComp.applyRootMotion = false;
		}
		
		// Clip names and hit times are built only on the first instantiation and shared by later
		// copies.
		if (ClipNames == null) {
			int[] Ids = null;
			ClipNames = new string[(int)AnimType.Count];
			if (AnimList != null) {
				btf = new float[5];
				if (AnimatorComp != null) {
					// Ids records which AnimType's clip each slot ends up using after fallback. It
					// starts as the identity mapping.
					Ids = new int[(int)AnimType.Count];
					for (int i=0; i<(int)AnimType.Count; i++) Ids[i] = i;
				}
				for (int i=0; i<(int)AnimType.Count; i++) {
					CMobAnimList Li = AnimList;
					float Speed;
					AnimationClip Clip = AnimList.GetClip((AnimType)i, out Speed);
					if (Clip == null && AnimListOverride != null) { Clip = AnimListOverride.GetClip((AnimType)i, out Speed); Li = AnimListOverride; }
					if (Clip != null) {
						// The clip name is prefixed with the slot index, so one clip used by two
						// slots gets two distinct names, for example "10Swing" for Attack.
						ClipNames[i] = i+Clip.name;	// hash
						if (AnimatorComp != null) AnimatorOverride[BaseClipNames[i]] = Clip;
						if (i >= 10 && i < 14) { // prepare ratio for hit
							int j = i - 10;
							btf[j+1] = Clip.length * Li.GetAttackRatioToHit(j) / Speed;
						}
						ClipLengths[i] = Clip.length;
						ClipSpeeds[i] = Speed;
					}
				}
				
				if (AnimatorComp != null || AnimationComp != null) {
					bool Completion;
					// Repeats until a pass fills nothing, so chains resolve. If Attack3 is missing
					// but Attack exists, slot 12 takes slot 10's name and Ids[12] becomes 10.
					do {
						Completion = false;
						for (int i=0; i<(int)AnimType.Count; i++) if (ClipNames[i] == null) {
							AnimType To = AnimFallbacks[i];
							if (To != AnimType.Count && ClipNames[(int)To] != null) { ClipNames[i] = ClipNames[(int)To]; Completion = true; if (Ids != null) Ids[i] = Ids[(int)To]; }
						}
					} while (Completion);
					
					// Re-binds every override slot to the clip of its fallback source, so slots
					// that had no clip of their own now play the borrowed one.
					if (AnimatorComp != null) for (int i=0; i<(int)AnimType.Count; i++){
						AnimationClip Clip = AnimList.GetClip((AnimType)Ids[i]);
						if (Clip == null && AnimListOverride != null) Clip = AnimListOverride.GetClip((AnimType)Ids[i]);
						if (Clip != null) AnimatorOverride[BaseClipNames[i]] = Clip;
					}
				}
			}
			else {
				if (AnimatorComp == null) Debug.LogError(string.Format("Didn't find AnimList for Mob {0}", bsl));
				// With no anim list, btf shares the static base hit-time array instead of taking a
				// copy.
				btf = BaseAttackHitTimes;
			}
			
			BoxCollider[] _Cols = Obj.GetComponentsInChildren<BoxCollider>();
			foreach (BoxCollider _Col in _Cols) {
				// Keeps the highest collider top in world units. A centre y of 1, a size y of 2
				// and a scale of 1.5 give (1 + 1) × 1.5 = 3.
				bsz = Mathf.Max(bsz, (_Col.center.y + _Col.size.y*0.5f) * _Col.transform.lossyScale.y);
				if (!_Col.isTrigger) Debug.LogError(string.Format("Mob {0} has a collider which is not a Trigger !", bsl));
			}
		}
		
		if (AnimationComp != null) {
			if (AnimList != null) for (int i=0; i<(int)AnimType.Count; i++) {
				float Speed;
				AnimationClip Clip = AnimList.GetClip((AnimType)i, out Speed);
				if (Clip == null && AnimListOverride != null) Clip = AnimListOverride.GetClip((AnimType)i, out Speed);
				if (Clip != null) {
					// Clips are added under the index-prefixed names from ClipNames, and the speed
					// and wrap mode of each slot are applied to that state.
					AnimationComp.AddClip(Clip, ClipNames[i]);
					AnimationComp[ClipNames[i]].speed = Speed;
					AnimationComp[ClipNames[i]].wrapMode = bsb[i];
				}
			}
			else for (int i=0; i<(int)AnimType.Count; i++) {
				AnimationState _A = AnimationComp[ClipNames[i]];
				if (_A == null) continue;
				AnimationClip Clip = _A.clip;
				if (Clip != null) Clip.wrapMode = bsb[i];
			}
			
			// The idle starts at a normalized time taken from G.GetRand(0.25f) rather than at 0.
			string Name = PlayAnim(AnimationComp, AnimType.Idle);
			if (AnimationComp[Name] == null) Debug.LogError(string.Format("Mob '{0}' doesn't have an idle anim ?!", bsl));
			else AnimationComp[Name].normalizedTime = G.GetRand(0.25f);
		}
		
		return Obj;
	}
	
	
	internal string GetClipName( AnimType Anim )
	{ return ClipNames[(int)Anim]; }

	internal void SpawnFx( Vector3 Pos, GameObject Parent = null )
	{	if (FxName != null) {
			if (FxPrefab == null) FxPrefab = Resources.Load("Models/Fx/"+FxName, typeof(GameObject));
			if (FxPrefab != null) { Pos.y += bsz * btc;
				GameObject Obj = UnityEngine.Object.Instantiate(FxPrefab, Pos, Quaternion.identity) as GameObject;
				if (Parent != null) Obj.transform.parent = Parent.transform;
				G.DestroyPS(Obj);
			}
			else Debug.LogWarning(string.Format("SpawnFx '{0}' for Mob '{1}' not found", FxName, bsl));
		}
	}

	internal string PlayAnim( Animation List, AnimType Anim )
	{	string Name = GetClipName(Anim);
		// The fade is 0.3 s, capped at 45% of the clip length, so a 0.4 s clip fades over 0.18 s.
		if (Name != null) List.CrossFade(Name, Mathf.Min(0.3f,List[Name].length*0.45f));
		return Name;
	}
	
	internal string PlayAnimDirect( Animation List, AnimType Anim )
	{	string Name = GetClipName(Anim);
		if (Name != null) List.Play(Name);
		return Name;
	}
	
	/// <summary>
	/// Returns 1 when the slot has no clip, matching the default used for missing base clips.
	/// </summary>
	internal float GetClipLength( Animation List, AnimType Anim )
	{	string Name = GetClipName(Anim);
		if (Name != null) return List[Name].length;
		return 1;
	}

	internal void EnqueueAnim( Animation List, AnimType Anim, float FadeLength = 0.3f )
	{	string Name = GetClipName(Anim);
		if (Name != null) List.CrossFadeQueued(Name, FadeLength);
	}
	
	internal void StopAnim( Animation List, AnimType Anim )
	{	string Name = GetClipName(Anim);
		if (Name != null) List.Stop(Name);
	}
	
	/// <summary>
	/// Passes 4 and 0 to T.GetIndex, which are the positions of "Unknown" and "Common" in their
	/// tables.
	/// </summary>
	internal static FamilyType GetFamily( string Name, string Context = "\0\0" )
	{ return (FamilyType)T.GetIndex( Name, a, "Family", Context, 4);	}

	internal static n GetGenus( string Name, string Context = "\0\0" )
	{ return (n)T.GetIndex( Name, GenusNames, "Genus", Context, 0);	}

	internal static string GetAnimName( AnimType Anim )
	{ return AnimNames[(int)Anim]; }
	
	
	internal string GetNameCode() { return "Mob"+bsl; }
	internal string sLocalizedTextName { get { return CMenuSys.GetText(bsl, true, 0); } }
	internal string GetName() { return CMenuSys.GetText(GetNameCode()); }
	
	internal string GetFamilyCode() { return "Fam"+a[(int)btq]; }
	internal string GetFamily() { return CMenuSys.GetText(GetFamilyCode()); }

	internal string GetGenusCode() { return "Gen"+GenusNames[(int)btr]; }
	internal string GetGenus() { return CMenuSys.GetText(GetGenusCode()); }
	
	
	/// <summary>
	/// For genus n.C the XP is Eval divided by bss × bst. Otherwise it is Eval × 1.1 divided by
	/// (bss × bst)^1.1. With Eval = 100 and bss × bst = 2, the first gives 50 and the second gives
	/// ceil(110 / 2.1435) = 52.
	/// </summary>
	internal int GetXp( int Level )
	{	if (btr == n.C) return Mathf.CeilToInt(CDictionary.Eval(XpFormula,Level) / (bss * bst));
		return Mathf.CeilToInt(CDictionary.Eval(XpFormula,Level) * 1.1f / Mathf.Pow(bss * bst,1.1f));
	}
	
	
	internal void AddScale( B.i Att, string Base, I.F Scale, CGameDb Db )
	{	// If it's defaults, replace.
		// This compares references. It is true only while the attribute is still the object stored
		// in Db.Attributes[2, Att]. The scaling below is then applied to a freshly parsed tree
		// instead of to that stored object.
		if (bud[(int)Att] == Db.Attributes[2,(int)Att]) {
			// A default that does not mention Base has nothing to scale.
			if (!bud[(int)Att].ContainVariable(Base)) return;
			// The replacement comes from the "MobAttributes" section, then "BaseAttributes", then
			// the class default, whichever yields a tree first.
			bud[(int)Att] = I.EvalTree( Db.BaseSysIni.GetString("MobAttributes", CClassDesc.GetName(Att), null) );
			if (bud[(int)Att] == null) { bud[(int)Att] = I.EvalTree( Db.BaseSysIni.GetString("BaseAttributes", CClassDesc.GetName(Att), null) );
				if (bud[(int)Att] == null) bud[(int)Att] = CClassDesc.GetAttributeDefault(Att);
			}
		}
		AddScale( ref bud[(int)Att], Base, Scale);
	}

	/// <summary>
	/// Walks the formula tree. For I.e.B nodes it recurses into both children A and a. For I.e.b
	/// nodes it recurses into each entry of A. Any other node that contains Base is replaced in
	/// place by a new I.l node whose A is the old node and whose a is Scale.
	/// </summary>
	internal void AddScale( ref I.F Att, string Base, I.F Scale )
	{	if (Att.GetType() == I.e.B) {
			I.I _ = Att as I.I; AddScale( ref _.A, Base, Scale ); AddScale( ref _.a, Base, Scale );
		}
		else if (Att.GetType() == I.e.b) { I.N _ = Att as I.N;
			for (int i=0; i<_.A.Length; i++) AddScale( ref _.A[i], Base, Scale );
		}
		else if (Att.ContainVariable(Base)) {
			I.I _ = new I.l();
			_.A = Att; _.a = Scale;
			Att = _;
		}
	}

}
