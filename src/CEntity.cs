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
		/// Mob shares the value 6 with CEnv.p.Character but not with CEnv.p.Mob's neighbours; T
		/// values are saved as a byte, so they must stay below 256 and never be renumbered.
		/// </summary>
		Mob = 1,

		// Obstacle
		Prop = 2,

		// Interactible
		Item = 3,

		// Interactible Projectile
		Grenade = 4,

		// Trigger Zone / Invisible
		Trigger = 5,
		
		// Specific Projectile ; influences display
		Projectile = 6,

		// Obstacle that can be destroyed by a projectile
		Fragile = 2,
	}

	internal static CMap mMap;
	internal static int mEntityNum;

	// Members
	internal int Num;
	internal Transform m3dObj;
	internal CLevel.m Cell;
	internal T mType;
	internal b.W mAnimator;
	internal b.v mExitMode;
	internal Vector3 mPosInCell;
	internal CGuiEntity mGuiEntity;
	internal int DicNum;
	internal CLevel.J mGenerator;

	private static bool mAssert = false;

	internal CEntity()
	{
		mType = T.Level;
		// Num is unique per process run; loading overwrites it with the saved value, so mEntityNum
		// is not raised by loads.
		Num = ++mEntityNum;
	}
	
	////////////////////////////////////
	/// Save / Load
	/// 
	internal static CGame Game = null;

	/// <summary>
	/// Field order here is the file format: Load must read exactly the same sequence, including the
	/// optional 3D and Rigidbody blocks.
	/// </summary>
	internal virtual void Save(CTooFile Fp)
	{
		Fp.WriteInt(Num);

		// Save 3d Obj
		Fp.WriteBool(m3dObj != null);
		if (m3dObj != null)
		{
			Fp.Write(m3dObj.localPosition);
			Fp.Write(m3dObj.localRotation);
			Fp.Write(m3dObj.localScale);

			Rigidbody RB = m3dObj.GetComponent<Rigidbody>();
			// Kinematic bodies skip velocities, so Load only finds a Rigidbody block when the
			// saved body was dynamic.
			bool SaveRB = RB != null && !RB.isKinematic;
			Fp.WriteBool(SaveRB);
			if (SaveRB)
			{
				Fp.Write(RB.velocity);
				Fp.Write(RB.angularVelocity);
				CDontGoThroughStuff Dont = m3dObj.GetComponent<CDontGoThroughStuff>();
				Fp.WriteBool(Dont != null);
				if (Dont != null)
				{
					Fp.Write(Dont.mMoveDelta);
				}
			}
		}
		Fp.WriteByte((byte)mType);
		Fp.WriteShort((short)DicNum);

		Fp.WriteByte((byte)mAnimator);
		Fp.WriteByte((byte)mExitMode);
		Fp.Write(mPosInCell);
		// -1 marks "no generator"; Load passes it to FindGenerator unchanged.
		Fp.WriteInt(mGenerator != null ? mGenerator.Num : -1);
	}

	internal virtual void Load(CTooFile Fp, CLevel.m Cell)
	{
		this.Cell = Cell;

		Num = Fp.ReadInt();
		// Thumbnail loads give the entity a fresh Num and keep it out of the item list, so saved
		// Nums never collide with live ones.
		if (Game.mThumbnail)
		{
			Num = ++mEntityNum;
		}
		else
			Game.mItemList.AddFirst(this);

		// Obj 3d
		if (Fp.ReadBool())
		{
			// We should already have a 3d Obj in mCell
			CAssert.Check(m3dObj != null, "Loaded Item should have a 3D Object");

			m3dObj.localPosition = Fp.ReadVector3();
			m3dObj.localRotation = Fp.ReadQuaternion();
			m3dObj.localScale = Fp.ReadVector3();

			// Has Rigidbody ?
			if (Fp.ReadBool())
			{
				Rigidbody RB = m3dObj.GetComponent<Rigidbody>();
				CAssert.Check(RB != null, "Loaded Item should have a Rigidbody");
				RB.velocity = Fp.ReadVector3();
				RB.angularVelocity = Fp.ReadVector3();

				CDontGoThroughStuff Dont = m3dObj.GetComponent<CDontGoThroughStuff>();
				if (Fp.ReadBool())
				{
					CAssert.Check(Dont != null, "Loaded Item should have a CDontGoThroughStuff");
					Dont.mMoveDelta = Fp.ReadVector3();
				}
				else
				{
					CAssert.Check(mType != T.Mob || Dont == null, "Loaded Item shouldn't have a CDontGoThroughStuff");
				}
			}
		}
		else
		{
			CAssert.Check(m3dObj == null, "Loaded Item shouldn't have a 3D Object");
		}
		
		mType = (T)Fp.ReadByte();
		DicNum = Fp.ReadShort();
		// In thumbnail mode these four fields are still read and dropped so the stream stays
		// aligned with Save.
		if (Game.mThumbnail)
		{
			Fp.ReadByte(); Fp.ReadByte(); Fp.ReadVector3(); Fp.ReadInt();
		}
		else
		{
			mAnimator = (b.W)Fp.ReadByte();
			mExitMode = (b.v)Fp.ReadByte();
			mPosInCell = Fp.ReadVector3();
			mGenerator = Game.FindGenerator(Fp.ReadInt());
		}

		// Assert Entity position : should not be too far from its cell
		if (Cell != null && mType == T.Mob && m3dObj != null)
		{
			// 42.25 is 6.5 squared; only entities beyond that radius get the per-axis check below.
			if (m3dObj.localPosition.sqrMagnitude > 42.25f) //    6.5f * 6.5f)
			{
				if((Mathf.Abs(m3dObj.localPosition.x) > 2.1f)
				 || (Mathf.Abs(m3dObj.localPosition.z) > 2.1f)
				 || (Mathf.Abs(m3dObj.localPosition.y) > (Cell.CellHeight + (Cell.mWallKit != 65535 ? 0.2f : 0))))
				{
					Debug.LogError(string.Format("Misplaced {0} -> {1}", ToString(), m3dObj.localPosition.ToString()));
					// mAssert is false on the first miss so the assert fires once, then is set
					// true to silence later ones.
					CAssert.Check(mAssert, "Item is out of its Cell ! [This assert won't appear again ; check log for more details]");
					mAssert = true;

					// warp it in the center of the cell
					m3dObj.localPosition = new Vector3(0, Cell.mHeight * 0.5f, 0);
				}
			}
		}
		
	}

	////////////////////////////////////
	/// 3D Object
	/// 
	internal void Set3dObj(GameObject Obj, bool Selectable)
	{
		m3dObj = Obj.transform;

		if (Selectable && !Game.mHeadless)
		{
			GameObject RootObj = m3dObj.gameObject;

			// The Rigidbody's object becomes the primary selectable; without one the root object
			// is used and an error is logged.
			Rigidbody RB = m3dObj.GetComponentInChildren<Rigidbody>();
			if (RB != null)
			{
				RootObj = RB.gameObject;
			}
			else
			{
				Debug.LogError(string.Format("Entity {0} doesn't have a RigidBody!", Obj.name));
			}

			mGuiEntity = RootObj.AddComponent<CGuiSelectable>();
			CAssert.Check(mGuiEntity != null, "Can't find CGuiSelectable Component");
			if (mGuiEntity != null)
			{
				mGuiEntity.mEntity = this;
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
		return m3dObj.position;
	}

	internal virtual Vector3 GetPosInCell()
	{
		return mPosInCell;
	}

	////////////////////////////////////
	/// 
	internal virtual void DestroyObj()
	{
		if (m3dObj != null)
		{
			// Detached first so the pending delete no longer sits under the cell hierarchy.
			m3dObj.parent = null;
			// Force calling OnTriggerExit on destruction
			if (mGuiEntity != null && mGuiEntity.mTrigger != null)
			{
				mGuiEntity.mTrigger.SendMessage("OnTriggerExit", m3dObj.GetComponentInChildren<Collider>());
			}
			CGame.Delete(m3dObj.gameObject, 0f);
			m3dObj = null;
		}

		// Clears the global selection if it still points at this entity's selectable.
		if (CGuiSelectable.sSelected == mGuiEntity)
		{
			CGuiSelectable.sSelected = null;
		}
	}

	internal virtual void SetCell(CLevel.m Cell, CLocation Loc = null)
	{
		// Requires m3dObj to be set; the object is reparented under the cell's display root.
		m3dObj.parent = Cell.mGuiCell.mBaseObj.transform;
		this.Cell = Cell;

		// if hidden, disable renderers
		if (Cell.IsHidden())
			CLevel.m.DisplayToggle(false, m3dObj, false);
	}

	internal virtual void Dead()
	{
	}

	////////////////////////////////////
	/// Variables
	///
	internal virtual Dictionary<string, double> GetVariables()
	{
		return CDictionary.mDictionaries[DicNum];
	}

	internal virtual void SetVar(string Str, float Value)
	{
		CDictionary.SetVar(Str, Value, DicNum);
	}

	internal virtual float Eval(CInterpreter.F Tree)
	{
		return CDictionary.Eval(Tree, DicNum);
	}

	internal virtual int EvalInt(CInterpreter.F Tree)
	{
		return CDictionary.EvalInt(Tree, DicNum);
	}
}
