/*
 * Plays a throw effect driven by the Animator floats Fire and FireEnd. Spawn queues a throw.
 * Update waits for Fire to rise, then turns on emission, light and laugh audio and follows FireEnd
 * until the particles are gone, starting over once for each extra queued spawn.
 */
using UnityEngine;

public class CFxElvenBeast : CFxStarter
{
	public ParticleSystem	mThrow;
	public Light			mThrowLight;

	internal Animator				mAnimator;

	internal ParticleSystem[]		mParticleSystems;

	internal bool					mRunning = false;

	internal float					mPreviousTimer = 0;
	internal float					mMaxIntensity;

	internal float					mPrevValueFire;
	internal int					mQueuedSpawns = 0;

	AudioSource				mQueenLaughAudio;

	void Start()
	{
		mAnimator = GetComponent<Animator>();
		mParticleSystems = mThrow.gameObject.GetComponentsInChildren<ParticleSystem>(true);

		// Starts with all systems stopped and the component disabled.
		Emission(false, true);

		if (mThrowLight != null)
		{
			mMaxIntensity = mThrowLight.intensity;
			mThrowLight.gameObject.SetActive(false);
		}

		enabled = false;

		mQueenLaughAudio = GetComponentInChildren<AudioSource>();
	}

	internal override void Spawn()
	{
		++mQueuedSpawns;
		// Recording Fire here means that only a rise after this call starts the throw.
		mPrevValueFire = mAnimator.GetFloat("Fire");
	}

	void Update()
	{
		if (!mRunning)
		{
			float ValueFire = mAnimator.GetFloat("Fire");

			if (!CMath.IsZero(ValueFire) && ValueFire > mPrevValueFire)
			{
				Emission(true, true);

				if (mThrowLight != null)
				{
					mThrowLight.gameObject.SetActive(true);
					mThrowLight.intensity = mMaxIntensity;
				}

				mRunning = true;
				mPreviousTimer = 0;

				if(mQueenLaughAudio!=null)
				{
					mQueenLaughAudio.Play();
					mQueenLaughAudio.volume = 1.0f;
				}
			}
			mPrevValueFire = ValueFire;
			return;
		}

		float ValueEnd = mAnimator.GetFloat("FireEnd");

		if(!mThrow.enableEmission)
		{
			if (mThrowLight != null)
			{
				// The light follows the remaining particles, e.g. 50 of 100 gives half intensity.
				mThrowLight.intensity = mMaxIntensity * Mathf.Min(1, (float)mThrow.particleCount / (float)mThrow.maxParticles);
			}

			// restart on queued spawns
			if (mQueuedSpawns > 1 && ValueEnd > mPreviousTimer)
			{
				--mQueuedSpawns;
				mRunning = false;
				return;
			}
			else
			{
				if (mThrow.particleCount <= 0)
				{
					mRunning = false;
					if (--mQueuedSpawns <= 0)
					{
						enabled = false;
						if (mThrowLight != null)
						{
							mThrowLight.gameObject.SetActive(false);
						}
						Emission(false, true);
						if (mQueenLaughAudio != null)
						{
							mQueenLaughAudio.Stop();
						}
					}
				}
			}
		}
		else
		{
			if (ValueEnd < mPreviousTimer)
			{
				if (mQueenLaughAudio != null && ValueEnd < 1.5f)
				{
					// Fades the audio from 1 at FireEnd 1.5 down to 0 at 1; below 1, emission
					// stops but live particles keep playing.
					mQueenLaughAudio.volume = 2*(ValueEnd - 1);
				}
				if (ValueEnd < 1)
				{
					Emission(false, false);
				}
			}
		}

		mPreviousTimer = ValueEnd;
	}

	void Emission(bool On, bool Stop = true)
	{
		if (mParticleSystems == null) return;
		foreach (ParticleSystem P in mParticleSystems)
		{
			P.enableEmission = On;
			if (On)
				P.Play();
			else if(Stop)
				P.Stop();
		}
	}
}
