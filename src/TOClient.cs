using UnityEngine;
using System;
using System.Diagnostics;
using Object=UnityEngine.Object;

class CPath : CChainElement
{
	internal string Name;
	internal CChainList bxe;
	internal bool Drawing;

	internal class Z : CLocation
	{
		internal int Inc;

		internal Z(int Lev,int Row,int Col,b.v Dir,int In)
		{
			Set(Lev,Row,Col,Dir,false);
			Inc = In;
		}

		internal string ToString(int Count)
		{
			string S = Count+" - "+base.ToString();

			if ( Inc > 0 ) S += " +"+Inc+CMenuSys.GetText(c.b.aL,0);
				else if ( Inc < 0 ) S += " ->"+(-Inc);

			return S;
		}
	}
	
	internal CPath(string Name)
	{
		this.Name = Name;
		bxe = new CChainList();
	}

	public override string ToString()
	{
		return Name;
	}
}

class CPerfTest
{
	internal static void Go()
	{
		const int Count = 1000000;

		string[] Notused = new string[Count];
		
		//this line of code is absolutely useless at runtime
		//but because it makes the Loop 0 involve the same
		//amount of instructions before the starting of the
		//profiling routine, the overhead measured in Loop 0
		//(aka cost of initializing the profiler) will be identical
		//for all loops in this function.

		for ( int Loop = 0 ; Loop < Count ; Loop++ ) Notused[Loop] = ""+Loop;
		
		for ( int Loop = 0 ; Loop < 5 ; Loop++ )
		{
			float A = 437.53f;
			float B = 1.00005f;

			Stopwatch W = new Stopwatch();
			W.Start();

			switch ( Loop )
			{
				case 0 :

					//The goal of this loop is also to get rid of so-called
					//profiling overhead.
					//Before this, the cost of starting/stopping the
					//profiler was included as a cost for the first measured
					//operation, causing totally wrong data points.

					for ( int Loop2 = 0 ; Loop2 < Count ; Loop2++ ) {};
					break;

				case 1 :

					for ( int Loop2 = 0 ; Loop2 < Count ; Loop2++ ) A += B;
					break;
					
				case 2 :
					for ( int Loop2 = 0 ; Loop2 < Count ; Loop2++ ) A *= B;
					break;

				case 3 :
					for ( int Loop2 = 0 ; Loop2 < Count ; Loop2++ ) A = 1/A;
					break;

				case 4 :
					for ( int Loop2 = 0 ; Loop2 < Count ; Loop2++ ) A = Mathf.Sqrt(A);
					break;
			}

			W.Stop();

			UnityEngine.Debug.Log("Run "+Loop+": "+W.Elapsed.TotalMilliseconds+" ms (Total = "+A+")");
		}
	}
}

//The trigger script used
//to detect the player walking over the tiles that contains
//the plate mecanism

public class CPlateTrigger : CTrigger
{
	internal int		Count;
	CLocation	Loc;			//level/row/col

	public CPlateTrigger() {}

	internal void Init(int Level,int Row,int Col)
	{
		//The loc record (level/row/col) identifies exactly
		//what room and row/col is covered by this trigger

		Loc = new CLocation(Level,Row,Col,b.v.C,false);
		
			//Count = 0 indicates that it's not triggered

		Count = 0;
	}

	void Start()
	{
		//Ensures the main camera doesn't bump into the trigger
		//of the levers etc.
		 
		gameObject.layer = CTrigger.Layer;
	}

	void OnTriggerEnter(Collider Other)
	{
		base.OnTriggerEnter(Other);

			//Only does something if the player pressed the plate
			//and it wasn't pressed yet

		if ( !CTrigger.Disabled )
		{
			if ( Count == 0 ) ToEvent.Clicked(Loc,true,C.P.B);

			Count++;
		}
	}

	void OnTriggerExit(Collider Other)
	{
		base.OnTriggerExit(Other);

			//Keep track of the number of objects stepping on the plate.
			//When the last one level off, then de-select the plate

		Count--;

		CAssert.Check(Count >= 0);

		if ( Count == 0 ) 
		{
			ToEvent.Clicked(Loc,false,C.P.B);
		}
	}

}


