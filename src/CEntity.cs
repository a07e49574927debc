using UnityEngine;
using System.Collections.Generic;
using System;

// Generic Type for Entities

internal class CEntity : CChainElement
{
	// Static Members
	internal enum T
	{
		// Floor or Ceiling
		Level = 0,

		/// <summary>
		/// Mob. T values are saved as a byte, so they must stay below 256 and never be renumbered.
		/// </summary>
		C = 4,

		// Obstacle
		Prop = 2,

		// The other name of 2 (CAbilityDesc's dot tooltip takes afr >= B as "an entity that can own a dot")
		B = 2,

		// Interactible
		a = 1,

		// Ancestor: FindEntity(Id, b) matches a mob or a toon, and afr >= b means the entity is a CAncestor
		b = 3,

		// Toon
		c = 5,

		// Interactible Projectile
		Grenade = 4,

		// Trigger Zone / Invisible
		Trigger = 5,
		
		// Specific Projectile ; influences display
		Projectile = 6,

		// Obstacle that can be destroyed by a projectile
		Fragile = 2,
	}

	internal static CMap afn;
	internal static int afo;

	// Members
	internal int Num;
	internal Transform afp;
	internal CLevel.m Cell;
	internal T afr;
	internal b.W afs;
	internal b.v aft;
	internal Vector3 afu;
	internal CGuiEntity afv;
	internal int B;
	internal CLevel.J mGenerator;
	internal int Seed;				// random seed taken from the generator (projectiles)

	private static bool mAssert = false;

	internal CEntity()
	{
		afr = T.Level;
		// Num is unique per process run; loading overwrites it with the saved value, so afo
		// is not raised by loads.
		Num = ++afo;
	}
	
	////////////////////////////////////
	/// Save / Load
	/// 
	internal static CGame A = null;

	/// <summary>
	/// Field order here is the file format: Load must read exactly the same sequence, including the
	/// optional 3D and Rigidbody blocks.
	/// </summary>
	internal virtual void Save(CTooFile Fp)
	{
		Fp.WriteInt(Num);

		// Save 3d Obj
		Fp.WriteBool(afp != null);
		if (afp != null)
		{
			Fp.Write(afp.localPosition);
			Fp.Write(afp.localRotation);
			Fp.Write(afp.localScale);

			Rigidbody RB = afp.GetComponent<Rigidbody>();
			// Kinematic bodies skip velocities, so Load only finds a Rigidbody block when the
			// saved body was dynamic.
			bool SaveRB = RB != null && !RB.isKinematic;
			Fp.WriteBool(SaveRB);
			if (SaveRB)
			{
				Fp.Write(RB.velocity);
				Fp.Write(RB.angularVelocity);
				CDontGoThroughStuff Dont = afp.GetComponent<CDontGoThroughStuff>();
				Fp.WriteBool(Dont != null);
				if (Dont != null)
				{
					Fp.Write(Dont.m_LastPosition);
				}
			}
		}
		Fp.WriteByte((byte)afr);
		Fp.WriteShort((short)B);

		Fp.WriteByte((byte)afs);
		Fp.WriteByte((byte)aft);
		Fp.Write(afu);
		// -1 marks "no generator"; Load passes it to FindGenerator unchanged.
		Fp.WriteInt(mGenerator != null ? mGenerator.Num : -1);
	}

	internal virtual void Load(CTooFile Fp, CLevel.m Cell)
	{
		this.Cell = Cell;

		Num = Fp.ReadInt();
		// Thumbnail loads give the entity a fresh Num and keep it out of the item list, so saved
		// Nums never collide with live ones.
		if (A.mThumbnail)
		{
			Num = ++afo;
		}
		else
			A.aqa.AddFirst(this);

		// Obj 3d
		if (Fp.ReadBool())
		{
			// We should already have a 3d Obj in mCell
			CAssert.Check(afp != null, "Loaded Item should have a 3D Object");

			afp.localPosition = Fp.ReadVector3();
			afp.localRotation = Fp.ReadQuaternion();
			afp.localScale = Fp.ReadVector3();

			// Has Rigidbody ?
			if (Fp.ReadBool())
			{
				Rigidbody RB = afp.GetComponent<Rigidbody>();
				CAssert.Check(RB != null, "Loaded Item should have a Rigidbody");
				RB.velocity = Fp.ReadVector3();
				RB.angularVelocity = Fp.ReadVector3();

				CDontGoThroughStuff Dont = afp.GetComponent<CDontGoThroughStuff>();
				if (Fp.ReadBool())
				{
					CAssert.Check(Dont != null, "Loaded Item should have a CDontGoThroughStuff");
					Dont.m_LastPosition = Fp.ReadVector3();
				}
				else
				{
					CAssert.Check(afr != T.C || Dont == null, "Loaded Item shouldn't have a CDontGoThroughStuff");
				}
			}
		}
		else
		{
			CAssert.Check(afp == null, "Loaded Item shouldn't have a 3D Object");
		}
		
		afr = (T)Fp.ReadByte();
		B = Fp.ReadShort();
		// In thumbnail mode these four fields are still read and dropped so the stream stays
		// aligned with Save.
		if (A.mThumbnail)
		{
			Fp.ReadByte(); Fp.ReadByte(); Fp.ReadVector3(); Fp.ReadInt();
		}
		else
		{
			afs = (b.W)Fp.ReadByte();
			aft = (b.v)Fp.ReadByte();
			afu = Fp.ReadVector3();
			mGenerator = A.FindGenerator(Fp.ReadInt());
		}

		// Assert Entity position : should not be too far from its cell
		if (Cell != null && afr == T.C && afp != null)
		{
			// 42.25 is 6.5 squared; only entities beyond that radius get the per-axis check below.
			if (afp.localPosition.sqrMagnitude > 42.25f) //    6.5f * 6.5f)
			{
				if((Mathf.Abs(afp.localPosition.x) > 2.1f)
				 || (Mathf.Abs(afp.localPosition.z) > 2.1f)
				 || (Mathf.Abs(afp.localPosition.y) > (Cell.CellHeight + (Cell.mWallKit != 65535 ? 0.2f : 0))))
				{
					Debug.LogError(string.Format("Misplaced {0} -> {1}", ToString(), afp.localPosition.ToString()));
					// mAssert is false on the first miss so the assert fires once, then is set
					// true to silence later ones.
					CAssert.Check(mAssert, "Item is out of its Cell ! [This assert won't appear again ; check log for more details]");
					mAssert = true;

					// warp it in the center of the cell
					afp.localPosition = new Vector3(0, Cell.mHeight * 0.5f, 0);
				}
			}
		}
		
	}

