// Stand-in for Unity's audio (the engine is the game's host, not rebuilt here): nothing is heard; sources keep their settings and play for their clip's length in game time.
using System;

namespace UnityEngine
{
	public enum AudioSpeakerMode
	{
		Raw = 0,
		Mono = 1,
		Stereo = 2,
		Quad = 3,
		Surround = 4,
		Mode5point1 = 5,
		Mode7point1 = 6,
		Prologic = 7
	}

	public enum AudioDataLoadState
	{
		Unloaded = 0,
		Loading = 1,
		Loaded = 2,
		Failed = 3
	}

	public struct AudioConfiguration
	{
		public AudioSpeakerMode speakerMode;
	}

	public sealed class AudioSettings
	{
		static AudioConfiguration config = new AudioConfiguration { speakerMode = AudioSpeakerMode.Stereo };

		public static AudioSpeakerMode driverCapabilities { get { return AudioSpeakerMode.Stereo; } }
		public static AudioSpeakerMode speakerMode { get { return config.speakerMode; } }

		public static AudioConfiguration GetConfiguration() { return config; }

		public static bool Reset(AudioConfiguration configuration)
		{
			config = configuration;
			return true;
		}
	}

	// Blank clips are loaded at once and last one second.
	public sealed class AudioClip : Object
	{
		internal const float DefaultLength = 1f;

		float seconds = DefaultLength;
		AudioDataLoadState state = AudioDataLoadState.Loaded;

		internal AudioClip() { }

		// For the host's loaders (WWW): a clip of the given length and load state.
		internal AudioClip(string name, float length, AudioDataLoadState loadState)
		{
			this.name = name;
			seconds = length;
			state = loadState;
		}

		public float length { get { return seconds; } }
		public AudioDataLoadState loadState { get { return state; } }

		public bool LoadAudioData()
		{
			if (state == AudioDataLoadState.Unloaded)
				state = AudioDataLoadState.Loaded;
			return state == AudioDataLoadState.Loaded;
		}
	}

	public sealed class AudioListener : Behaviour
	{
		static float masterVolume = 1f;

		public AudioListener() { }

		public static float volume { get { return masterVolume; } set { masterVolume = value; } }
	}

	// Playing runs on Time.time: a source plays from its start position until its clip's length has
	// passed (for ever when looping); pausing holds the position.
	public sealed class AudioSource : Behaviour
	{
		AudioClip source;
		float sourceVolume = 1f, sourcePitch = 1f, blend;
		bool looping;
		int sourcePriority = 128;

		bool started, paused;
		float startPosition, startTime, pausedPosition;

		public AudioSource() { }

		public AudioClip clip
		{
			get { return source; }
			set { if (!ReferenceEquals(value, source)) { started = false; paused = false; startPosition = 0f; } source = value; }
		}

		public float volume { get { return sourceVolume; } set { sourceVolume = Math.Min(1f, Math.Max(0f, value)); } }
		public bool loop { get { return looping; } set { looping = value; } }
		public int priority { get { return sourcePriority; } set { sourcePriority = value; } }
		public float spatialBlend { get { return blend; } set { blend = Math.Min(1f, Math.Max(0f, value)); } }

		float ClipLength { get { return source != null ? source.length : 0f; } }

		// Where playback stands now; a finished one-shot is back at the start and no longer playing.
		float Position()
		{
			if (!started) return startPosition;
			if (paused) return pausedPosition;
			float p = startPosition + Math.Max(0f, Time.time - startTime) * Math.Abs(sourcePitch);
			float len = ClipLength;
			if (looping) return len > 0f ? p % len : 0f;
			if (p >= len) { started = false; startPosition = 0f; return 0f; }
			return p;
		}

		public bool isPlaying
		{
			get
			{
				if (source == null || !started || paused) return false;
				Position();
				return started;
			}
		}

		public float time
		{
			get { return Position(); }
			set
			{
				if (started && !paused) { startPosition = value; startTime = Time.time; }
				else if (started) pausedPosition = value;
				else startPosition = value;
			}
		}

		public void Play()
		{
			float from = started ? 0f : startPosition;
			started = source != null;
			paused = false;
			startPosition = from;
			startTime = Time.time;
		}

		public void Stop()
		{
			started = false;
			paused = false;
			startPosition = 0f;
		}

		public void Pause()
		{
			if (!started || paused) return;
			pausedPosition = Position();
			if (started) paused = true;
		}

		public void UnPause()
		{
			if (!paused) return;
			paused = false;
			startPosition = pausedPosition;
			startTime = Time.time;
		}
	}
}