//Projectile Effect. Following the Unity pattern:
//There is a scene with the actual script, and prefabs for
//the actual effect models.

class CProjectile : MonoBehaviour
{
	internal static CGame Game;

	internal static int Layer;
	internal static int TriggerMask;

	public CProjectile() {}

	internal CAncestor Owner;
	internal CAncestor Target;
	internal CEntity Ent;
	internal CProjectileDesc Desc;
	internal CItem Weapon;
	internal float Speed,CritDice,Time;
	internal Vector3 Left;
	internal Vector3 Heading;
	internal B.K AttackResult;
	internal CAbilityDesc AbDesc;
	internal sbyte Bounced;
	internal CTrigger Trigger;

	internal int SeqNum;
	internal CLevel.m CurGrid;
	internal CLocation Loc;

	internal float PrevHeight,CurHeight;

	internal bool AutoAttack;
	internal bool Exploded;
	// The thrown item, as switch targets test it (CSwitchTarget.IsTriggering).
	internal CItemDesc Itm { get { return Weapon.axi; } }
	internal CItem initItmId { get { return Weapon; } }
	internal sbyte SubId { get { return Weapon.GetSubId(); } }


	internal void Save(CTooFile Fp)
	{
		// A leading -1 marks an effect-built record: Load then expects a position, the desc name
		// and its ordinal; a non-negative leading value is read as the bare desc ordinal with the
		// position left at zero.
		Fp.WriteShort(-1);	//constructed from an effect, not a desc
		Fp.Write(Ent.afp.position);
		Fp.WriteString(Desc.Name);
		Fp.WriteShort((short)Desc.Seq);
		// Owner, target and weapon are stored by sequence number, -1 when absent; Load resolves
		// them through Game.FindEntity in this same order.
		Fp.WriteInt(Owner!=null?Owner.Seq:-1);
		Fp.WriteInt(Target!=null?Target.Seq:-1);
		Fp.WriteInt(Weapon!=null?Weapon.Seq:-1);
		Fp.WriteFloat(Speed);
		Fp.WriteFloat(CritDice);
		Fp.WriteFloat(Time);
		Fp.Write(Left);
		Fp.Write(Heading);
		Fp.WriteByte((byte)AttackResult);

		if ( AbDesc!=null )
		{
			// -2 tags an ability stored by ordinal plus name, so Load can fall back to a name
			// lookup when the ordinal no longer matches; -1 means no ability.
			Fp.WriteShort(-2);
			Fp.WriteShort((short)AbDesc.Seq);
			Fp.WriteString(AbDesc.Name);
		} else Fp.WriteShort(-1);
	
		// Bounced is an sbyte written as a byte; Load casts it back, so values from -128 to 127
		// survive the round trip.
		Fp.WriteByte((byte)Bounced);
		Fp.WriteBool(Exploded);
		Fp.WriteBool(AutoAttack);

		// Loc is written last and read last by the CLocation constructor; every field must keep
		// the same order in Save and Load.
		Loc.Save(Fp);
	}

