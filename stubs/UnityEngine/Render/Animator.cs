// Stand-in for Unity's Animator (Mecanim) (the engine is the game's host, not rebuilt here): nothing moves; parameters are kept, and the state last played runs on game time (one second long) through its cross-fade.
using System;
using System.Collections.Generic;
using System.Text;

namespace UnityEngine
{
	public class RuntimeAnimatorController : Object
	{
		internal RuntimeAnimatorController() { }
	}

	public sealed class AnimatorOverrideController : RuntimeAnimatorController
	{
		RuntimeAnimatorController baseController;
		Dictionary<string, AnimationClip> overrides = new Dictionary<string, AnimationClip>();

		public AnimatorOverrideController() { }

		public RuntimeAnimatorController runtimeAnimatorController { get { return baseController; } set { baseController = value; } }

		// The clip that replaces the base controller's clip of this name (null when none does).
		public AnimationClip this[string name]
		{
			get { AnimationClip c; return name != null && overrides.TryGetValue(name, out c) ? c : null; }
			set { if (name != null) overrides[name] = value; }
		}
	}

	public sealed class Avatar : Object
	{
		internal Avatar() { }

		/// <summary>
		/// Always false in this stub, whatever the avatar; Unity reports whether the avatar is
		/// humanoid.
		/// </summary>
		public bool isHuman { get { return false; } }
	}

	public struct AnimatorStateInfo
	{
		int fullPath, shortName;
		float normalized, stateLength;
		bool looping;

		internal AnimatorStateInfo(int fullPathHash, int shortNameHash, float normalizedTime, float length, bool loop)
		{
			fullPath = fullPathHash; shortName = shortNameHash; normalized = normalizedTime; stateLength = length; looping = loop;
		}

		public int fullPathHash { get { return fullPath; } }
		public float normalizedTime { get { return normalized; } }
		public float length { get { return stateLength; } }
		public bool loop { get { return looping; } }
	}

	public class Animator : Behaviour
	{
		// The layers of the controllers the game plays by hash ("Base.<state>", "Legs.<state>").
		internal static readonly string[] LayerNames = { "Base", "Legs" };
		const float StateLength = 1f;

		static readonly Dictionary<int, string> names = new Dictionary<int, string>();
		static uint[] crcTable;

		sealed class Layer
		{
			public float weight;
			public int state;              // as played: a short or a full-path hash; 0 = none yet
			public float stateStart, stateFrom;
			public int next;               // 0 = no cross-fade running
			public float nextStart, nextFrom, nextEnd;
			public Layer Copy() { return (Layer)MemberwiseClone(); }
		}

		Dictionary<int, float> floats = new Dictionary<int, float>();
		Dictionary<int, bool> bools = new Dictionary<int, bool>();
		Dictionary<int, Layer> layers = new Dictionary<int, Layer>();
		RuntimeAnimatorController controller;
		Avatar animatorAvatar;
		bool rootMotion = true;
		float animatorSpeed = 1f;

		public Animator() { }

		internal override void OnCloned()
		{
			base.OnCloned();
			var copy = new Dictionary<int, Layer>();
			foreach (KeyValuePair<int, Layer> kv in layers) copy[kv.Key] = kv.Value.Copy();
			layers = copy;
		}

		// A stable hash of the name (CRC-32 of its UTF-8 bytes); the name is remembered so state
		// hashes can be turned into full paths.
		public static int StringToHash(string name)
		{
			if (name == null) name = "";
			if (crcTable == null)
			{
				var t = new uint[256];
				for (uint i = 0; i < 256; i++)
				{
					uint c = i;
					for (int k = 0; k < 8; k++) c = (c & 1) != 0 ? 0xEDB88320u ^ (c >> 1) : c >> 1;
					t[i] = c;
				}
				crcTable = t;
			}
			uint crc = 0xFFFFFFFFu;
			foreach (byte b in Encoding.UTF8.GetBytes(name)) crc = crcTable[(crc ^ b) & 0xFF] ^ (crc >> 8);
			int h = (int)(crc ^ 0xFFFFFFFFu);
			lock (names) names[h] = name;
			return h;
		}

		public RuntimeAnimatorController runtimeAnimatorController { get { return controller; } set { controller = value; } }
		public Avatar avatar { get { return animatorAvatar; } set { animatorAvatar = value; } }
		public bool applyRootMotion { get { return rootMotion; } set { rootMotion = value; } }

