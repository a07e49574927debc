/*
 * Drops the object straight down by a fixed step each physics tick for a total distance of Ttl,
 * optionally stopping early on a surface. It then stops its particle emission and spawns
 * ExplosionGobject, with fading lights, in its place.
 */
using UnityEngine;

public class CFallnExplode : MonoBehaviour
{
	public bool AvoidWalls = false;
	public GameObject ExplosionGobject = null;
	public float Ttl = 3.0f;
	public float Speed = 1.5f;
	public float LightDropSpeed = 0.5f;
	public float margin = 0.2f;
	public float AvoidDistance = 1.5f;

	Vector3 mBeeDropDir;
	Vector3 mDeltaDrop;
	float AvoidTill;

	void Start()
	{
		mBeeDropDir = new Vector3(0, -1, 0);
		Speed /= 60.0f;
		mDeltaDrop = mBeeDropDir * Speed;
		// With the defaults, hit checks start once the remaining distance falls below 1.5.
		// AvoidTill is 0, so only surfaces facing the drop stop it (normal dot below -0.5).
		AvoidTill = Ttl - AvoidDistance * 2;
		AvoidDistance = Ttl - AvoidDistance;
	}


	void FixedUpdate()
	{
		if (this.Ttl > 0)
		{
			if (AvoidWalls && Ttl < AvoidDistance)
			{
				RaycastHit raycastHit;
				bool isHit = Physics.SphereCast(transform.position, margin, mBeeDropDir, out raycastHit, Speed, ~(CTrigger.mLayerMask | CProjectile.TriggerMask | CItem.mLayerMask | CMob.m_LayerMask));

				if (isHit && (Ttl < AvoidTill || Vector3.Dot(raycastHit.normal, mBeeDropDir) < -0.5f))
				{
					transform.position = raycastHit.point - mBeeDropDir * margin * 0.5f;
					// Setting Ttl to 0 makes the explosion fire later in this same step.
					Ttl = 0;
				}
				else
				{
					this.transform.Translate(mDeltaDrop, Space.World);
				}
			}
			else
			{
				this.transform.Translate(mDeltaDrop, Space.World);
			}
			
			Ttl -= Speed;

			if (Ttl <= 0.0f)
			{
				ParticleSystem[] ps = GetComponentsInChildren<ParticleSystem>();
				foreach(ParticleSystem p in ps)
				{
					p.enableEmission = false;
				}

				GameObject clone = Instantiate(ExplosionGobject);
				clone.transform.parent = transform.parent;
				clone.transform.localPosition = transform.localPosition;

				Light[] l = clone.GetComponentsInChildren<Light>();
				foreach(Light light in l)
				{
					CLightExplosion bbf = light.gameObject.AddComponent<CLightExplosion>();
					bbf.SetDropRate(LightDropSpeed);
				}
			}
		}
	}
}