	////////////////////////////////////
	/// 3D Object
	/// 
	internal void Set3dObj(GameObject Obj, bool Selectable)
	{
		afp = Obj.transform;

		if (Selectable && !A.mHeadless)
		{
			GameObject RootObj = afp.gameObject;

			// The Rigidbody's object becomes the primary selectable; without one the root object
			// is used and an error is logged.
			Rigidbody RB = afp.GetComponentInChildren<Rigidbody>();
			if (RB != null)
			{
				RootObj = RB.gameObject;
			}
			else
			{
				Debug.LogError(string.Format("Entity {0} doesn't have a RigidBody!", Obj.name));
			}

			afv = RootObj.AddComponent<CGuiSelectable>();
			CAssert.Check(afv != null, "Can't find CGuiSelectable Component");
			if (afv != null)
			{
				afv.mEntity = this;
			}

			// Add additional CGuiSelectable component on every child colliders that doesn't have a Rigidbody
			Collider[] Colliders = Obj.GetComponentsInChildren<Collider>();
			// Every other collider gets its own CGuiSelectable pointing at this entity so clicks
			// on any part select it.
			for (int i = 0; i < Colliders.Length; i++)
			{
				GameObject Child = Colliders[i].gameObject;
				// Primary Collider was already done
				if (Child == RootObj)
				{
					continue;
				}

				CGuiSelectable ssable = Child.AddComponent<CGuiSelectable>();
				ssable.mEntity = this;
			}
		}
	}

	////////////////////////////////////
	/// Others
	/// 
	internal void Uninit()
	{
		if (mGenerator != null)
		{
			// Releases this entity's slot in the generator count before the object is destroyed.
			mGenerator.LevelNumOut--;
			mGenerator = null;
		}
		DestroyObj();
	}
	
	internal virtual Vector3 GetPos(bool ExactHeight = false)
	{
		return afp.position;
	}

	internal virtual Vector3 GetPosInCell()
	{
		return afu;
	}

	////////////////////////////////////
	/// 
	internal virtual void DestroyObj()
	{
		if (afp != null)
		{
			// Detached first so the pending delete no longer sits under the cell hierarchy.
			afp.parent = null;
			// Force calling OnTriggerExit on destruction
			if (afv != null && afv.mTrigger != null)
			{
				afv.mTrigger.SendMessage("OnTriggerExit", afp.GetComponentInChildren<Collider>());
			}
			CGame.Delete(afp.gameObject, 0f);
			afp = null;
		}

		// Clears the global selection if it still points at this entity's selectable.
		if (CGuiSelectable.sSelected == afv)
		{
			CGuiSelectable.sSelected = null;
		}
	}

	internal virtual void SetCell(CLevel.m Cell, CLocation Loc = null)
	{
		// Requires afp to be set; the object is reparented under the cell's display root.
		afp.parent = Cell.mGuiCell.mBaseObj.transform;
		this.Cell = Cell;

		// if hidden, disable renderers
		if (Cell.IsHidden())
			CLevel.m.DisplayToggle(false, afp, false);
	}

	internal virtual void Dead()
	{
	}

	////////////////////////////////////
	/// Variables
	///
	internal virtual Dictionary<string, double> GetVariables()
	{
		return CDictionary.mDictionaries[B];
	}

	internal virtual void SetVar(string Str, float Value)
	{
		CDictionary.SetVar(Str, Value, B);
	}

	internal virtual float Eval(CInterpreter.F Tree)
	{
		return CDictionary.Eval(Tree, B);
	}

	internal virtual int EvalInt(CInterpreter.F Tree)
	{
		return CDictionary.EvalInt(Tree, B);
	}
}