	internal static void Load(CTooFile Fp,CEntity Ent)
	{
		//Either load desc via ordinal or string for name

		int Num = Fp.ReadShort();
		int Seq;
		CProjectileDesc ED;

		Vector3 p = Vector3.zero;

		if ( Num >= 0 )
		{
			Seq = Num;
			Num = 0;

			ED = CGame.ajd.arf[5][Seq] as CProjectileDesc;

		} else
		{
			// Num is flipped to positive here, but its value is overwritten by the ability marker
			// read further down.
			Num = -Num;

			p = Fp.ReadVector3();

			string n = Fp.ReadString();

			Seq = Fp.ReadShort();

			// The ordinal is used only when it is in range and its name still matches; otherwise
			// the desc is looked up by name.
			if ( Seq>=CGame.ajd.arf[5].Length || n!=CGame.ajd.arf[5][Seq].Name )
			{
				ED = CGame.ajd.GetProjectile(n,false);

			} else ED = CGame.ajd.arf[5][Seq] as CProjectileDesc;
		}

		//Access everything in order

		Ent.afp = (Object.Instantiate(ED.GetObj(),p,Quaternion.identity) as GameObject).transform;
		CProjectile ET = Ent.afp.gameObject.AddComponent<CProjectile>();
		ET.Desc = ED;

		ET.Owner = Game.FindEntity(Fp.ReadInt(),CEntity.T.b,true) as CAncestor;
		ET.Target = Game.FindEntity(Fp.ReadInt(),CEntity.T.b,true) as CAncestor;
		ET.Ent = Ent;
		ET.Weapon = Game.FindEntity(Fp.ReadInt(),CEntity.T.a,true) as CItem;

		ET.Speed = Fp.ReadFloat();
		ET.CritDice = Fp.ReadFloat();
		ET.Time = Fp.ReadFloat();
		ET.Left = Fp.ReadVector3();
		ET.Heading = Fp.ReadVector3();
		ET.AttackResult = (B.K)Fp.ReadByte();

		Num = Fp.ReadShort();
		// -1 leaves AbDesc unset; -2 reads ordinal and name; any other value is used as a direct
		// index into the ability table.
		if ( Num != -1 )
		{
			if ( Num == -2 )
			{
				Num = Fp.ReadShort();
				ET.AbDesc = CGame.ajd.Abilities[Num];

				string n = Fp.ReadString();
				if ( n != ET.AbDesc.Name )
				{
					ET.AbDesc = CGame.ajd.GetAbility(n,null,false,true);
				}
			} else
			{
				ET.AbDesc = CGame.ajd.Abilities[Num];
			}
		}

		ET.Bounced = (sbyte)Fp.ReadByte();
		ET.Exploded = Fp.ReadBool();
		ET.AutoAttack = Fp.ReadBool();

		ET.Loc = new CLocation(Fp);

		// Init registers the entity and recomputes the grid heights, none of which is saved.
		ET.Init();
	}	

	internal bool IsAoe()
	{
		return Desc.AoeRadius > 0;
	}

	internal static CProjectile New(
			CProjectileDesc Desc,
			CLocation		Loc,
			Vector3 Pos,Vector3 Dir,float Speed,
			B.K AttackResult = B.K.noPoint,CAncestor Owner = null,CItem Weapon = null,
			float CritDice = 0f,CAbilityDesc Ab = null,
			CAncestor Target = null,bool AutoAttack = false,CLevel.J Gen = null)
	{
		//Backup copies of directions

		Vector3 Heading = Dir;

		//Rotate the transform to point towards the target
		
		Quaternion Q = Quaternion.FromToRotation(Vector3.forward,Heading);
		
		//And create an instance of the prefab

		GameObject G = 
			
			Object.Instantiate(Desc.GetObj(),Pos,Q) as UnityEngine.GameObject;

		//And set the scale

		G.transform.localScale = new Vector3(Desc.Scale,Desc.Scale,Desc.Scale);

		//Adding a script that will keep track of pos/speed etc

		CProjectile G2 = G.AddComponent<CProjectile>();
		G2.Ent = new CEntity();
		G2.Ent.afr = CEntity.T.Projectile;
		G2.Ent.afp = G.transform;
		
		G2.Desc = Desc;
		// Speed is stored per fixed step; at 60 steps per second a speed of 30 gives 0.5 units per
		// step.
		G2.Speed = Speed/60.0f;			//world are updated @ 60 frames/sec
		G2.Heading = Dir.normalized;
		G2.SeqNum = CAncestor.CurSeq;

		if ( G2.Desc.RndSpread > 0.0f )
		{
			// The spread is built around the up axis and then rotated onto the heading: a tilt of
			// RndSpread degrees at a random angle around the flight direction.
			Quaternion Q2 = Quaternion.FromToRotation(Vector3.up,G2.Heading);
	
			Vector3 D2 = Quaternion.Euler(G2.Desc.RndSpread,CGame.GetRand(360.0f),0.0f) * Vector3.up;
	
			G2.Heading = Q2 * D2;
		}

		// Left is the per-step displacement that FixedUpdate adds to the position; it must be
		// rebuilt whenever Heading or Speed changes.
		G2.Left = G2.Heading * G2.Speed;

		G2.Loc = new CLocation(Loc);

		//Autoattacks are different in several respects:
		//They don't credit xp, and they form their result chain based
		//on whatever type autohit turned out to be.

		G2.AutoAttack = AutoAttack;
		
		G2.Target = Target;

		if ( Gen != null )
		{
			G2.Ent.mGenerator = Gen;
			G2.Ent.Seed = Gen.Seed;
		}


		G2.AttackResult = AttackResult;
		G2.Owner = Owner;
		G2.Weapon = Weapon;
		G2.CritDice = CritDice;
		// An explicit ability overrides the one the desc carries.
		G2.AbDesc = Ab!=null?Ab:Desc.Ab;
		G2.Time = 0.0f;

		CSoundEngine.Play(Desc.Name,"Throw",Vector3.zero,
				CBoundObj.Get(G2),"Projectile",1,true,true);

		//Insert the script into the game render list

		G2.Init();

		return G2;
	}

