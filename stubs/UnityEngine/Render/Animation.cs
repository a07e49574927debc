// Stand-in for Unity's legacy Animation (the engine is the game's host, not rebuilt here): nothing moves; states keep what is set, and a one-shot clip counts as playing until its length has passed in game time.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum WrapMode
	{
		Default = 0,
		Once = 1,
		Clamp = 1,
		Loop = 2,
		PingPong = 4,
		ClampForever = 8
	}

	public enum AnimationBlendMode
	{
		Blend = 0,
		Additive = 1
	}

	public enum AnimationCullingType
	{
		AlwaysAnimate = 0,
		BasedOnRenderers = 1,
		BasedOnClipBounds = 2,
		BasedOnUserBounds = 3
	}

	// A blank clip lasts one second.
	public sealed class AnimationClip : Object
	{
		internal const float DefaultLength = 1f;

		float clipLength = DefaultLength;
		WrapMode clipWrap = WrapMode.Default;

		public AnimationClip() { }

		public float length { get { return clipLength; } }
		public WrapMode wrapMode { get { return clipWrap; } set { clipWrap = value; } }
	}

	public sealed class AnimationState : TrackedReference
	{
		internal Animation owner;
		string stateName;
		AnimationClip stateClip;
		bool stateEnabled;
		float stateTime, stateSpeed = 1f, stateWeight;
		WrapMode stateWrap;
		AnimationBlendMode stateBlend = AnimationBlendMode.Blend;

		// When the state last started playing (an enabled state plays), in game time.
		internal float startedAt;

		internal AnimationState(Animation owner, string name, AnimationClip clip)
		{
			this.owner = owner;
			stateName = name;
			stateClip = clip;
			stateWrap = clip != null ? clip.wrapMode : WrapMode.Default;
		}

		internal AnimationState CopyFor(Animation newOwner)
		{
			var s = (AnimationState)MemberwiseClone();
			s.owner = newOwner;
			return s;
		}

		public string name { get { return stateName; } }
		public AnimationClip clip { get { return stateClip; } internal set { stateClip = value; } }
		public float length { get { return stateClip != null ? stateClip.length : AnimationClip.DefaultLength; } }

		public bool enabled
		{
			get { owner.Tick(); return stateEnabled; }
			set { owner.Tick(); if (value && !stateEnabled) startedAt = Time.time; stateEnabled = value; }
		}

		public float time { get { owner.Tick(); return stateTime; } set { owner.Tick(); stateTime = value; startedAt = Time.time; } }
		public float normalizedTime { get { float l = length; return l > 0f ? time / l : 0f; } set { time = value * length; } }
		public float speed { get { return stateSpeed; } set { stateSpeed = value; } }
		public float weight { get { return stateWeight; } set { stateWeight = value; } }
		public WrapMode wrapMode { get { return stateWrap; } set { stateWrap = value; } }
		public AnimationBlendMode blendMode { get { return stateBlend; } set { stateBlend = value; } }

		bool Loops { get { return stateWrap == WrapMode.Loop || stateWrap == WrapMode.PingPong || stateWrap == WrapMode.ClampForever; } }

		// When a one-shot that is playing runs out (game time), or +infinity.
		internal float EndTime
		{
			get
			{
				if (!stateEnabled || Loops) return float.PositiveInfinity;
				float rate = Math.Abs(stateSpeed);
				if (rate == 0f) return float.PositiveInfinity;
				return startedAt + Math.Max(0f, length - stateTime) / rate;
			}
		}

		internal void Start(float at)
		{
			// Playing what already plays does not rewind it.
			if (!stateEnabled) { stateTime = 0f; startedAt = at; }
			stateEnabled = true;
			stateWeight = 1f;
		}

		// The engine stops and rewinds a state that is stopped or has run out.
		internal void Halt()
		{
			stateEnabled = false;
			stateTime = 0f;
		}

		internal bool IsPlaying { get { return stateEnabled; } }
	}

	public sealed class Animation : Behaviour, IEnumerable
	{
		List<AnimationState> states = new List<AnimationState>();
		List<AnimationState> queued = new List<AnimationState>();
		AnimationCullingType culling = AnimationCullingType.BasedOnRenderers;

		public Animation() { }

		// A copied object gets states of its own.
		internal override void OnCloned()
		{
			base.OnCloned();
			var map = new Dictionary<AnimationState, AnimationState>();
			var copies = new List<AnimationState>();
			foreach (AnimationState s in states) { AnimationState c = s.CopyFor(this); map[s] = c; copies.Add(c); }
			states = copies;
			var q = new List<AnimationState>();
			foreach (AnimationState s in queued) if (map.ContainsKey(s)) q.Add(map[s]);
			queued = q;
		}

		public AnimationCullingType cullingType { get { return culling; } set { culling = value; } }

		AnimationState Find(string name)
		{
			foreach (AnimationState s in states)
				if (s.name == name) return s;
			return null;
		}

		// A name never added gets a blank one-second state on first use, so the code driving a
		// placeholder model runs on.
		public AnimationState this[string name]
		{
			get
			{
				if (name == null) return null;
				AnimationState s = Find(name);
				if (s == null)
				{
					AnimationClip clip = new AnimationClip();
					clip.name = name;
					s = new AnimationState(this, name, clip);
					states.Add(s);
				}
				return s;
			}
		}

		public void AddClip(AnimationClip clip, string newName)
		{
			AnimationState s = Find(newName);
			if (s != null) s.clip = clip;
			else states.Add(new AnimationState(this, newName, clip));
		}

		public int GetClipCount() { return states.Count; }

		public IEnumerator GetEnumerator()
		{
			Tick();
			return states.ToArray().GetEnumerator();
		}

		public bool isPlaying
		{
			get
			{
				Tick();
				foreach (AnimationState s in states) if (s.IsPlaying) return true;
				return false;
			}
		}

		public bool IsPlaying(string name)
		{
			Tick();
			AnimationState s = name != null ? Find(name) : null;
			return s != null && s.IsPlaying;
		}

		public bool Play(string animation)
		{
			AnimationState s = this[animation];
			if (s == null) return false;
			Tick();
			queued.Clear();
			foreach (AnimationState o in states) if (o != s && o.IsPlaying) o.Halt();
			s.Start(Time.time);
			return true;
		}

		// The fade is not modelled: the new state takes over at once.
		public void CrossFade(string animation, float fadeLength)
		{
			Play(animation);
		}

		// Starts when what plays now has run out (at once if nothing plays).
		public AnimationState CrossFadeQueued(string animation, float fadeLength)
		{
			AnimationState s = this[animation];
			if (s == null) return null;
			if (!isPlaying) { Play(animation); return s; }
			queued.Add(s);
			return s;
		}

		public void Stop(string name)
		{
			AnimationState s = name != null ? Find(name) : null;
			if (s == null) return;
			Tick();
			s.Halt();
			queued.Remove(s);
		}

		// Brings the states up to the present game time: one-shots that ran out stop, and the next
		// queued state starts when they did.
		internal void Tick()
		{
			float now = Time.time;
			for (int guard = 0; guard < 64; guard++)
			{
				float end = float.NegativeInfinity;
				bool anyPlaying = false;
				foreach (AnimationState s in states)
				{
					if (!s.IsPlaying) continue;
					float e = s.EndTime;
					if (e <= now) { s.Halt(); end = Math.Max(end, e); }
					else anyPlaying = true;
				}
				if (anyPlaying || queued.Count == 0 || end == float.NegativeInfinity) return;
				AnimationState next = queued[0];
				queued.RemoveAt(0);
				foreach (AnimationState o in states) if (o != next && o.IsPlaying) o.Halt();
				next.Start(end);
			}
		}
	}
}
