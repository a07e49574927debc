/*
 * Loads every static game description (projectiles, abilities, mobs, enchantments, weapons, keys,
 * generic items, gear, consumables, talent parts, classes, races and characters) from ini files
 * and Unity Resources, then answers lookups by name. The constructor does the whole load, and its
 * order matters: projectiles exist before abilities resolve "ProjType", abilities are all built
 * before a second pass sets their effects, and abilities exist before mobs, weapons and projectile
 * links look them up. Classes and races are loaded before the characters that reference them.
 * BaseSysIni supplies formulas and defaults during the load and is dropped at its end. Lookups
 * scan linearly, so the first entry with a matching name wins, and most return a fallback entry
 * rather than null when nothing matches.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using UnityEngine;
using XyEngine;

class CGameDb
{
	internal static string[] AchievementNames = {
		"1stBlood", "Level2", "Level3", "Level4", "Level5", "Level6", "Level7", "Level8", "Level9", "Level10",
			"Level11", "Level12", "Level13", "Level14", "Level15", "Level16", "Level17", "Level18", "Level19", "Level20",
			"Finished","Balanced","Specialized","Coward","Brave","NoElitePause","NoBossPause","PlanCameTogether",
			"LegendaryBoot","TotalDamage01","TotalDamage02","TotalDamage03","TotalStep01","TotalStep02","TotalStep03",
			"MaxDamagingHit01","MaxDamagingHit02","MaxDamagingHit03","TotalKill01","TotalKill02","TotalKill03","TheresNoTry",
			"Thorough","FakeWall" };

	internal static string[] StatNames = new string[] // Stats for online achievements.
	{
		"TotalDamage","NbStep","NbKill","MaxDamagingHit","StatsVersion"
	};

	/// <summary>
	/// One slot per entry of StatNames, so both arrays must keep the same length (five).
	/// </summary>
	internal static CAchievements.U[] StatAchievements = new CAchievements.U[5];
	
	// 	Physical, Nature, Arcane, Fire, Frost, Shadow, Holy, Fall, Weapon, 
	internal static string[] DamageTypeNames = new string[] { // MUST match B.j
		"Physical", 
		"Nature", 
		"Arcane", 
		"Fire", 
		"Frost", 
		"Shadow", 
		"Holy", 
		"Fall", 
		"Weapon", 
	};

	/// <summary>
	/// Indexed by hit result value; the constructor asserts 16 entries so it lines up with
	/// CTalentDesc.AttackResultNames, and null entries have no display name.
	/// </summary>
	internal static string[] HitResultNames = new string[] { 
		null,
		"Miss",
		"Miss",
		"Parried",
		"Blocked",
		"Hit",
		"Hit",
		"Hit",
		null,
		null,
		null,
		null,
		"Dot",
		"DotEnd",
		"Hit",
		"Hit",
	};

	/// <summary>
	/// Reads one formula from the [kind, attribute] table built in the constructor; a missing entry
	/// returns the shared CInterpreter.axf instance instead of null, so that instance must exist
	/// before the first call.
	/// </summary>
	internal CInterpreter.F GetAttribute(B.i Att, B.J Kind = B.J.A)
	{
		CInterpreter.F F = Attributes[ (int)Kind, (int)Att];
		return F == null? CInterpreter.axf : F;
	}

	/// <summary>
	/// Linear match against the first nine DamageTypeNames, where the array position is the enum
	/// value: "Fire" sits at index 3 and returns (B.j)3. An unknown name logs a warning with the
	/// context and returns B.j.A.
	/// </summary>
	internal static B.j GetDamage(string Type, string Context = "\0\0")
	{
		for (int i = 0; i < 9; i++)
		{
			if (DamageTypeNames[i] == Type) return (B.j)i;
		}

		Debug.LogWarning(CToo.AddContext( "Can't find Damage Type '" + Type + "'", Context));
		return B.j.A;
	}

	/// <summary>
	/// Mob descriptions in Mobs.ini section order; GetMob searches this array.
	/// </summary>
	internal CMobDesc[] aqz;
	internal CAbilityDesc[] Abilities;
	internal CClassDesc[] Classes;
	internal CRaceDesc[] Races;
	internal CEnchantmentDesc[] Enchantments;
	internal CTalentDesc[] TalentParts;
	/// <summary>
	/// Item tables indexed by (int)CItemDesc.Z: slot 0 generics, 1 weapons, 2 gear, 3 consumables,
	/// 4 keys, 5 projectiles, and 6 a single built-in entry. GetItem relies on this layout.
	/// </summary>
	internal CItemDesc[][] arf;
	internal UnityEngine.Object[] FieldEffects;
	internal GameObject SelectedMarker;
	internal GameObject UnderMouseMarker;
	/// <summary>
	/// Filled from Ini/Characters.ini, while the user list below is filled from Characters.ini and
	/// rewritten by SaveUserCharacter.
	/// </summary>
	internal CChainList EditorCharacters; // Ed Characters
	internal CChainList ark; // User Made Ones
	/// <summary>
	/// Set elsewhere; SaveUserCharacter writes the file only while this is true and clears it
	/// first.
	/// </summary>
	internal bool UserCharactersDirty;

	internal	CInterpreter.F BaseDps;	// Base DPS
	internal	CInterpreter.F BaseAtt;	// Base ATT
	internal	CInterpreter.F PowerGearX;	// Power decrease of equivalent gear
	internal	CInterpreter.F NbMobGroupPerLvl;	// Nb Monster gained per Hero level
	internal	CInterpreter.F XpToNextLevel;	// XP to next Level
	internal	CInterpreter.F MobXp;	// Mob XP
	/// <summary>
	/// Three rows of 32 attribute formulas: row 0 from BaseAttributes, row 1 from FinalAttributes
	/// and row 2 from MobAttributes.
	/// </summary>
	internal	CInterpreter.F[,] Attributes;
	internal float MaxWeightX;
	internal CTooIni BaseSysIni;

	internal CGameDb()
	{
		// Created first so GetAttribute, which the attribute loop below already calls, never hands
		// out null.
		CInterpreter.axf = new CInterpreter.F();

		// Seven slots, one per CItemDesc.Z value. Slot 6 is the only one filled here, with a
		// single "TR" entry; the others are filled by the file loads further down.
		arf = new CItemDesc[7][]; 
		arf[ 6] = new CItemDesc[1];
		CItemDesc d = arf[ 6][ 0] = new CItemDesc();
		d.axt = CItemDesc.Z.d;
		d.axu = "TR";
		d.ayb = 1f;

		// Allocates 61 dictionary slots without creating the dictionaries.
		CDictionary.A = new System.Collections.Generic.Dictionary<string, double>[61];
		CItemDesc.StaticInit();
		// These length checks catch static tables that fell out of step with their enums before
		// any data is loaded against them.
		CAssert.Check( CClassDesc.adc.Length == 74);
		CAssert.Check( CClassDesc.ade.Length == 37);
		CAssert.Check( CClassDesc.adf.Length == 74);
		CAssert.Check( CTalentDesc.AttackResultNames.Length == 16);
		CAssert.Check( HitResultNames.Length == 16);
		CMobDesc.DebugBasicMob = CGame.ajn.GetBool( "Dev", "MobCube");

		// Loaded once; CreateFieldEffectContent and GetFieldEffectContentIndex look up this array
		// by object name.
		FieldEffects = Resources.LoadAll( "Models/FieldEffect", typeof( GameObject));
		// Each marker is instantiated once, hidden, and kept across scene loads, so the same
		// instance can be reused.
		SelectedMarker = ( GameObject) UnityEngine.Object.Instantiate( Resources.Load( "Models/Selected", typeof( GameObject)));
		SelectedMarker.SetActive( false);
		UnityEngine.Object.DontDestroyOnLoad( SelectedMarker);
		UnderMouseMarker = ( GameObject) UnityEngine.Object.Instantiate( Resources.Load( "Models/UnderMouse", typeof( GameObject)));
		UnderMouseMarker.SetActive( false);
		UnityEngine.Object.DontDestroyOnLoad( UnderMouseMarker);

		BaseSysIni = new CTooIni( "Ini/BaseSys.ini", true);
		// Each formula string is parsed once into an expression tree, and the quoted default
		// applies when the Bases section lacks the key.
		BaseDps = CInterpreter.EvalTree( BaseSysIni.GetString( "Bases", "Dps", "(BaseHP + 10) / 20"));
		BaseAtt = CInterpreter.EvalTree( BaseSysIni.GetString( "Bases", "Att", "Lvl + 5"));
		PowerGearX = CInterpreter.EvalTree( BaseSysIni.GetString( "Bases", "PowerGearX", "1 + Lvl/20"));
		NbMobGroupPerLvl = CInterpreter.EvalTree( BaseSysIni.GetString( "Bases", "NbMobGroupPerLvl", "50"));
		XpToNextLevel = CInterpreter.EvalTree( BaseSysIni.GetString( "Bases", "XpToNextLevel", "Lvl * 1000"));
		MobXp = CInterpreter.EvalTree( BaseSysIni.GetString( "Bases", "MobXp", "XpToNextLevel / NbMobPerLevel"));
		MaxWeightX = BaseSysIni.GetFloat( "Bases", "MaxWeightX", 5f);
		Attributes = new CInterpreter.F[3,32];

		for (int i = 0; i < 32; i++)
		{
			B.i Head = (B.i)i;
			// FinalAttributes defaults to the expression "Base". BaseAttributes has no default, so
			// a missing key yields null and the class default is used instead.
			Attributes[1,i] = CInterpreter.EvalTree( BaseSysIni.GetString( "FinalAttributes", CClassDesc.GetName(Head), "Base"));
			Attributes[0,i] = CInterpreter.EvalTree( BaseSysIni.GetString( "BaseAttributes", CClassDesc.GetName(Head)));
			if( Attributes[0,i] == null) Attributes[0,i] = CClassDesc.GetAttributeDefault( Head);
			string s = BaseSysIni.GetString( "MobAttributes", CClassDesc.GetName(Head));
			Attributes[2,i] = CInterpreter.EvalTree( s);
			// A mob attribute absent from MobAttributes falls back to GetAttribute with the
			// default kind, which gives axf if that entry is also empty.
			if( Attributes[2,i] == null) Attributes[2,i] = GetAttribute(Head);
		}

		// Rescales the weights in afb so they sum to 100; for example {1, 3} gives S = 4 and Scale
		// = 25, so the weights become {25, 75}.
		float S = 0;
		for( int i = 0; i < CEnchantmentDesc.afb.Length; i++)
		{
			S += CEnchantmentDesc.afb[ i];
		}

		float Scale = 100f / S; // normalize to 100%
		for( int i = 0; i < CEnchantmentDesc.afb.Length; i++)
		{
			CEnchantmentDesc.afb[ i] *= Scale;
		}

		CEnchantmentDesc.afa = new CInterpreter.F[32];
		for ( int i = 0; i < CEnchantmentDesc.afa.Length; i++)
		{
			// One total-enchantment formula per attribute (32), defaulting to "Lvl".
			CEnchantmentDesc.afa[ i] = CInterpreter.EvalTree( BaseSysIni.GetString( "TotalEnchantment", CClassDesc.GetName((B.i)i), "Lvl"));
		}

		CEnchantmentDesc.a = new float[ 6];
		CEnchantmentDesc.afc = CInterpreter.EvalTree( BaseSysIni.GetString( "Bases", "EnchantmentX", "1"));
		for( int i = 0; i < CEnchantmentDesc.a.Length; i++)
		{
			// Default scale grows by 0.1 per quality step: index 0 gives 0.8 and index 5 gives
			// 1.3. The keys are the names in CItemDesc.a, so both arrays must stay aligned.
			CEnchantmentDesc.a[ i] = BaseSysIni.GetFloat( "EnchantmentQualityScale", CItemDesc.a[ i], 0.8f + ( i / 10f));	// match CItemDesc.a
		}

		int j = 0;
		CTooIni projfile = new CTooIni( "Ini/Projectiles.ini", true);
		// Sized to the section count and stored in arf[5] at once, so GetProjectile can find these
		// entries while abilities load below.
		CProjectileDesc[] projectiles = new CProjectileDesc[ projfile.GetNbSection()];
		arf[ 5] = projectiles;
		foreach( CTooIni.Section ToCatch in projfile.Sections)
		{
			projectiles[ j] = new CProjectileDesc();
			CProjectileDesc Projectile = projectiles[ j];
			// j++ passes the current index to Load and then advances it, so each projectile's
			// index equals its array position.
			Projectile.Load( ToCatch, j++, this, 0f, false);
			Projectile.Subtype = GetDamage( ToCatch.GetString( "DmgType", "Physical"), null);
			Projectile.bya = ToCatch.GetString( "DftDmg", "BaseDps");
			// With no "Explosion" key, the prefab name is axz followed by "Explosion".
			Projectile.ExplodePrefabName = ToCatch.GetString( "Explosion", Projectile.axz + "Explosion");
			Projectile.byb = ToCatch.GetFloat( "MaxDist", 100f);
			// Speed and Radius are floored at 0.01, so a zero or negative value in the file cannot
			// reach later code.
			Projectile.Speed = Mathf.Max( 0.01f, ToCatch.GetFloat(  "ProjSpd", 10f));
			Projectile.byd = ToCatch.GetBool( "UseGrav");
			Projectile.tracking = ToCatch.GetBool( "Homing");
			if( Projectile.tracking)
			{
				// Homing rate is raised to the 60th power; for example 0.99 becomes about 0.547.
				// Homing values are read only when "Homing" is set.
				Projectile.mix = Mathf.Pow( ToCatch.GetFloat( "HomeRate"), 60f);
				Projectile.RndSpread = ToCatch.GetFloat( "RandAng");
			}
			Projectile.Dissipate = ToCatch.GetFloat( "MaxTime", 10f);
			Projectile.Size = Mathf.Max( 0.01f, ToCatch.GetFloat( "Radius", 0.1f));
			Projectile.AoeRadius = ToCatch.GetFloat( "AoE");
			Projectile.Damage = ToCatch.GetFloat( "AoeDistX");
			Projectile.BonusDamage = ToCatch.GetFloat( "AoeDmgX", 1f);
		}

		// Three value tables of 18 rows by 2 columns each; 18 matches the MemberNames length
		// asserted below. m_History holds one ability per table.
		CAbilityDesc.m_Values = new float[ 3][,];
		for( int i = 0; i < CAbilityDesc.m_Values.Length; i++)
		{
			CAbilityDesc.m_Values[ i] = new float[ 18,2];
		}
		CAbilityDesc.m_History = new CAbilityDesc[ CAbilityDesc.m_Values.Length];

		j = 0;
		CTooIni abilityfile = new CTooIni( "Ini/Abilities.ini", true);
		Abilities = new CAbilityDesc[ abilityfile.GetNbSection()];
		foreach( CTooIni.Section ToCatch in abilityfile.Sections)
		{
			Abilities[ j] = new CAbilityDesc();
			CAbilityDesc Ability = Abilities[ j];
			// Records the array position as the ability's index before j advances.
			Ability.yt = j++;
			Ability.yv = ToCatch.Name;
			Ability.yw = ToCatch.GetString( "Ico", Ability.yv);
			Ability.yx = ToCatch.GetString( "State");
			Ability.yz = ToCatch.GetString( "Family", "");
			Ability.za = ToCatch.GetString( "CdFamily");
			string sDmg = ToCatch.GetString( "Dmg");
			string sGCD = ToCatch.GetString( "GCD");
			string sSpeed = ToCatch.GetString( "Speed", "1");
			string sDot = "";
			
			Ability.zd = CInterpreter.EvalTree(sSpeed);

			// A GCD of "Speed" reuses the speed formula object. Any other text, including a
			// missing key, is parsed as its own formula.
			if(sGCD == "Speed")Ability.zf = Ability.zd;
			else Ability.zf = CInterpreter.EvalTree(sGCD);

			// With no "CD" key, the cooldown is parsed from the GCD text.
			Ability.ze = CInterpreter.EvalTree( ToCatch.GetString( "CD", sGCD));
			Ability.zc = CInterpreter.EvalTree( sDmg);
			Ability.yo = ToCatch.GetFloat( "DmgRand", 0.2f);
			Ability.ym = ToCatch.GetFloat( "MaxRange");
			// MinRange is capped at MaxRange, so the minimum never exceeds the maximum.
			Ability.yl = Mathf.Min( ToCatch.GetFloat( "MinRange"), Ability.ym);
			Ability.yn = ToCatch.GetFloat( "Charge");
			Ability.yq = ToCatch.GetFloat( "ProjSpd", -1f);
			// Passing true lets an ability without "ProjType" get null instead of the first
			// projectile.
			Ability.zb = GetProjectile( ToCatch.GetString( "ProjType"), true);
			Ability.yr = ToCatch.GetFloat( "AoE");
			// Stores half the cone angle in radians: the default of 360° gives π, and 90° gives
			// π/4.
			Ability.d = Mathf.Deg2Rad * ToCatch.GetFloat( "AoEang", 360f) * 0.5f;
			Ability.yy = ToCatch.GetString( "Fx");
			Ability.f = ToCatch.GetFloat( "FxTime");
			Ability.e = ToCatch.GetFloat( "FxHeight");
			Ability.zu = ToCatch.GetBool( "FxWorld");
			Ability.zv = ToCatch.GetBool( "FxLoop");
			Ability.zg = CInterpreter.EvalTree( ToCatch.GetString( "Mana"));
			Ability.m_Threat = CInterpreter.EvalTree( ToCatch.GetString( "ThreatX", Ability.m_Friendly ? "0.5" : "1.0"));
			Ability.m_CastMode = CAbilityDesc.GetCastMode( ToCatch.GetString( "CastMode"));
			
			// FxCloser defaults to 0 for projectile abilities and for abilities with flag r.f, and
			// to 0.75 otherwise.
			Ability.F = ToCatch.GetFloat( "FxCloser", Ability.zb != null || Ability.Is(CAbilityDesc.r.f)? 0f : 0.75f);
			
			// AiHp% defaults to 0.6 for damaging abilities with flag r.G, to 1 for non-damaging
			// ones with that flag, and to 0 without it.
			float df = Ability.Is(CAbilityDesc.r.G)? ( Ability.IsDamaging()? 0.6f : 1f) : 0f;
			Ability.G = ToCatch.GetFloat( "AiHp%", df);

			// FxOrigin is matched against FxLinkNames, with a default index of 1 for projectile
			// abilities and 0 otherwise.
			Ability.m_FxLink = (CAbilityDesc.FxLink)CToo.GetIndex( ToCatch.GetString( "FxOrigin"), CAbilityDesc.FxLinkNames, "FxWorld", Ability.m_Name,
				(Ability.zb != null)? 1 : 0);

			string Cond = ToCatch.GetString( "WeaponKd");
			if( Cond != null)
			{
				// The WeaponKd value is first looked up as a key in BaseSysIni's WeaponRequirement
				// section, and the raw text is used when no mapping exists.
				CClassDesc.SetWeaponRequirement( BaseSysIni.GetString( "WeaponRequirement", Cond, Cond), ref Ability.m_Weapons, "Ability " + Ability.m_Name);
			}

			Ability.E = ToCatch.GetFloat( "TickSpd");
			// A negative TickSpd sets zs, and any non-zero TickSpd loads the periodic damage
			// fields. sDot stays "" when TickSpd is zero, so zh stays null.
			Ability.zs = Ability.E < 0f;
			if( !CMath.IsZero( Ability.E))
			{
				sDot = ToCatch.GetString( "DotDmg");
				Ability.zh = CInterpreter.EvalTree( sDot);
				Ability.zi = CInterpreter.EvalTree( ToCatch.GetString( "DotDmEnd"));
				Ability.zk = CInterpreter.EvalTree( ToCatch.GetString( "NbTick", "1"));
				// DotStack is floored at 1.
				Ability.ys = Mathf.Max( 1, ToCatch.GetInt( "DotStack", 1));
			}

				// The next three flags come from the raw formula text: zp when the speed mentions
				// "WpSpeed", and zo when speed, damage or periodic damage mentions "Wp". zw holds
				// only when neither "Wp" nor "AP" appears.
				Ability.zp = sSpeed.IndexOf("WpSpeed") >= 0;
				Ability.zo = (  Ability.zp || (Ability.zc != null && sDmg.IndexOf( "Wp") >= 0) || (Ability.zh != null && sDot.IndexOf( "Wp") >= 0)) ;
				Ability.zw = !Ability.zo && !(Ability.zc != null && sDmg.IndexOf( "AP") >= 0) && !(Ability.zh != null && sDot.IndexOf( "AP") >= 0);
				float ThreatFrac = 0.5f;
				// Without a "DmgType" key, weapon-based abilities default to "Weapon" (index 8)
				// and all others to "Physical" (index 0).
				Ability.zl = GetDamage( ToCatch.GetString( "DmgType", CGameDb.DamageTypeNames[ Ability.zo? 8 : 0]), null);
				if( !Ability.zs)
				{
					if( Ability.zw)
					{
						// Default hit-time ratio: 0.5 in general, 0 when zs is set, and for zw
						// abilities max(speed − 0.35, speed × 0.5) / speed. For example, speed 2
						// gives 1.65 / 2 = 0.825, and speed 0.5 gives 0.25 / 0.5 = 0.5.
						float MaxHRt = (float)Ability.zd.GetValue();
						if( MaxHRt > 0)
						{
							ThreatFrac = Mathf.Max( MaxHRt - 0.35f, MaxHRt * 0.5f) / MaxHRt;
						}
					}
				}
				else
				{
					ThreatFrac = 0;
				}
			Ability.yp = ToCatch.GetFloat( "HitTimeR", ThreatFrac);

			// AoeSTD defaults to true unless the ability is weapon-based.
			Ability.zr = ToCatch.GetBool( "AoeSTD", !Ability.zo);
			Ability.aaa = CAbilityDesc.GetCriticalMode( ToCatch.GetString( "CritMode"), null);
			// zq is true for non-ranged abilities whose formulas use weapon values or "AP".
			Ability.zq = !Ability.IsRanged() && (Ability.zo || (Ability.zc != null && sDmg.IndexOf( "AP") >= 0) || (Ability.zh != null && sDot.IndexOf( "AP") >= 0));
		}

		// Each per-effect table must have one entry for each of the 33 effects.
		CAssert.Check( CAbilityDesc.EffectNames.Length == 33, "Forgot to Give Name to new effect?");
		CAssert.Check( CAbilityDesc.EffectNeedTarget.Length == 33, "Forgot to tell if new effect needs target?");
		CAssert.Check( CAbilityDesc.EffectUseMembers.Length == 33, "Forgot to tell if new effect uses Ability Members ?");
		CAssert.Check( CAbilityDesc.EffectTwoDigits.Length == 33, "Forgot to tell if new effect is float ?");
		CAssert.Check( CAbilityDesc.EffectShowDelta.Length == 33, "Forgot to tell if for new effect ZeroIs100percent ?");
		CAssert.Check( CAbilityDesc.MemberNames.Length == 18, "Forgot to Give Name to new effect's ability member?");

		// The second pass runs after every ability exists, so SetEffect and the target lists built
		// below can refer to other abilities. It walks the sections in the same order, so
		// Abilities[j] matches its section.
		j = 0;
		foreach( CTooIni.Section ToCatch in abilityfile.Sections)
		{
			CAbilityDesc Ability = Abilities[ j++];

			Ability.SetEffect( ToCatch.GetString( "Effect"),this);

			for(int i = 0; i < Ability.aaf.Length; i++)
			{
				string key = "EffectX";
				// The suffix letter starts at 'b' for the second effect: index 0 reads "EffectX",
				// index 1 "EffectXb", index 2 "EffectXc".
				if(i > 0)key += (char)(97 + i);
				Ability.aaf[ i].aau = CInterpreter.EvalTree( ToCatch.GetString(key));
				// Without an "EffectX" key, "Effect+" with the same suffix is tried and aav is
				// set. If neither key exists, the effect copies effect 0's value and aav.
				if( Ability.aaf[ i].aau == null)
				{
					key = "Effect+";
					if(i > 0)key += (char)(97 + i);
					Ability.aaf[ i].aav = true;
					Ability.aaf[ i].aau = CInterpreter.EvalTree( ToCatch.GetString(key));
					if( Ability.aaf[ i].aau == null)
					{
						Ability.aaf[ i].aav = Ability.aaf[ 0].aav;
						Ability.aaf[ i].aau = Ability.aaf[ 0].aau;
					}
				}

				// Phase is 4 when m_OnBeingHit is set and 0 otherwise. The negate default comes
				// from the TargetFriendly flag and may be overridden by EffectTf below.
				Ability.m_Effects[ i].m_Phase = (CTalentDesc.v)(Ability.m_OnBeingHit? 4 : 0);
				Ability.m_Effects[ i].m_Friendly = Ability.m_Friendly;
				Ability.m_Effects[ i].m_Negate = Ability.Is(CAbilityDesc.CastFlags.TargetFriendly);
			}

			string values = ToCatch.GetString( "EffectOn");		
			if(values != null)
			{
				// Space-separated tokens, one per effect in order, where "." leaves that effect
				// unchanged; tokens beyond the number of effects log an error and stop the loop.
				string[] tokens = CToo.GetToken(values,' ');
				for( int i = 0; i < tokens.Length; i++)
				{
					if(i >= Ability.aaf.Length)
					{
						Debug.LogError(string.Format( "Too much EffectOH speficied ({0}, for only {1} Effect defined, for Ability {2})", tokens.Length, Ability.aaf.Length, Ability.yv));
						break;
					}
					if(tokens[ i] != ".") Ability.aaf[ i].aaw = (CTalentDesc.v)CToo.GetIndex( tokens[i], CTalentDesc.PhaseNames, "Phase mode", Ability.yv, 0);
				}
			}
			values = ToCatch.GetString( "EffectFr");
			if(values != null)
			{
				string[] tokens = CToo.GetToken(values,' ');
				for( int i = 0; i < tokens.Length; i++)
				{
					if(i >= Ability.aaf.Length)
					{
						Debug.LogError(string.Format( "Too much EffectFr speficied ({0}, for only {1} Effect defined, for Ability {2})", tokens.Length, Ability.aaf.Length, Ability.yv));
						break;
					}
					// Any token other than "0" means true, so ". 0" leaves effect 0 alone and sets
					// effect 1 to false.
					if(tokens[ i] != ".") Ability.aaf[ i].a = (tokens[ i] !=  "0"); 
				}
			}

			values = ToCatch.GetString( "EffectTf");
			if(values != null)
			{
				string[] tokens = CToo.GetToken(values,' ');
				for( int i = 0; i < tokens.Length; i++)
				{
					if(i >= Ability.aaf.Length)
					{
						Debug.LogError(string.Format( "Too much EffectTf speficied ({0}, for only {1} Effect defined, for Ability {2})", tokens.Length, Ability.aaf.Length, Ability.yv));
						break;
					}
					if(tokens[ i] != ".") Ability.m_Effects[ i].m_Negate = (tokens[ i] !=  "0"); 
				}
			}

			string v = ToCatch.GetString( "Apply");
			if( v != null)
			{
				// Comma-separated targets; each entry becomes an AbilityTarget that receives this
				// database and the ability name.
				var tt = CToo.GetToken( v, ',');
				Ability.m_OnHit = new CAbilityDesc.AbilityTarget[ tt.Length];
				for( int i = 0; i < tt.Length; i++)
				{
					Ability.m_OnHit[ i] = new CAbilityDesc.AbilityTarget( tt[ i], this, Ability.m_Name);
				}
			}

			v = ToCatch.GetString( "ChainHit");
			if( v != null)
			{
				var tt = CToo.GetToken( v, ',');
				Ability.m_OnHitTaken = new CAbilityDesc.AbilityTarget[ tt.Length];
				for( int i = 0; i < tt.Length; i++)
				{
					Ability.m_OnHitTaken[ i] = new CAbilityDesc.AbilityTarget( tt[ i], this, Ability.m_Name);
				}
			}
			
			v = ToCatch.GetString( "ApplyEnd");
			if( v != null)
			{
				var tt = CToo.GetToken( v, ',');
				Ability.m_OnEnd = new CAbilityDesc.AbilityTarget[ tt.Length];
				for( int i = 0; i < tt.Length; i++)
				{
					Ability.m_OnEnd[ i] = new CAbilityDesc.AbilityTarget( tt[ i], this, Ability.m_Name);
				}
			}
		}

		CMobDesc.bsj = new Texture2D[10];
		for( int i = 0; i < 10; i++)
		{
			// One dying texture per name in CMobDesc.a (10). Without an ini entry the name is
			// "Dying" plus the base name, and a warning is logged only when the ini named a
			// texture that failed to load.
			string s = BaseSysIni.GetString( "Dying", CMobDesc.a[ i]);
			bool HaveSpecific = s != null;
			if( s == null) s = "Dying" + CMobDesc.a[ i];
			CMobDesc.bsj[ i] = ( Texture2D)Resources.Load( "Materials/" + s, typeof( Texture2D));
			if( HaveSpecific && CMobDesc.bsj[ i] == null) Debug.LogWarning( "Can't find Dying Texture " + s);
		}

		CMobDesc.bsk = new Material[ 10];
		for( int i = 0; i < 10; i++)
		{
			string s = BaseSysIni.GetString( "DeathPsMat", CMobDesc.a[ i]);
			bool HaveSpecific = s != null;
			// Same rule as for the textures: default name "PS-Death." plus the base name, with a
			// warning only for explicitly named materials.
			if( s == null) s = "PS-Death." + CMobDesc.a[ i];
			CMobDesc.bsk[ i] = ( Material)Resources.Load( "Materials/" + s, typeof( Material));
			if( HaveSpecific && CMobDesc.bsk[ i] == null) Debug.LogWarning( "Can't find Death PS Material " + s);
		}

		int Boss = 0, Elite = 0;
		j = 0;
		CTooIni mobfile = new CTooIni( "Ini/Mobs.ini", true);
		aqz = new CMobDesc[ mobfile.GetNbSection()];
		foreach( CTooIni.Section ToCatch in mobfile.Sections)
		{
			aqz[ j] = new CMobDesc();
			CMobDesc Mob = aqz[ j];
			Mob.bsl = ToCatch.Name;
			// Stores the array position as the mob's index before j advances.
			Mob.bsp = j++;
			Mob.Model = ToCatch.GetString("Model",Mob.bsl);
			// OldName lets GetMob also find this mob by a second name.
			Mob.bsm = ToCatch.GetString("OldName", "");
			Mob.IconName = ToCatch.GetString("Ico", Mob.Model);
			Mob.bso = ToCatch.GetString( "Skin");
			Mob.btq = CMobDesc.GetFamily( ToCatch.GetString( "Family", "Humanoid"), null);
			Mob.btr = CMobDesc.GetGenus( ToCatch.GetString( "Genus"), null);
			// SoundLvl defaults to the numeric value of the mob's family.
			Mob.buf = ToCatch.GetFloat( "SoundLvl", (int)Mob.btq);
			Mob.bsq = ToCatch.GetInt( "Lvl", 1);
			Mob.bsr = ToCatch.GetInt( "MaxLvl", 5);
			Mob.bsv = ToCatch.GetFloat( "TopSpeed", 6f);
			Mob.bsw = ToCatch.GetFloat( "RoamSpd", 1f);
			// Both crit values are divided by 100, so "Crit+%" = 5 becomes 0.05.
			Mob.bsx = ToCatch.GetFloat( "Crit+%", 5f) * 0.01f;
			Mob.bsy = ToCatch.GetFloat( "Crit+Dmg", 0.5f) * 0.01f;
			// Clamped to 1–3; these two values drive the HP scale further down.
			Mob.bss = Mathf.Clamp( ToCatch.GetInt( "MaxPerW", 2), 1, 3);
			Mob.bst = Mathf.Clamp( ToCatch.GetInt( "MaxPerD", 2), 1, 3);
			Mob.btu = ToCatch.GetBool( "Fly");
			Mob.bts = ToCatch.GetBool( "Sloping", CMobDesc.FamilyFlags[ ( int) Mob.btq]);
			Mob.XpFormula = CInterpreter.EvalTree( ToCatch.GetString( "XP", "BaseXP"));
			Mob.bta = ToCatch.GetFloat( "FleeHP", 0);
			Mob.bsu = ToCatch.GetInt( "AggroDst", 2);
			// Stores the cosine of the aggro angle, so the default 60° is kept as 0.5.
			Mob.btb = Mathf.Cos( ToCatch.GetFloat( "AggroAng", 60) * Mathf.Deg2Rad);
			Mob.AnimListName = ToCatch.GetString( "Anim", Mob.Model);
			Mob.AnimListOverrideName = ToCatch.GetString( "RootAnim");
			Mob.FxName = ToCatch.GetString( "SpawnFx", "MobSpawn");
			Mob.btc = ToCatch.GetFloat( "FxHeight", 0.5f);
			Mob.btx = ToCatch.GetBool( "AwayWall");
			Mob.bty = ToCatch.GetBool( "CanKill", true);
			// Genus n.C defaults to keeping aggro, and genus n.C or n.a defaults to NoStun. The
			// same two values are counted as Bosses and Elites in the log line.
			Mob.btz = ToCatch.GetBool( "LoseAggr", Mob.btr != CMobDesc.n.C);
			Mob.bua = ToCatch.GetBool( "NoStun", Mob.btr == CMobDesc.n.C || Mob.btr == CMobDesc.n.a);
			Mob.F = ToCatch.GetBool( "SaveMana");
			Mob.f = ToCatch.GetBool( "Female");
			Mob.btd = ToCatch.GetFloat( "RoamStep", 4f);
			Mob.bte = ToCatch.GetFloat( "RunStep", Mob.btd);
			Mob.E = CMobDesc.a[ ( int)Mob.btq];
			// The name from CMobDesc.a gets "Female" appended for female mobs.
			if( Mob.f) Mob.E += "Female";

			if(Mob.btr == CMobDesc.n.C) Boss++;
			else if(Mob.btr == CMobDesc.n.a) Elite++;

			string Ability = ToCatch.GetString( "Ability");
			Mob.bub = B.m.a;
			if( Ability != null)
			{
				bool First = true;
				// Each comma entry reads "Name [count [delay [cooldown]]]", for example "Bite 2
				// 1.5 10". Count defaults to 1 and is clamped to 0–4, and cooldown defaults to −1.
				string[] tokens = Ability.Split(',');
				
				Mob.bug = new CMobDesc.MobAbility[tokens.Length];
				for( int i = 0; i < tokens.Length; i++)
				{
					string[] szParams = tokens[ i].Trim().Split(' ');
					// GetAbility is called with ReturnNull false, so an unknown name logs an error
					// and uses the first ability.
					CAbilityDesc ability = GetAbility(szParams[ 0], null, false, true);
					Mob.bug[ i].A = ability;
					Mob.bug[ i].buh = 1;
					Mob.bug[ i].a = -1;
					if( szParams.Length > 1)
					{
						// A failed parse still writes 0 through the out argument, because TryParse
						// sets it either way.
						if( !int.TryParse(szParams[ 1], out Mob.bug[i].buh))
						{
							Debug.LogWarning( "Incorrect Attack Number '" + szParams[ 1] + "' for Ability '"+ ability.yv + "' for Mob '" + Mob.bsl + "'");
						}
						else
						{
							Mob.bug[ i].buh = Mathf.Clamp( Mob.bug[ i].buh, 0, 4);
						}
						if( szParams.Length > 2 && !float.TryParse( szParams[ 2], NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out Mob.bug[ i].bui))
						{
							Debug.LogWarning( "Incorrect Delay Number '" + szParams[ 2] + "' for Ability '" + ability.yv + "' for Mob '" + Mob.bsl + "'");
						}
						if( szParams.Length > 3 && !float.TryParse( szParams[ 3], NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out Mob.bug[ i].a))
						{
							Debug.LogWarning( "Incorrect Cooldown Number '" + szParams[ 3] + "' for Ability '" + ability.yv + "' for Mob '" + Mob.bsl + "'");
						}
					}

					// A mob counts as using mana if any of its abilities needs mana. This flag
					// sets the mana attribute's default below.
					if(ability.NeedMana())Mob.btv = true;
					if( !ability.m_Friendly)
					{
						if( !First)
						{
							if( ability.IsRanged())
							{
								if( Mob.bub == B.m.a) Mob.bub = B.m.B;
							}
							else if( Mob.bub == B.m.a)
							{
								Mob.bub = B.m.B;
							}
						}
						else
						{
							// The first non-friendly ability sets the mode from its range (B.m.B
							// if ranged, B.m.a otherwise). Later non-friendly abilities switch a
							// B.m.a mode to B.m.B.
							Mob.bub = ability.IsRanged()? B.m.B : B.m.a;
							First = false;
						}
					}
				}
			}

			string sAttResist = ToCatch.GetString( "ResAll", "5");
			Mob.bud = new CInterpreter.F[32];
			for( int i = 0; i < 32; i++)
			{
				// Attributes 17 through 24 default to the "ResAll" text, which itself defaults to
				// "5". Mana, HP, AP and SP get the mob formulas, and mana is "0" for mobs with no
				// mana ability.
				string Default = i >= 17 && i <= 24 ? sAttResist : null;
				switch( ( B.i)i)
				{
					case B.i.e :
						if( !Mob.btv) Default = "0";
						else Default = "MobMana";
						break;
					case B.i.c : Default = "MobHP"; break;
					case B.i.G : Default = "MobAP"; break;
					case B.i.H : Default = "MobSP"; break;
				}

				CInterpreter.F Formula = Mob.bud[ i] = CInterpreter.EvalTree( ToCatch.GetString( CClassDesc.GetName(( B.i)i), Default));
				// A missing or unparsable formula falls back to the mob row of the attribute
				// table.
				if( Formula == null) Mob.bud[ i] = GetAttribute( (B.i)i, B.J.B);
			}

			
				// Compute HP Scale based on nb player in Dungeon
				// Normal Dps/Att is per 4 players, if 1, need make it 4 times work, i.e. 4 times more HP
				float scale = 4f/(Mob.bss * Mob.bst);
				// Examples: with MaxPerW = 2 and MaxPerD = 2 the scale is 4 / 4 = 1 and nothing
				// changes; 1 × 1 gives 4, 1 × 2 gives 2, and 3 × 3 gives about 0.444.
				if(!CMath.Same( scale, 1f))
				{
					CInterpreter.F f = new CInterpreter.f( scale);
					Mob.AddScale( B.i.c, "MobHP", f, this);
					Mob.AddScale( B.i.e, "MobMana", f, this);
					Mob.AddScale( B.i.G, "MobAP", f, this);
					Mob.AddScale( B.i.H, "MobSP", f, this);
				}
			
		}
		Debug.Log( string.Format( "Got {0} Mobs, including {1} Bosses & {2} Elites",aqz.Length, Boss, Elite));

		j = 0;
		CTooIni enchantfile = new CTooIni( "Ini/Enchantments.ini", true);
		// Five extra slots come first: "Random" and "RandomT1" to "RandomT4". File enchantments
		// therefore start at index 5, and GetEnchantment's fallback is the "Random" entry.
		Enchantments = new CEnchantmentDesc[ enchantfile.GetNbSection() + 5];

		// RANDOM ENCHANTMENT
		Enchantments[ j] = new CEnchantmentDesc();
		Enchantments[ j].afh = "Random";
		j++;
		for(int tier = 1; tier <= 4; tier++)
		{
			Enchantments[ j] = new CEnchantmentDesc();
			Enchantments[ j].afh = "RandomT" + tier;
			j++;
		}
		// RANDOM ENCHANTMENT

		foreach( CTooIni.Section ToCatch in enchantfile.Sections)
		{
			Enchantments[ j] = new CEnchantmentDesc();
			CEnchantmentDesc Enchantment = Enchantments[ j];
			Enchantment.Load( ToCatch, j++, this);
		}

		j = 0;
		CTooIni weaponfile = new CTooIni( "Ini/Weapons.ini", true);
		CWeaponDesc[] weapons = new CWeaponDesc[ weaponfile.GetNbSection()];
		arf[ 1] = weapons;
		// Default two-hand scale, two thirds of the way from B[0] to B[4]; only weapons whose hand
		// is ce.b read "2hScale".
		float s2r = Mathf.Lerp( CWeaponDesc.B[ 0], CWeaponDesc.B[ 4], 0.667f);
		foreach( CTooIni.Section ToCatch in weaponfile.Sections)
		{
			weapons[ j] = new CWeaponDesc();
			CWeaponDesc Weapon = weapons[ j];
			Weapon.ckw = CWeaponDesc.GetKind( ToCatch.GetString( "Kind", "Sword"), null);
			Weapon.ckz = CWeaponDesc.GetHand( ToCatch.GetString( "Hand", "Main"), null);
			float VarWeight = CWeaponDesc.ckt[ (int)Weapon.ckw] * CWeaponDesc.cku[ (int)Weapon.ckz];
			// Rounds to the nearest 0.05, for example 1.23 → round(24.6) = 25 → 1.25.
			VarWeight = Mathf.Round(VarWeight * 20f) / 20f;
			Weapon.Load( ToCatch, j++, this, VarWeight, true);
			Weapon.ckx = ToCatch.GetBool( "Ranged");
			if( Weapon.ckx)
			{
				Weapon.D = ToCatch.GetFloat( "Range");
			}
			if( Weapon.ckz == CWeaponDesc.ce.b) Weapon.clf = ToCatch.GetFloat( "2hScale", s2r);
			Weapon.cla = GetDamage( ToCatch.GetString( "DmgType", "Physical"), null);
			Weapon.clb = ToCatch.GetFloat( "DmgRand", 0.25f);
			Weapon.clg = ToCatch.GetFloat( "DpsScale", 1f);
			Weapon.cld = ToCatch.GetFloat( "HitTimeRatio", 0.4f);
			Weapon.cle = ToCatch.GetFloat( "ProjSpd");
			Weapon.clh = GetProjectile( ToCatch.GetString( "ProjType"), true);
			Weapon.cky = ToCatch.GetBool( "OppThrow", CWeaponDesc.ckv[ (int)Weapon.ckw]);
			// Default speed is the kind's base times the average of the hand factor and 1, rounded
			// to 0.1.
			float defAtk = CWeaponDesc.b[ (int)Weapon.ckw] * ( CWeaponDesc.cku[ (int)Weapon.ckz] + 1f) * 0.5f;
			defAtk = Mathf.Round( defAtk * 10f) * 0.1f;
			Weapon.clc = Mathf.Max( 0.01f, ToCatch.GetFloat( "Speed", defAtk));
			// ayi is scaled by half the relative speed change: "Speed" at twice the default gives
			// × 1.5, and at half gives × 0.75.
			Weapon.ayi *= ( 1f + 0.5f * ( Weapon.clc / defAtk -  1f));
		}

		j = 0;
		CTooIni keyfile = new CTooIni( "Ini/Keys.ini", true);
		CKeyDesc[] keys = new CKeyDesc[ keyfile.GetNbSection()];
		arf[ 4] = keys;
		foreach( CTooIni.Section ToCatch in keyfile.Sections)
		{
			keys[ j] = new CKeyDesc();
			CKeyDesc Key = keys[ j];
			Key.Load( ToCatch, j++, this, 0f, true);
			Key.ayp = CKeyDesc.GetKind( ToCatch.GetString( "Kind", "Key"));
		}

		j = 0;
		CTooIni genericfile = new CTooIni( "Ini/Generic.ini", true);
		CItemDesc[] generics = new CItemDesc[ genericfile.GetNbSection()];
		arf[ 0] = generics;
		foreach( CTooIni.Section ToCatch in genericfile.Sections)
		{
			generics[ j] = new CItemDesc();
			CItemDesc Item = generics[ j];
			Item.Load( ToCatch, j++, this, 0f, true);
		}

		j = 0;
		// Projectile abilities are linked only now, after abilities exist. Passing the
		// projectile's axu as context labels the error, and null is returned for unknown names.
		foreach( CTooIni.Section ToCatch in projfile.Sections)
		{
			CProjectileDesc s = projectiles[ j++];
			string ability = ToCatch.GetString( "Ability");
			if( ability != null)
			{
				s.ayk = GetAbility( ability, s.axu, true, true);
			}
		}

		j = 0;
		CTooIni gearfile = new CTooIni( "Ini/Gear.ini", true);
		CGearDesc[] Equipement = new CGearDesc[ gearfile.GetNbSection()];
		arf[ 2] = Equipement;
		foreach( CTooIni.Section ToCatch in gearfile.Sections)
		{
			Equipement[ j] = new CGearDesc();
			CGearDesc Gear = Equipement[ j];
			Gear.ayn = CGearDesc.GetSlot( ToCatch.GetString( "Slot", ""));
			Gear.Kind = Gear.GetMyKind( ToCatch.GetString( "Kind"));
			Gear.Load( ToCatch, j++, this, CGearDesc.SlotArmorShare[ ( int)Gear.ayn] * CGearDesc.KindArmorPercent[ ( int)Gear.Kind] * 0.01f, true); // gear coef is 100 based...
		}

		j = 0;
		CTooIni consoFile = new CTooIni( "Ini/Consumable.ini", true);
		CConsumableDesc[] consumables = new CConsumableDesc[ consoFile.GetNbSection()];
		arf[3] = consumables;
		foreach( CTooIni.Section ToCatch in consoFile.Sections)
		{
			consumables[ j] = new CConsumableDesc();
			CConsumableDesc Conso = consumables[ j];
			Conso.Load( ToCatch, j++, this, 0f, true);
			Conso.aei = CConsumableDesc.GetKind( ToCatch.GetString( "Kind", "Other"), null);
		}

		j = 0;
		CTooIni talentfile = new CTooIni( "Ini/TalentParts.ini", true);
		TalentParts = new CTalentDesc[ talentfile.GetNbSection()];
		foreach( CTooIni.Section ToCatch in talentfile.Sections)
		{
			TalentParts[ j] = new CTalentDesc();
			CTalentDesc Talent = TalentParts[ j];
			Talent.Load( ToCatch, j++, this);
		}

		j = 0;
		CTooIni classfile = new CTooIni( "Ini/Classes.ini", true);
		Classes = new CClassDesc[ classfile.GetNbSection()];
		foreach( CTooIni.Section ToCatch in classfile.Sections)
		{
			Classes[ j] = new CClassDesc();
			CClassDesc Class = Classes[ j];
			Class.Load( ToCatch, j++, this);
		}

		j = 0;

		CTooIni racefile = new CTooIni( "Ini/Races.ini", true);
		Races = new CRaceDesc[ racefile.GetNbSection()];
		foreach( CTooIni.Section ToCatch in racefile.Sections)
		{
			// Races are stored at the section's Index rather than in file order, so each Index must
			// be unique and below the section count.
			j = ToCatch.Index;
			Races[ j] = new CRaceDesc();
			CRaceDesc Race = Races[ j];
			Race.Male = ToCatch.GetBool( "Male", true);
			Race.Female = ToCatch.GetBool( "Female", true);
			Race.C = true;
			Race.Load( ToCatch, j, this);
		}

		CTooIni charfile = new CTooIni( "Ini/Characters.ini", true);
		EditorCharacters = new CChainList();
		ark = new CChainList();

		// Pass 0 fills the editor list from Ini/Characters.ini. Pass 1 reads "Characters.ini" with
		// the second flag false, which is the file SaveUserCharacter writes, into the user list.
		// Both passes keep file order by appending after the previous element.
		for( int i = 0; i < 2; i++)
		{
			CCharacter lastElement = null;

			CChainList clist = i == 0? EditorCharacters : ark;

			foreach( CTooIni.Section ToCatch in charfile.Sections)
			{
				CCharacter Mec = new CCharacter();

				if(lastElement == null)clist.Add( Mec);
				else clist.AddAfter( Mec, lastElement);
				lastElement = Mec ;

				// The first four editor character names are also copied into CToon.chy.
				if(i == 0 && ToCatch.Index < 4)CToon.chy[ToCatch.Index] = ToCatch.Name;

				Mec.A = ToCatch.Name;
				// Race defaults to "Human" and Class to "Warrior", so classes and races must
				// already be loaded.
				Mec.acw = GetRace( ToCatch.GetString( "Race", "Human"), null);
				Mec.acy = ToCatch.GetBool( "Female");
				Mec.a = ToCatch.GetString( "Portrait", Mec.A);
				string PortRace = ToCatch.GetString( "PortRace");
				if( PortRace != null)
				{
					Mec.acx = GetRace( PortRace, null);
				}
				Mec.acz = GetClass( ToCatch.GetString( "Class", "Warrior"), null);
				Mec.B = ToCatch.GetString( "Voice");
				// Spec has no usable default; the literal placeholder name is passed to GetSpec
				// when the key is absent.
				Mec.ada = Mec.acz.GetSpec( ToCatch.GetString( "Spec", "<NeedSpecForCharacters.ini>"), true);
			}

			if(i == 0)charfile = new CTooIni("Characters.ini", false);
		}

		// The base-system ini is released here, so everything drawn from it must be read during
		// construction.
		BaseSysIni = null;

		int ill = 0;
		// Counts entries in all seven item slots, including the single built-in entry in slot 6.
		for( int i = 0; i < arf.Length; i++)
		{
			ill += arf[ i].Length; // count Item	
		}
		Debug.Log( string.Format( "Got {0} Abilities, {1} TalentParts, {2} Enchantments, {3} Items", Abilities.Length, TalentParts.Length, Enchantments.Length, ill));
	}

	/// <summary>
	/// First exact name match wins, and its icon is loaded on each successful lookup. An unknown
	/// name returns null only when ReturnNull is set and otherwise returns the first ability;
	/// Warning controls only the log.
	/// </summary>
	internal CAbilityDesc GetAbility( string Name, string Context = "\0\0", bool ReturnNull = false, bool Warning = true)
	{
		for( int i = 0; i < Abilities.Length; i++)
		{
			CAbilityDesc Ability = Abilities[ i];
			if( Ability.yv == Name)
			{
				Ability.LoadIcon();
				return Ability;
			}
		}

		if(Warning) Debug.LogError( CToo.AddContext( "Error: Can't find Ability '" + Name + "'", Context));
		return ReturnNull? null : Abilities[ 0];
	}

	internal	CTalentDesc GetTalentPart( string Name, string Context = "\0\0")
	{
		for( int i = 0; i < TalentParts.Length; i++)
		{
			if( TalentParts[ i]._talentDesc_text_ == Name)
			{
				return TalentParts[ i];
			}
		}

		// Unlike most lookups here, an unknown talent part returns null.
		Debug.LogError( CToo.AddContext( "Error: Can't find TalentPart '" + Name + "'", Context));
		return null;
	}

	internal	CMobDesc GetMob( string Name)
	{
		for( int i = 0; i < aqz.Length; i++)
		{
			// Matches either the section name or the OldName from Mobs.ini; an unknown name logs
			// an error and returns null.
			if( aqz[ i].bsl == Name || aqz[ i].bsm == Name)
			{
				return aqz[ i];
			}
		}

		Debug.LogError( "Error: Can't find Mob '" + Name + "'");
		return null;
	}

	internal	CClassDesc GetClass( string Name, string Context = "\0\0")
	{
		for( int i = 0; i < Classes.Length; i++)
		{
			if( Classes[ i].adg == Name)
			{
				return Classes[ i];
			}
		}

		Debug.LogError( CToo.AddContext( "Error: Can't find Class '" + Name + "'", Context));
		// An unknown class falls back to the first class loaded; GetRace below behaves the same
		// way.
		return Classes[ 0];
	}

	internal	CRaceDesc GetRace( string Name, string Context = "\0\0")
	{
		for( int i = 0; i < Races.Length; i++)
		{
			if( Races[ i].adg == Name)
			{
				return Races[ i];
			}
		}

		Debug.LogError( CToo.AddContext( "Error: Can't find Race '" + Name + "'", Context));
		return Races[ 0];
	}

	internal	CItemDesc GetItem( CItemDesc.Z Type, string Name, string Context = "\0\0", bool ReturnNull = false)
	{
		// The item type selects the arf slot, so the type must be one that has a filled slot. An
		// unknown name returns the first item of that slot unless ReturnNull is set, in which case
		// no error is logged.
		CItemDesc[] Sac = arf[ ( int)Type];
		for( int i = 0; i < Sac.Length; i++)
		{
			if( Sac[ i].axu == Name)
			{
				return Sac[ i];
			}
		}

		if(ReturnNull)return null;

		Debug.LogError( CToo.AddContext( "Error: Can't find " + CItemDesc.axp[ ( int)Type] + " '" + Name + "'", Context));
		return Sac[ 0];
	}

	internal	CWeaponDesc GetWeapon( string Name, bool ReturnNull = false)
	{
		// The cast yields null if the matching entry is not a CWeaponDesc.
		return GetItem( CItemDesc.Z.B, Name, null, ReturnNull) as CWeaponDesc;
	}

	internal CProjectileDesc GetProjectile( string Name, bool ReturnNull = false)
	{
		// A null name with ReturnNull returns before any search, which is how abilities and
		// weapons without "ProjType" get no projectile.
		if( Name == null && ReturnNull) return null;
		return GetItem( CItemDesc.Z.D, Name, null, ReturnNull) as CProjectileDesc;
	}

	internal CGearDesc GetGear( string Name)
	{
		return GetItem( CItemDesc.Z.b, Name, null, false) as CGearDesc;
	}

	internal	CEnchantmentDesc GetEnchantment( string Name)
	{
		// Null and "None" mean no enchantment; any other unknown name logs an error and returns
		// entry 0, the "Random" entry.
		if( Name == null || Name == "None") return null;
		for( int i = 0; i < Enchantments.Length; i++)
		{
			if( Enchantments[ i].afh == Name)
			{
				return Enchantments[ i];
			}
		}

		Debug.LogError( "Error: Can't find Enchantment '" + Name + "'");
		return Enchantments[ 0];
	}

	internal	GameObject CreateFieldEffectContent( string Name)
	{
		// The name in CLevel.bal returns null without an error; a matching name creates a new
		// instance each call.
		if( Name == CLevel.bal) return null;
		for( int i = 0; i < FieldEffects.Length; i++)
		{
			if( FieldEffects[ i].name == Name)
			{
				return ( GameObject)UnityEngine.Object.Instantiate( FieldEffects[ i]);
			}
		}

		Debug.LogError( "Error: Can't find FieldEffect Content'" + Name + "'");
		return null;
	}

	internal	int GetFieldEffectContentIndex( string Name)
	{
		// Returns −1 for the CLevel.bal name and for unknown names, but only the latter logs an
		// error.
		if( Name == CLevel.bal) return -1;
		for( int i = 0; i < FieldEffects.Length; i++)
		{
			if( FieldEffects[ i].name == Name)
			{
				return i;
			}
		}

		Debug.LogError( "Error: Can't find FieldEffect Content'" + Name + "'");
		return -1;
	}

	internal CCharacter GetCharacter( string Name, bool UserMade = false)
	{
		// Walks the chosen chain by each element's a link. A miss returns the first editor
		// character even when UserMade was requested.
		var T = UserMade? ark : EditorCharacters;
		CCharacter character = T.A as CCharacter;

		while( character != null)
		{
			if( character.A == Name) return character;
			character = ( CCharacter)(( CChainElement)character).a;
		}

		Debug.LogError( "Error: Can't find Character' " + Name + "'");
		return EditorCharacters.A as CCharacter;
	}

	internal void SaveUserCharacter()
	{
		if(UserCharactersDirty)
		{
			// The flag is cleared before writing, so a second call does nothing until something
			// marks the list dirty again.
			UserCharactersDirty = false;
			CStringBuilder SB = CGame.akg;
			SB.Length = 0;
			string nl = "\r\n";

			CCharacter Mec = ark.A as CCharacter;
			while(Mec != null)
			{
				if((( CChainElement)Mec).A != null) SB += nl + nl;
				SB +=  "[" + Mec.A + "]" + nl;
				// Keys equal to the loader's defaults (Race "Human", Female off, Portrait equal to
				// the name, no PortRace or Voice) are left out, so reloading the file rebuilds the
				// same values.
				if(Mec.acw.adg != "Human") SB +=  CToo.FillTab( "Race", 8) + "=\t" + Mec.acw.adg + nl;
				if(Mec.acy) SB +=  CToo.FillTab( "Female", 8) + "=\t1" + nl;
				if(Mec.a != Mec.A) SB +=  CToo.FillTab( "Portrait", 8) + "=\t" + Mec.a + nl;
				if(Mec.acx != null) SB +=  CToo.FillTab( "PortRace", 8) + "=\t" + Mec.acx.adg + nl;
				SB +=  CToo.FillTab( "Class", 8) + "=\t" + Mec.acz.adg + nl;
				SB +=  CToo.FillTab( "Spec", 8) + "=\t" + Mec.ada.Name + nl;
				if(Mec.B!=null) SB +=  CToo.FillTab( "Voice", 8) + "=\t" + Mec.B + nl;
				Mec = ( CCharacter)(( CChainElement)Mec).a;
			}

			// Writes "Characters.ini", the same name pass 1 of the constructor reads back into the
			// user list.
			var file = CTooFile.CreateText("Characters.ini",true);
			file.WriteString( SB.ToString());
			file.Close();
		}
	}
}
