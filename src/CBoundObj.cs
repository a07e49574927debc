using UnityEngine;

// What a playing sound is bound to: an entity, or a lift found from its start location.
internal class CBoundObj
{
	internal static CBoundObj NULL;

	internal GameObject Ent;
	internal CEntity Entity;
	CLocation m_LiftLoc;

	internal static CBoundObj Get(CEntity Entity)
	{
		CBoundObj Obj = new CBoundObj();
		Obj.Entity = Entity;
		if (Entity != null && Entity.afp != null)
			Obj.Ent = Entity.afp.gameObject;
		return Obj;
	}

	internal static CBoundObj Get(CLocation LiftLoc)
	{
		CBoundObj Obj = new CBoundObj();
		Obj.m_LiftLoc = new CLocation(LiftLoc);
		CLevel.l Lift = CEntity.afn != null ? CEntity.afn.FindLift(LiftLoc) : null;
		if (Lift != null && ((CLevel.g)Lift).A != null)
			Obj.Ent = ((CLevel.g)Lift).A.bau;
		return Obj;
	}

	internal static CBoundObj Get(CProjectile Projectile)
	{
		return Get(Projectile.Ent);
	}

	internal void Set(CBoundObj Src)
	{
		Ent = Src != null ? Src.Ent : null;
		Entity = Src != null ? Src.Entity : null;
		m_LiftLoc = Src != null ? Src.m_LiftLoc : null;
	}

	/// <summary>
	/// One byte for the kind (0 nothing, 1 entity, 2 lift), then the entity's Num or the lift's
	/// start location.
	/// </summary>
	internal void Save(CTooFile Fp)
	{
		if (Entity != null)
		{
			Fp.WriteByte(1);
			Fp.WriteInt(Entity.Num);
		}
		else if (m_LiftLoc != null)
		{
			Fp.WriteByte(2);
			m_LiftLoc.Save(Fp);
		}
		else
			Fp.WriteByte(0);
	}

	/// <summary>
	/// False when the saved entity or lift object no longer exists.
	/// </summary>
	internal bool Load(CTooFile Fp)
	{
		Set(null);
		switch (Fp.ReadByte())
		{
			case 1:
				Set(Get(CEntity.A.FindEntity(Fp.ReadInt(), CEntity.T.Level, false)));
				return Ent != null;
			case 2:
				Set(Get(new CLocation(Fp)));
				return Ent != null;
		}
		return true;
	}
}