		/// <summary>
		/// Two layers whenever any controller is set, here; Unity counts the layers the assigned
		/// controller actually has.
		/// </summary>
		public int layerCount { get { return controller != null ? LayerNames.Length : 0; } }

		// ---- parameters ----

		public void SetFloat(int id, float value) { floats[id] = value; }
		public float GetFloat(string name) { return GetFloat(StringToHash(name)); }
		public float GetFloat(int id) { float v; return floats.TryGetValue(id, out v) ? v : 0f; }

		public void SetBool(int id, bool value) { bools[id] = value; }

		// ---- layers and states ----

		Layer GetLayer(int index)
		{
			// A negative index, including the default -1 of Play and CrossFade, is taken as layer
			// 0 here; Unity plays such a call on the first layer that holds the state.
			if (index < 0) index = 0;
			Layer l;
			if (!layers.TryGetValue(index, out l))
			{
				l = new Layer();
				l.weight = index == 0 ? 1f : 0f;
				layers[index] = l;
			}
			// A cross-fade that has run its course leaves its target as the current state.
			if (l.next != 0 && Time.time >= l.nextEnd)
			{
				l.state = l.next; l.stateStart = l.nextStart; l.stateFrom = l.nextFrom;
				l.next = 0;
			}
			return l;
		}

		public float GetLayerWeight(int layerIndex) { return GetLayer(layerIndex).weight; }
		public void SetLayerWeight(int layerIndex, float weight) { if (layerIndex != 0) GetLayer(layerIndex).weight = weight; }

		static float From(float normalizedTime) { return float.IsInfinity(normalizedTime) || float.IsNaN(normalizedTime) ? 0f : normalizedTime; }

		public void Play(string stateName, int layer = -1, float normalizedTime = float.NegativeInfinity)
		{
			Play(StringToHash(stateName), layer, normalizedTime);
		}

		public void Play(int stateNameHash, int layer = -1, float normalizedTime = float.NegativeInfinity)
		{
			Layer l = GetLayer(layer);
			l.state = stateNameHash;
			l.stateStart = Time.time;
			l.stateFrom = From(normalizedTime);
			l.next = 0;
		}

		public void CrossFade(string stateName, float transitionDuration, int layer = -1, float normalizedTime = float.NegativeInfinity)
		{
			CrossFade(StringToHash(stateName), transitionDuration, layer, normalizedTime);
		}

		// The duration is a fraction of the current state's length.
		public void CrossFade(int stateNameHash, float transitionDuration, int layer = -1, float normalizedTime = float.NegativeInfinity)
		{
			if (transitionDuration <= 0f) { Play(stateNameHash, layer, normalizedTime); return; }
			Layer l = GetLayer(layer);
			l.next = stateNameHash;
			l.nextStart = Time.time;
			l.nextFrom = From(normalizedTime);
			l.nextEnd = Time.time + transitionDuration * StateLength;
		}

		public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
		{
			Layer l = GetLayer(layerIndex);
			return Info(layerIndex, l.state, l.stateStart, l.stateFrom);
		}

		// Empty (hash 0) unless a cross-fade is running.
		public AnimatorStateInfo GetNextAnimatorStateInfo(int layerIndex)
		{
			Layer l = GetLayer(layerIndex);
			if (l.next == 0) return new AnimatorStateInfo();
			return Info(layerIndex, l.next, l.nextStart, l.nextFrom);
		}

		AnimatorStateInfo Info(int layerIndex, int hash, float start, float from)
		{
			float t = from + Math.Max(0f, Time.time - start) * animatorSpeed / StateLength;
			if (hash == 0) return new AnimatorStateInfo(0, 0, t, StateLength, false);
			string name;
			lock (names) names.TryGetValue(hash, out name);
			int full = hash, shortHash = hash;
			if (name != null)
			{
				int dot = name.LastIndexOf('.');
				if (dot >= 0) shortHash = StringToHash(name.Substring(dot + 1));
				else full = StringToHash((layerIndex >= 0 && layerIndex < LayerNames.Length ? LayerNames[layerIndex] : LayerNames[0]) + "." + name);
			}
			// Every state is reported as one second long and never looping in this stub, with its
			// normalized time growing from its start by game time times speed; Unity reports the
			// clip's real length and loop setting.
			return new AnimatorStateInfo(full, shortHash, t, StateLength, false);
		}
	}
}
