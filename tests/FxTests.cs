using System.Reflection;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

// The engine stand-in keeps its scene in static state: the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class FxTests
{
	public FxTests()
	{
		// Clears objects left by an earlier test before this one builds its own.
		Host.Reset();
		Time.fixedDeltaTime = 1f / 60f;
	}

	[Fact]
	public void FadeScaleEasesInHoldsAndEndsDisabledAtZero()
	{
		var go = new GameObject("Fx");
		var fade = go.AddComponent<CFxFadeScale>();
		fade.FadeInTime = 0.5f;
		fade.HoldTime = 0.5f;
		fade.FadeOutTime = 0.5f;

		// The first frame starts the fade; each later frame is one fixed 1/60 step.
		Host.RunFrames(16);
		// 15 fixed steps are 0.25 s, half of the 0.5 s fade-in; the expected scale is the sine of
		// half a quarter turn, sin(π/4) ≈ 0.707.
		Assert.Equal(Mathf.Sin(0.25f * Mathf.PI), go.transform.localScale.x, 3);

		// 45 steps are 0.75 s, inside the hold that runs from 0.5 s to 1.0 s, so the scale is
		// full.
		Host.RunFrames(30);
		Assert.Equal(1f, go.transform.localScale.x, 3);
		Assert.True(fade.enabled);

		// 105 steps are 1.75 s, past the fade-out's end at 1.5 s.
		Host.RunFrames(60);
		Assert.False(fade.enabled);
		Assert.Equal(0f, go.transform.localScale.x, 3);
	}

	[Fact]
	public void FadeWithNegativeHoldStaysAtFullAfterFadeIn()
	{
		var go = new GameObject("Fx");
		var fade = go.AddComponent<CFxFadeScale>();
		fade.FadeInTime = 0.5f;
		fade.HoldTime = -1f;
		fade.FadeOutTime = 0.5f;

		// A negative hold freezes the effect at its full value once the fade-in ends.
		Host.RunFrames(60);
		// 59 steps, about 0.98 s, is well past the 0.5 s fade-in, yet the scale stays 1 and the
		// fade-out never runs.
		Assert.False(fade.enabled);
		Assert.Equal(1f, go.transform.localScale.x, 3);
	}

	[Fact]
	public void FadeCountsFixedStepsInScaledTime()
	{
		var go = new GameObject("Fx");
		var fade = go.AddComponent<CFxFadeScale>();
		fade.FadeInTime = 0.5f;
		Time.timeScale = 0.5f;
		try
		{
			// 30 frames at half speed are 15 fixed steps: half of the fade-in.
			Host.RunFrames(31);
			Assert.Equal(Mathf.Sin(0.25f * Mathf.PI), go.transform.localScale.x, 3);
		}
		finally { Time.timeScale = 1f; }
	}

	[Fact]
	public void LightAutoPosStartsBeforeItsFirstUpdate()
	{
		var parent = new GameObject("Projectile");
		var child = new GameObject("Light");
		child.transform.parent = parent.transform;
		child.AddComponent<Light>();
		var auto = child.AddComponent<CFxLightAutoPos>();
		auto.MaxDistance = 4f;

		// The first frame runs with the parent still at the origin, before it moves.
		Host.Frame();
		parent.transform.position = new Vector3(0, 0, 10);
		Host.Frame();

		// Held at most half of MaxDistance behind the parent, lighting the gap.
		Assert.Equal(new Vector3(0, 0, 8), child.transform.position);
		Assert.Equal(2f, child.GetComponent<Light>().range, 3);
	}

	[Fact]
	public void DelayedSpawnClonesThePrefabAfterItsDelay()
	{
		var prefab = new GameObject("Spark");
		var exploding = prefab.AddComponent<CExploding>();
		exploding.B = 0.75f;
		prefab.SetActive(false);

		var holder = new GameObject("Holder");
		var spawner = new GameObject("Spawner");
		spawner.transform.parent = holder.transform;
		spawner.transform.position = new Vector3(1, 2, 3);
		var spawn = spawner.AddComponent<CFxDelayedSpawn>();
		spawn.ObjectToSpawn = prefab;
		spawn.Delay = 0.5f;
		spawn.SpawnAsChild = true;

		// 19 steps are about 0.32 s, short of the 0.5 s delay, so the holder still has only the
		// spawner.
		Host.RunFrames(20);
		Assert.Equal(1, holder.transform.childCount);

		// After 39 steps (0.65 s) the clone has joined the spawner under the holder, as its second
		// child.
		Host.RunFrames(20);
		Assert.Equal(2, holder.transform.childCount);
		var clone = holder.transform.GetChild(1).gameObject;
		Assert.Equal("Spark(Clone)", clone.name);
		Assert.Equal(new Vector3(1, 2, 3), clone.transform.position);
		Assert.Equal(0.75f, clone.GetComponent<CExploding>().B);
		Assert.NotSame(exploding, clone.GetComponent<CExploding>());
	}

	[Fact]
	public void DelayedSpawnAsChildKeepsTheSpawnPointUnderAMovedParent()
	{
		var holder = new GameObject("Holder");
		holder.transform.position = new Vector3(10, 0, 0);
		var spawner = new GameObject("Spawner");
		spawner.transform.parent = holder.transform;
		// Set in world space after parenting, so the expected spawn point includes no holder
		// offset.
		spawner.transform.position = new Vector3(1, 2, 3);
		var spawn = spawner.AddComponent<CFxDelayedSpawn>();
		spawn.ObjectToSpawn = new GameObject("Spark");
		spawn.Delay = 0.5f;
		spawn.SpawnAsChild = true;

		Host.RunFrames(40);
		Assert.Equal(new Vector3(1, 2, 3), holder.transform.GetChild(1).position);
	}

	[Fact]
	public void ShaderAlphaFadeKeepsColourAndDestroysItsMaterialWithTheObject()
	{
		var go = new GameObject("Glow");
		var renderer = go.AddComponent<MeshRenderer>();
		renderer.material.SetColor("_Color", new Color(0.2f, 0.4f, 0.6f, 1f));
		var fade = go.AddComponent<CFxFadeShaderColorAlpha>();
		fade.FadeOutTime = 0.5f;

		// 15 steps are 0.25 s, half the 0.5 s fade-out: alpha falls from 1 to 0.5 while the colour
		// channels stay.
		Host.RunFrames(16);
		Material faded = renderer.material;
		Assert.Equal(0.5f, faded.GetColor("_Color").a, 3);
		Assert.Equal(0.4f, faded.GetColor("_Color").g, 3);

		Object.Destroy(go);
		Host.Frame();
		Assert.True(go == null);
		Assert.True(faded == null);
	}

	[Fact]
	public void StereoUpmixFillsCentreAndSurroundsPerLayout()
	{
		var upmix = new GameObject("Audio").AddComponent<CDspStereoUpmix>();
		MethodInfo filter = typeof(CDspStereoUpmix).GetMethod("OnAudioFilterRead", BindingFlags.Instance | BindingFlags.NonPublic);

		// 5.1: L R C LFE SL SR, the LFE slot left alone.
		float[] six = { 1f, 0.5f, 0f, 0.3f, 0f, 0f };
		filter.Invoke(upmix, new object[] { six, 6 });
		// With L 1 and R 0.5, both are scaled by 0.9; the centre is their mean, 0.675, and each
		// surround is 0.9 of its front side.
		Assert.Equal(new[] { 0.9f, 0.45f, 0.675f, 0.3f, 0.81f, 0.405f }, six, new Near());

		// Quad: L R SL SR, no centre.
		float[] four = { 1f, 0.5f, 0f, 0f, 0.2f, 0.4f, 0f, 0f };
		// The buffer holds two interleaved quad frames; the second (0.2, 0.4) gives 0.18 and 0.36
		// in front and 0.162 and 0.324 behind.
		filter.Invoke(upmix, new object[] { four, 4 });
		Assert.Equal(new[] { 0.9f, 0.45f, 0.81f, 0.405f, 0.18f, 0.36f, 0.162f, 0.324f }, four, new Near());
	}

	class Near : System.Collections.Generic.IEqualityComparer<float>
	{
		public bool Equals(float a, float b) { return System.Math.Abs(a - b) < 1e-5f; }
		/// <summary>
		/// Every value shares one hash code, so values that are close but not identical are still
		/// compared by Equals.
		/// </summary>
		public int GetHashCode(float f) { return 0; }
	}
}