	void Init()
	{
		Game.m_ActiveList.Add(Ent);

		//Check if we can get accurate dims using a spheres model

		Collider Co = Ent.afp.GetComponentInChildren<Collider>();

		if ( Co != null ) 
		{
			SphereCollider S = Co as SphereCollider;

			if ( S == null )
			{
				BoxCollider B = Co as BoxCollider;

				if ( B != null ) 
					B.size = new Vector3(Desc.Size,Desc.Size,B.size.z);

			} else S.radius = Desc.Size;
		}

		CurGrid = Game.Hov.UpdateCurrentHeights(null,Loc,out PrevHeight,out CurHeight);

		//Instant projectiles have a speed of zero

		if 	( CMath.IsZero(Speed) )
		{
			// With zero speed the hit is applied at once, so Target must not be null here; a toon
			// target goes through the toon path, anything else through its gui and collider.
			if ( Target.afr == CEntity.T.c )
				Hit(transform.position,null,null,Target as CToon);
			 else
				Hit(transform.position,
				    Target.afv as CGuiSelectable,
				    Target.afp.GetComponentInChildren<Collider>(),null);

			// Marking the projectile as exploded stops FixedUpdate from casting or moving it as a
			// live projectile.
			Exploded = true;

			//Modify abilities that has a different starting position

			Game.StartCoroutine(AbDesc.SetInstantHitPos(transform,Target.afp,Target.GetHeight()));
		}
	}

	void FixedUpdate()
	{
		//Moves the projectile along its heading

		if ( !Exploded )
		{
			// Time counts fixed-step seconds of flight and is compared against Desc.Dissipate and
			// the ability range.
			Time += UnityEngine.Time.fixedDeltaTime;

			if ( Desc.tracking )
			{
				if ( Target != null && !Target.IsDead() )
				{
					Vector3 Pos = Target.GetPos(true);

					Pos.y += Target.GetHeight()*0.5f;

					Pos -= transform.position;

					float Dist = Pos.magnitude;

					// Steering stops within 0.5 units of the target's mid-height, where the
					// direction would become unstable.
					if ( Dist > 0.5f )
					{
						Pos /= Dist;

						if ( Desc.mix != 0f )
						{
							// A non-zero mix blends the old heading toward the target each step;
							// the blend is not renormalised, so Left can shrink while turning.
							Heading = Vector3.Lerp(Heading,Pos,Desc.mix);
						} else
							Heading = Pos;

						Left = Heading*Speed;
					}
				}
			}

			//Secondary substep, check for collisions - mask determines
			//what layers is left out

			RaycastHit C_ = new RaycastHit();

			//Do the cast ray in discrete steps for big projectiles too large
			//to fit in most narrow passages

			float l = Speed+Desc.Size*0.5f;

			bool Shot;

			// Large projectiles cast three rays offset sideways by their size, using three
			// different up vectors, so narrow gaps register a hit; a nearly vertical heading would
			// make the cross product vanish, so it falls back to a single ray.
			if ( Desc.Size > 5f && !CMath.Same(Mathf.Abs(Heading.y),1f) )
			{
				Vector3 Up = new Vector3(0,1f,0);

				Vector3 Start = transform.position;

				int Loop = 0;

				do
				{
					Shot = Physics.Raycast(
							Start
							+ Vector3.Cross(Up,Heading) * Desc.Size,
							Heading,out C_,l,~(CTrigger.TriggerMask|CProjectile.TriggerMask|CGame.ajp));

					if ( Shot ) break;

					switch ( Loop )
					{
						case 0 : Up = new Vector3(0.707f,-0.707f,0f); break;
						case 1 : Up = new Vector3(-0.707f,-0.707f,0f); break;
					}

				} while ( ++Loop < 3 );

			} else Shot = Physics.Raycast(
					transform.position,
						Heading,out C_,l,~(CTrigger.TriggerMask|CProjectile.TriggerMask|CGame.ajp));

			//Projectiles of a mob pass through other mobs

			if ( Shot && Owner!=null && Owner.afr == CEntity.T.C )
			{
				CGuiSelectable G_ = C_.collider!=null?
					C_.collider.gameObject.GetComponentInParent<CGuiSelectable>():null;


				if ( G_ != null && G_.Ancestor!=null && G_.Ancestor.afr == CEntity.T.C ) 
					Shot = false;
			}

			if ( Shot ) 
			{
				Explode(C_.point,C_.collider,null); 
			} else if ( Time >= Desc.Dissipate )
			{
				Explode(transform.position,null,null);
			} else if ( AbDesc != null )
			{
				//Some spells also have a limited range,
				//which should also expire the projectile

				CWeaponDesc WD = Weapon!=null?Weapon.Desc as CWeaponDesc:null;

				float R = AbDesc.GetRange(WD);

				// Once the ability has a range, expiry uses the ability's minimum range divided by
				// the per-step speed.
				if ( R > 0 && Time >= AbDesc.MinRange/Speed )
				{
					Explode(transform.position,null,null);
				}
			}

			if ( !Exploded ) 
			{
				transform.position += Left;
	
				CLevel.m G = Game.Hov.GetNewCell(CurGrid,Loc,transform.position,PrevHeight,CurHeight);
	
				if ( G != null && G != CurGrid )
				{
					CurGrid = Game.Hov.UpdateCurrentHeights(G,Loc,out PrevHeight,out CurHeight);
				}
			}
		} else transform.position += Left;
	}

	internal void Explode(Vector3 Pos,Collider Collided = null,CToon Toon = null)
	{
		float Timer = 0;

		CExploding Settings = GetComponent<CExploding>();

		bool RemoveMesh = true;

		if ( Settings == null )
		{
			ParticleSystem P = GetComponentInChildren<ParticleSystem>();

			// Without CExploding settings, the lifetime of the first child particle system sets
			// the delay before deletion.
			if ( P != null ) Timer = P.startLifetime;
		} else
		{
			Timer = Settings.OverrideLifetime;
			RemoveMesh = Settings.RemoveMesh;
		}

		//Check if we running a looping sfx

		if ( Trigger != null ) Trigger.SendMessage("OnTriggerExit",GetComponentInChildren<Collider>());
		
		Exploded = true;
		
		//Destroy the projectile component after X seconds, unless the delay
		//is zero

		if ( Timer > 0.0f )
		{
			//Kill all particle systems

			Transform[] P = GetComponentsInChildren<Transform>();

			for ( int Loop = 0 ; Loop < P.Length ; Loop++ )
			{
				GameObject G = P[Loop].gameObject;

				ParticleSystem S = G.GetComponent<ParticleSystem>();

				// Emitters stop but live particles keep fading during Timer; deletion comes after
				// that delay.
				if ( S != null ) S.loop = S.enableEmission = false;
				
					//Add a behaviour so that lighting model has a chance. to drop off slowly

				if ( G.GetComponent<Light>() != null )
				{
					CLightExplosion L = G.AddComponent<CLightExplosion>();
					L.SetDropRate(Timer);
				}

				//Turn off spatial sound

				AudioSource S2 = G.GetComponent<AudioSource>();

				if ( S2 != null ) S2.Stop();

				if ( RemoveMesh )
				{
					//Do a rude removal of the mesh, and its materials.
					
					MeshFilter M = G.GetComponent<MeshFilter>();

					if ( M != null ) M.mesh = null;
				}
			}

			CGame.Delete(gameObject,Timer);
		} else CGame.Delete(gameObject,0);


		//Remove projectile from the game

		Game.m_ActiveList.Remove(Ent);

		//Add sound effect for the explosion

		CSoundEngine.Play(Desc.Name,"Explode",transform.position,null,null,1,true,true);

		//Show explode prefab

		if ( Desc.ExplodePrefab != null )
		{
			CGame.DestroyPS(Object.Instantiate(Desc.ExplodePrefab,Pos,Quaternion.identity) as GameObject);
		}

		//Check to see if we hit a target that has a gui element.

		CGuiSelectable Col = Collided != null?Collided.gameObject.GetComponent<CGuiSelectable>():null;

		// A hit on scenery without a gui slows the projectile to 5 percent so it appears embedded;
		// any other outcome keeps 35 percent.
		if ( Collided != null && Col == null )
		{
			//Try to embed in the obstacle

			Speed *= 0.05f;
			Left *= 0.05f;
		} else
		{
			Speed *= 0.35f;
			Left *= 0.35f;
		}

		Hit(Pos,Col,Collided,Toon);
	}


	void ApplyDamage(CAncestor Target,float Coeff = -1)
	{
		// A negative Coeff means a direct hit at full damage. Otherwise Coeff is the distance as a
		// fraction of the AoE radius, and damage falls off by Desc.Damage per unit of that
		// fraction: at half the radius with Damage 1 the creator is asked for 0.5.
		Coeff = Coeff < 0f ? Ent.mGenerator.GetDamage(-1) : Ent.mGenerator.GetDamage(1.0f-Coeff*Desc.Damage) * Desc.BonusDamage;

		// Zero damage skips ApplyDamage, so the ability still runs but with a null combat event.
		CCombatEvent R = CMath.IsZero(Coeff) ? null : Target.ApplyDamage(Owner,Coeff,Desc.Subtype);

		if ( AbDesc != null ) AbDesc.Do(Owner,Target,R,null,Ent.Seed,true);
	}

	internal void Hit(Vector3 Pos,CGuiSelectable Gui,Collider Collided = null,CToon Toon = null)
	{
		// Restores the sequence number captured at creation, so hit results are tied to the firing
		// sequence.
		CAncestor.CurSeq = SeqNum;

		if ( Owner == null ) 
		{
			//This projectile has no owner, the damage comes from its creator

			if ( Ent.mGenerator!=null && Ent.mGenerator.IsDamaging() )
			{
				CMob HitMob = Gui!=null?Gui.Ancestor as CMob:null;

				if ( IsAoe() )
				{
					CGame G = CGame.Get();

					float Dist2 = Desc.AoeRadius*Desc.AoeRadius;

					//Checking which toons are within the AoE radius

					foreach ( CToon T in G.ako.bvt )
					{
						// The directly hit toon and mob are skipped in the area pass; they take
						// full damage below instead.
						if ( T == Toon ) continue;

						Bounds Box = T.afp.GetComponent<Collider>().bounds;

						float d = Box.SqrDistance(Pos);

						if ( d < Dist2 )
						{
							d = Mathf.Sqrt(d)/Desc.AoeRadius;

							ApplyDamage(T,d);
						}
					}

					//Checking which mobs are nearby

					foreach ( CMob M in
						G.Hov.GetMobs(Loc,Pos,Desc.AoeRadius,AbDesc!=null?AbDesc.AllowPointSelect:true) )
					{
						if ( M == HitMob ) continue;

						// The distance comes from sqrDist left on Hov by GetMobs for the current
						// mob.
						float Dist = Mathf.Sqrt(G.Hov.sqrDist)/Desc.AoeRadius;

						ApplyDamage(M,Dist);
					}
				}

				//Check if we hit something

				if ( Toon != null ) ApplyDamage(Toon); else
					if ( HitMob != null ) ApplyDamage(HitMob);
			}
		} else
		{
			if ( Toon != null )
				Owner.RangedHit(Pos,Toon,this); else
					if ( Collided != null ) 
						Owner.RangedHit(Pos,Gui != null?Gui.Ancestor:null,this);
		}

		// The creator's dependent count is released once and the link cleared, so a second hit
		// cannot decrement it again.
		if ( Ent.mGenerator != null )
		{
			Ent.mGenerator.Dependents--;
			Ent.mGenerator = null;
		}
	}

}


class CProjectileDesc : CItemDesc
{
	internal B.j					Subtype;
	internal string					ModelName;
	internal string					ExplodePrefabName;
	internal float					Speed,Accel;
	internal float					Dissipate;
	internal float					Size;
	internal float					AoeRadius;
	internal float					Damage;
	internal float					BonusDamage;
	internal float					RndSpread;
	internal float					mix;

	internal bool					Flat;
	internal bool					tracking;
	internal UnityEngine.Object		ExplodePrefab;
	internal string					bya;	// default damage formula name ("DftDmg")
	internal float					byb;	// maximum distance ("MaxDist")
	internal bool					byd;	// uses gravity ("UseGrav")
	internal float					Scale = 1f;	// model scale (no ini key)
	internal CAbilityDesc			Ab;		// ability the projectile carries when the caller passes none

	internal CProjectileDesc()
	{
		Tag = T.Missile;
	}

	internal new UnityEngine.Object GetObj()
	{
		// The explode prefab is loaded lazily from the item resource folder the first time the
		// model is requested.
		if ( ExplodePrefab == null && ExplodePrefabName != null )
			ExplodePrefab = UnityEngine.Resources.Load("Models/Item/"+NT[(int)Tag]+"/"+ExplodePrefabName,
					typeof(GameObject));

		return base.GetObj();
	}
}

class CPropAnim
{
	internal int Count;
	internal string[] Alias;
	internal AnimationState[] AniState;
	internal Animation List;

	internal CPropAnim(Animation List)
	{
		if ( List != null )
		{
			this.List = List;

			// Alias and AniState share indices with the clip order of the Animation.
			Alias = new string[List.GetClipCount()];
			AniState = new UnityEngine.AnimationState[List.GetClipCount()];
			Count = 0;

			foreach ( AnimationState S in List )
			{
				AniState[Count] = S;
				Alias[Count++] = S.name;
			}
		}
	}

	/// <summary>
	/// Queued clones are transient copies made by queued playback; skipping them keeps saves to the
	/// base clips.
	/// </summary>
	static string S = " - Queued Clone";

	internal static int Save(Animation List,CTooFile Fp)
	{
		int Count = 0;

		Fp.WriteBool(List != null);

		if ( List != null )
		{
			foreach ( AnimationState S in List )
			{
				if ( !S.enabled ) continue;
				if ( S.name.EndsWith(CPropAnim.S) ) continue;
				Count++;
			}

			// The count is written first and as one byte, so at most 255 states fit; the second
			// loop must apply the same filters.
			Fp.WriteByte((byte)Count);

			foreach ( AnimationState S in List )
			{
				if ( !S.enabled ) continue;
				if ( S.name.EndsWith(CPropAnim.S) ) continue;

				Fp.WriteString(S.name);
				Fp.WriteFloat(S.weight);
				Fp.WriteFloat(S.time);
				Fp.WriteByte((byte)S.blendMode);
			}
		}

		return Count;
	}

	internal static int Load(Animation List,CTooFile Fp,string DeathAnim = "Die")
	{
		if ( Fp.ReadBool() )
		{
			int Count = Fp.ReadByte();

			// All states are disabled first, so only the saved ones end up enabled.
			foreach ( AnimationState S in List )
			{
				S.enabled = false;
			}

			bool Dead = false;

			for ( int Loop = 0 ; Loop < Count ; Loop++ )
			{
				String S = Fp.ReadString();

				if ( String.Compare(S,DeathAnim,true) == 0 ) Dead = true;

				// A clip missing from this Animation still has its three values read, keeping the
				// stream aligned.
				AnimationState A = List[S];

				if ( A != null )
				{
					List[S].weight = Fp.ReadFloat();
					float N = Fp.ReadFloat();
					List[S].blendMode = (AnimationBlendMode)Fp.ReadByte();
					List[S].enabled = true;

					// Only the first saved state is played and given its saved time; the others
					// just get weight, blend mode and enabled.
					if ( Loop == 0 ) 
					{
						List.Play(S);
						List[S].time = N;
					}
				} else
				{
					Fp.ReadFloat();
					Fp.ReadFloat();
					Fp.ReadByte();
				}
			}

			//If the save character is dead, then disable all other ani tracks
			//in case dead boy has one for bleeding.

			if ( Dead && Count > 1 )
			{
				foreach ( AnimationState S in List )
				{
					if ( S.enabled )
						if ( String.Compare(S.name,DeathAnim,true) == 0 ) S.weight = 1f; else
							S.enabled = false;
				}

				Count = 1;
			}

			return Count;
		}

		return 0;
	}

	internal int Save(CTooFile Fp)
	{
		return Save(List,Fp);
	}

	internal int Load(CTooFile Fp)
	{
		return Load(List,Fp);
	}

	internal void Play(int Num)
	{
		if ( Alias != null ) List.Play(Alias[Num]);
	}

	internal void Set(int Num)
	{
		if ( Alias != null )
		{
			List.Play(Alias[Num]);
			AniState[Num].normalizedTime = 1.0f;
		}
	}

	internal bool IsPlaying(b.T Clip)
	{
		if ( List == null ) return false;
		return List.IsPlaying(Alias[(int)Clip]);
	}
}

class CRaceDesc : CClassDesc
{
	internal bool Female;
	internal bool Male;

	internal Texture2D[][] Portraits; //Male and Female textures stored seperately

	public CRaceDesc() {}

	public override string ToString()
	{
		return Name;
	}

	internal string GetName(bool Female)
	{
		return CMenuSys.GetText("Race"+Name,true,Female);
	}

	internal string GetDescription()
	{
		return CMenuSys.GetText("DescRace"+Name,true);
	}

	internal void LoadAllPortrait(bool Female)
	{
		// Index 0 holds male and 1 female portraits; each is loaded once and only if the race
		// allows that sex.
		if ( Portraits == null ) Portraits = new Texture2D[2][];

		if ( Female )
		{
			if ( this.Female && Portraits[1] == null ) Portraits[1] = LoadAllTexture(true);
		} else if ( Male && Portraits[0] == null ) Portraits[0] = LoadAllTexture();
	}

	//Loads all portraits for this race in a single array

Texture2D[] LoadAllTexture(bool Female = false)
	{
		Object[] Textures = UnityEngine.Resources.LoadAll(
			String.Format("Gui/Portrait/{0}/{1}",
				Name,
				Female ? "Female" : "Male"),
				typeof(UnityEngine.Object));

		Texture2D[] Back = new Texture2D[Textures.Length];

		for ( int Loop = 0 ; Loop < Textures.Length ; Loop++ )
		{
			Back[Loop] = Textures[Loop] as Texture2D;

			// Non-texture assets in the folder leave null entries in the returned array.
			if ( Back[Loop] == null ) UnityEngine.Debug.LogError("Problem with "+Textures[Loop].name);
		}

		return Back;
	}
			
	internal string GetTip(CToon Toon,bool Female,bool NoIntro = false)
	{
		string Str = String.Empty;

		// Goes through the first 32 attribute values and lists only the non-zero ones, joined by "
		// ; ".
		for ( int Loop = 0 ; Loop < 32 ; Loop++ )
		{
			B.i E = (B.i)Loop;

			float Num = IsInt(E) ? Toon.EvalInt(GetBaseAttribute(E)) : Toon.Eval(GetBaseAttribute(E));

			if ( !CMath.IsZero(Num) )
			{
				if ( Str.Length > 0 ) Str += " ; "; else 
					if ( !NoIntro ) Str += " ";

				bool Pos = Num > 0f;
				String N = Num.ToString();
				if ( Pos ) N = "+"+N;

				Str += CMenuSys.GetText(GetName(E),true)+" "+CGui.ColorTag(N,Pos);
			}
		}

		// An empty list becomes a localised no-bonus text.
		if ( Str.Length == 0 ) Str = CMenuSys.GetText("NoRaceBonus",true);

		//Build name as well

		if ( NoIntro ) return Str;

		return GetName(Female)+": "+Str;
}
}
