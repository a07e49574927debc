/*
 * Manages a fixed pool of Unity AudioSource channels for sound effects, plus one music or ambience
 * track and a second source used to cross-fade it. Sound names are resolved through an INI file
 * into cached CSound sets, using per-object sections, Redir chains and a family fallback. Each set
 * holds weighted variants that are loaded lazily from loose .ogg, .wav or .mp3 files, or from
 * Resources. Init must run before any other call: it builds the channel array, whose last two
 * entries are the track and fade-out slots, and reads volumes and the speaker mode. Play picks or
 * reuses a channel and can parent it to an entity, and CChannel.Play delays the start until the
 * clip data has loaded. Save and Load write and restore every channel except the fade-out one,
 * using a versioned layout.
 */
using System.Collections;
using System.Collections.Generic;
using System.Globalization;

using UnityEngine;

/** Game sound manager.
 *
 */
class CSoundEngine
{
    /// <summary>
    /// Multiplier applied to byy for every non-menu track in GetCurrentTrackVolume; with byy at its
    /// default 0.6 the ambience plays at 0.24.
    /// </summary>
    internal static float  AMBIENCE_RATE      = 0.4f;
    internal static float  m_AmbienceScale    = 1.0f;	// "Audio","AmbienceScale" (read by CGame.StaticInit)
    /// <summary>
    /// Replaced in Init by the Audio GruntVol setting, whose default there is 0.8 rather than this
    /// initializer.
    /// </summary>
    internal static float  GRUNT_RATE         = 0.9f;
    /// <summary>
    /// The position in this array is the integer speaker mode stored in SPEAKER_MODE and in
    /// settings; SetSpeakerMode compares the enum values against Quad, so entries from Quad onward
    /// enable the upmix filter.
    /// </summary>
    internal static AudioSpeakerMode[] SPEAKER_MODES
        = new AudioSpeakerMode[] { AudioSpeakerMode.Mono, AudioSpeakerMode.Stereo, AudioSpeakerMode.Quad, AudioSpeakerMode.Surround, AudioSpeakerMode.Mode5point1, AudioSpeakerMode.Mode7point1 };

    /** Class to manage sound channels.
     *
     */
    internal class CChannel
    {
        /// <summary>
        /// Child GameObject carrying the channel; it is reparented to a bound entity or back under
        /// GEngine.
        /// </summary>
        internal GameObject                 Obj;
        /// <summary>
        /// ObjName, ClipName and ObjFamily are the lookup keys the channel was last played with;
        /// Stop matches on all three, and Load uses them to resolve the clip again.
        /// </summary>
        internal string                     ObjName;
        internal string                     ClipName;
        internal string                     ObjFamily;

        /// <summary>
        /// Entity the channel follows; a null Ent means the channel is unbound, which is what
        /// CHANNEL_USED counts against.
        /// </summary>
        internal CBoundObj                  BoundToObj;

        /// <summary>
        /// CanPause marks channels that Pause may pause or clear; IsPaused is kept by CChannel.Play
        /// and Pause so that a paused source still reads as busy.
        /// </summary>
        internal bool                       CanPause;
        internal bool                       IsPaused;
        /// <summary>
        /// When false, a later bound Play on the same entity skips this channel instead of taking
        /// it over.
        /// </summary>
        internal bool                       Replace;

        /// <summary>
        /// PlayTrack swaps this reference between the track and fade-out channels, so it can belong
        /// to a different GameObject than Obj.
        /// </summary>
        internal AudioSource                ASource;

        /// <summary>
        /// A channel counts as busy while paused, while playing, or while its clip is still
        /// loading, so the engine's Play will not hand out a channel whose delayed start is still
        /// pending.
        /// </summary>
        internal bool IsBusy()
        {
                                                return IsPaused ||
                                                        (ASource.isPlaying ||
                                                            (null != ASource.clip &&
                                                                ASource.clip.loadState == AudioDataLoadState.Loading));
        }

        /// <summary>
        /// Clears IsPaused as well, because a stopped source left flagged as paused would stay busy
        /// forever.
        /// </summary>
        internal void Stop()
        {
            ASource.Stop();
            IsPaused = false;
        }

        /// <summary>
        /// If the clip is not ready, this starts loading when needed and hands the start to
        /// PlayOnceLoaded, which calls back here once loading ends. Otherwise it plays and, if the
        /// game is paused and the sound is pauseable, pauses at once.
        /// </summary>
        internal void Play(bool Pauseable)
        {
            if (null == ASource.clip)
                return;
            
            if (ASource.clip.loadState == AudioDataLoadState.Loading ||
                    ASource.clip.loadState == AudioDataLoadState.Unloaded)
            {
                if (ASource.clip.loadState == AudioDataLoadState.Unloaded)
                    ASource.clip.LoadAudioData();
				CGame.Get().StartCoroutine(PlayOnceLoaded(Pauseable));
            }
            else
            {
                ASource.Play();
                // Starting and then pausing at once keeps the source busy, and the engine's
                // Pause(false) later resumes it with the others.
                if (CGame.Get().ActivePaused() && Pauseable)
                {
                    ASource.Pause();
                    IsPaused = true;
                }
                else
                    IsPaused = false;
            }
        }

		/// <summary>
		/// Polls once per frame. A Failed state also ends the wait, and the re-entered Play then
		/// calls AudioSource.Play directly, since Failed is neither Loading nor Unloaded.
		/// </summary>
		internal IEnumerator PlayOnceLoaded(bool Pauseable)
		{
            while (ASource.clip.loadState != AudioDataLoadState.Loaded && ASource.clip.loadState != AudioDataLoadState.Failed)
			{
				yield return null;
			}
            Play(Pauseable);
		}
    }

    /** Class to manage a sound and its variations.
     *
     */
    internal class CSound
    {
        private const int       MFV                               = 1000;		// Multi Factor Value enable per mile decimal.

        /// <summary>
        /// One variant of a sound: its file name, its relative weight (Chance) and its volume
        /// factor.
        /// </summary>
        internal class  CClip
        {
            internal string             FileName;
            internal int                Chance;
            internal float              Vol;
            internal AudioClip          Clip;

            /// <summary>
            /// Loads the clip from Sounds/ on first use and keeps it; a failed load leaves Clip
            /// null, so the next call tries again. The caller's volume is multiplied in place, e.g.
            /// 0.8 with Vol 0.5 becomes 0.4.
            /// </summary>
            internal AudioClip GetClip(ref float Volume)
            {
                if (null == Clip)
                    Clip                                      = LoadClip(FileName);
                Volume                                      *= Vol;
                return Clip;
            }
        }

        /// <summary>
        /// The variants and the sum of their chances; GetClip draws within ChanceTotal.
        /// </summary>
        internal CClip[]            Clip;
        private int                 ChanceTotal;


        /// <summary>
        /// Parses a list such as Shot1 0.5 2,Shot2 by splitting entries on commas and fields on
        /// spaces, read as file, volume and chance. Here Shot1 gets Vol 0.5 and Chance 2000, Shot2
        /// gets the defaults Vol 1 and Chance 1000, and ChanceTotal becomes 3000.
        /// </summary>
        internal CSound(string ClipFileName)
        {
            string[]                    parse;
            parse                                           = CToo.GetToken(ClipFileName, ',');

            Clip                                            = new CClip[parse.Length];
            for (int i = 0; i < parse.Length; ++i)
            {
                string[]        info;
                info                                        = CToo.GetToken(parse[i], ' ');
                Clip[i]                                     = new CClip();
                Clip[i].FileName                            = info[0];
                Clip[i].Chance                              = MFV;
                Clip[i].Vol                                 = 1.0f;

                if (2 <= info.Length)
                {
                    // A volume of "." keeps the default 1, so a chance can be given without a
                    // volume; a bad number logs a warning, and TryParse then leaves Vol at 0.
                    if (info[1] != "." && !float.TryParse(info[1], NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out Clip[i].Vol))
                        Debug.LogWarning("'" + info[1] + "' isn't a number in '" + ClipFileName + "'");

                    if (3 <= info.Length)
                    {
                        float   Per;
                        // The chance is scaled by MFV and floored at 1, so 0.0005 or a negative
                        // value still gives weight 1 and a variant never drops out of the draw; a
                        // bad number keeps 1000.
                        if (float.TryParse(info[2], NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out Per))	
                            Clip[i].Chance                      = (int)Mathf.Max(1, Per * MFV);
						else
                            Debug.LogWarning("'" + info[2] + "' isn't a number in '" + ClipFileName + "'");
                    }
                }
                ChanceTotal                                 += Clip[i].Chance;
            }
        }

        /// <summary>
        /// Wraps an already loaded clip. Chance and ChanceTotal stay zero, which GetClip never
        /// reads, because it takes the single-entry shortcut.
        /// </summary>
        internal CSound(AudioClip SingleClip)
        {
            Clip                                            = new CClip[1];
            Clip[0]                                         = new CClip();
            Clip[0].Clip                                    = SingleClip;
            Clip[0].Vol                                     = 1.0f;
        }

        internal AudioClip GetClip(ref float Volume)
        {
            if (1 == Clip.Length)                   // Fast shortchcut
                return Clip[0].GetClip(ref Volume);

            int                         i;
            // Walks the variants, subtracting each chance until the remainder fits. With chances
            // 2000 and 1000 and a draw of 2500, the first test leaves 500 and the second variant
            // is picked.
            float                       rand           = CGame.GetRand(ChanceTotal);
            for (i = 0; rand > Clip[i].Chance; rand -= Clip[i].Chance, ++i) {}
            return Clip[i].GetClip(ref Volume);
        }
    }

        /// <summary>
        /// Value an INI key can hold to declare a sound deliberately absent; GetRandomSound then
        /// stops looking and logs no warning.
        /// </summary>
        internal const string                                   NONE = "<None>";
        /// <summary>
        /// Prefix of the GameObject names of the effect channels, followed by their index.
        /// </summary>
        internal const string                                   CHANNELNAME     = "Channel#";
    /// <summary>
    /// Size of bzc, which Init fills from the Male and Female keys of the Voices section.
    /// </summary>
    internal const int                                          VOICE_COUNT     = 2;
    /// <summary>
    /// Redir lookups end when the counter reaches this value, so at most nine redirections are
    /// followed.
    /// </summary>
    private const int                                           MAX_RECURSE     = 10;
    /// <summary>
    /// Parsed Sound.ini, loaded once on the first Init.
    /// </summary>
    internal static CTooIni                                     CONFIG;
    /// <summary>
    /// Cache keyed by object name, then clip name. Null results are stored too, so a missing sound
    /// is looked up and warned about only once.
    /// </summary>
    private static Dictionary<string, Dictionary<string, CSound>> SOUND;

    /// <summary>
    /// Parent of every channel object while it is not bound to an entity.
    /// </summary>
    internal static GameObject                                  GEngine;

    // FX Channels
    internal static CChannel[]                                  CHANNEL;
    /// <summary>
    /// Highest index reached by the free-channel search in Play; it equals CHANNEL_MAX once a
    /// search has found no free channel.
    /// </summary>
    internal static int                                         CHANNEL_PEAK;
    /// <summary>
    /// Number of effect channels currently bound to an entity, kept by Play, Unbound and Load;
    /// Unbound does nothing while it is zero.
    /// </summary>
    internal static int                                         CHANNEL_USED;
    internal static int                                         CHANNEL_MAX;                // The number of channels available for sounds

    // Music Channels
    internal static float                                       byy             = 0.6f;

    /// <summary>
    /// Volume of the MENU track; other tracks use byy times AMBIENCE_RATE.
    /// </summary>
    internal static float                                       MUSIC_VOLUME    = 1.0f;
    internal static string[][]                                  bzc;
    /// <summary>
    /// Copy of the device configuration that SetSpeakerMode edits and applies with
    /// AudioSettings.Reset.
    /// </summary>
    internal static AudioConfiguration                          AUDIO_CONFIGURATION;

    /// <summary>
    /// SPEAKER_MODE is the current index into SPEAKER_MODES; SPEAKER_MODE_MAX is the index of the
    /// driver's capability and serves as the default setting.
    /// </summary>
    internal static int                                         SPEAKER_MODE;
    internal static int                                         SPEAKER_MODE_MAX;
    /// <summary>
    /// The cross-fade started by PlayTrack, kept so that a new track change can stop a fade that is
    /// still running.
    /// </summary>
    private static Coroutine  FadingCoRoutine                   = null;

    /// <summary>
    /// Extensions LoadClip tries in this order before it falls back to Resources.
    /// </summary>
    private static string[]   ANIMATION_EXTENSION = new string[] { ".ogg", ".wav", ".mp3" };
    /// <summary>
    /// Kind of track on the track channel; only MENU changes the volume rule in
    /// GetCurrentTrackVolume.
    /// </summary>
    internal enum   TRACK
    {
        MENU,
        GAME,
        HUD,
    };
    internal static TRACK                                       TRACK_CHANNEL_INDEX;

    /** Save to the ASF file the state of all the channels that are playing.
     *
     */
    internal static void Save(CTooFile Fp)
    {
        // Writing -2 marks layout version 2; Load reads a negative first byte as a version, while
        // the older layout began directly with the channel count. The loop covers the effect
        // channels and the track, but not the fade-out slot.
        int V               = -2;
        Fp.WriteByte((byte)V);

        Fp.WriteByte((byte)CHANNEL_USED);

        for (int i = 0; CHANNEL.Length - 1 > i; ++i)
        {
            CChannel        sound           = CHANNEL[i];
            bool            B               = sound.IsBusy();
            bool            IsTrack         = i == GetTrackIndex();

                            // A busy flag is written for every channel, but the details follow
                            // only for busy channels and for the track slot, which always saves
                            // its name so Load can compare it.
                            Fp.WriteBool(B);
            if (B || IsTrack)
            {
                if (!IsTrack)
                {
                    Fp.WriteString(sound.ObjName);
                    Fp.WriteString(sound.ClipName);
                    Fp.WriteString(sound.ObjFamily != null ? sound.ObjFamily : "");
                    // LoadClip sets a loaded file's clip name to its full path, so saving it lets
                    // Load reload that file rather than draw a random variant.
                    Fp.WriteString(sound.ASource.clip != null && sound.ASource.clip.name != null ? sound.ASource.clip.name : "");
                }
                else
                {
                    Fp.WriteString((string)      sound.ClipName                               != null ? sound.ClipName : "");
                }
                Fp.WriteBool(sound.CanPause);
                Fp.WriteBool(sound.Replace);
                Fp.WriteFloat(sound.ASource.time);
                // The track slot stores its track kind where effect channels store their volume;
                // Load works out the track volume again instead.
                if (IsTrack)
                {
                    Fp.WriteInt((int)TRACK_CHANNEL_INDEX);
                }
                else
                {
                    Fp.WriteFloat(sound.ASource.volume);
                }

                Fp.WriteBool     (sound.ASource.loop);
            }

            // The binding and local position are written for every channel, busy or not, so Load
            // can read a fixed sequence.
            sound.BoundToObj.Save(Fp);
            Fp.Write(sound.ASource.transform.localPosition);
        }
    }

    /// <summary>  Load the audio volume , channels from the ASF file.
    /// </summary>
                    internal static void Load(CTooFile Fp)
    {
        // A negative byte is a version (2 from Save) followed by the channel count; a non-negative
        // byte is the count itself from the versionless layout, treated as version 0. Version 1
        // and up adds the clip file name, and version 2 and up adds the Replace flag.
        int LoadSliceVersion                                = (sbyte)Fp.ReadByte();
        if (0 > LoadSliceVersion)
        {
            LoadSliceVersion                                = -LoadSliceVersion;
            CHANNEL_USED                                      = Fp.ReadByte();
        }
        else
        {
            CHANNEL_USED                                      = LoadSliceVersion;
            LoadSliceVersion                                = 0;
        }

        for (int i = 0; CHANNEL.Length - 1 > i; ++i)
        {
            CChannel        sound                           = CHANNEL[i];

            bool            B                               = Fp.ReadBool();
            bool            isTrack                         = i == GetTrackIndex();
            bool            NewSoundAvailable               = true;
            if (B || isTrack)
            {
                if (!isTrack)
                {
                    sound.ObjName                           = Fp.ReadString();
                    sound.ClipName                          = Fp.ReadString();
                    sound.ObjFamily                         = Fp.ReadString();
                    if (0 == sound.ObjFamily.Length)
                            sound.ObjFamily                 = null;

                    string  MP3                             = string.Empty;
                    // With no saved file name, from older data or an empty name, the clip is
                    // resolved again from the names, which may pick a different random variant.
                    if (0 < LoadSliceVersion)
                        MP3                                 = Fp.ReadString();
                    if (0 < MP3.Length)
                    {
                            sound.ASource.clip              = LoadClip(CTooFile.GetName(MP3), false);
                    }
                    else
                    {
                        sound.ASource.clip                  = GetClip(sound.ObjName, sound.ClipName, sound.ObjFamily);
                    }
                }
                else
                {
                    string  ClipName                        = Fp.ReadString();
                    // If the saved track is the one already loaded, NewSoundAvailable becomes
                    // false, so the track keeps playing from its current position, and the saved
                    // time is read and discarded below.
                    if (ClipName != sound.ClipName)
                    {
                        sound.ClipName                      = ClipName;
                    }
                    else
                        NewSoundAvailable                   = false;
                }
                sound.CanPause                              = Fp.ReadBool();
                // Data older than version 2 has no Replace flag, so it defaults to true.
                sound.Replace                               = 1 < LoadSliceVersion ? Fp.ReadBool() : true;

                if (NewSoundAvailable)
                {
                    sound.ASource.time                      = Fp.ReadFloat();
                }
                else
                {
                    Fp.ReadFloat();
                }
                if (!isTrack)
                {
                    sound.ASource.volume                    = Fp.ReadFloat();
                }
                else
                {
                    TRACK_CHANNEL_INDEX                       = (TRACK)Fp.ReadInt();
                }
                    sound.ASource.loop                      = Fp.ReadBool();
                if (isTrack)
                {
                    // The saved track kind was read to keep the stream aligned, but it is
                    // overwritten with GAME here, so a restored track always uses the ambience
                    // volume.
                    TRACK_CHANNEL_INDEX                       = TRACK.GAME;
                    sound.ASource.volume                    = GetCurrentTrackVolume();

                    // A track at zero volume stays stopped, and its clip is not loaded.
                    B                                       = !CMath.IsZero(sound.ASource.volume);
                    if (B && 0 < sound.ClipName.Length && NewSoundAvailable)
                    {
                        sound.ASource.clip                  = LoadClip(sound.ClipName, true);
                    }
                }
            }
            // A failed binding restore stops the channel even if it was busy.
            if (!sound.BoundToObj.Load(Fp))
                B                                           = false;

            // The channel object follows its restored entity, or goes back under GEngine, before
            // its saved local position is applied.
            if (null != sound.BoundToObj.Ent)
            {
                sound.Obj.transform.parent                  = sound.BoundToObj.Ent.transform;
            }
            else
            {
                sound.Obj.transform.parent                  = GEngine.transform;
            }
            sound.Obj.transform.localPosition               = Fp.ReadVector3();

            // An unchanged track is not touched, so it is neither restarted nor stopped.
            if (NewSoundAvailable) 
            {
                if (B)
                {
                    sound.ASource.Play();
                }
                else
                {
                    sound.ASource.Stop();
                }
            }
        }
    }

    /** Initialise the sound system.
     *
     */
    internal static void                            Init(int MaxChannel = 16)
    {
        // Read INI file
        if (null == CONFIG)
        {
            // The config, cache and voice lists are built only on the first Init; the channels are
            // built again on every call.
            CONFIG                                              =   new CTooIni("Ini/Sound.ini", true);
            SOUND                                               =   new Dictionary<string, Dictionary<string, CSound>>();

            bzc                                                 =   new string[VOICE_COUNT][];
            bzc[0] = CToo.GetToken(CONFIG.GetString("Voices", "Male"          , "01"), ',');
            bzc[1] = CToo.GetToken(CONFIG.GetString("Voices", "Female"        , "01"), ',');
        }

        // Init chanels
        GEngine                                                 = new GameObject("SoundEngine");
        CHANNEL                                                 = new CChannel[MaxChannel + 2];		// Two more for the ambience and its fade out.

        Object  AudioSourcePrefab                               = Resources.Load("Env/AudioSource", typeof(GameObject));
        	Debug.Log("Initialising Sound with " + MaxChannel + " Channels");
        for (int i = 0; i < CHANNEL.Length; ++i)
        {
            CHANNEL[i]                                          = new CChannel();
            GameObject      Obj                                 = Object.Instantiate(AudioSourcePrefab) as GameObject;
            CHANNEL[i].Obj                                      = Obj;
            Obj.transform.parent                                = GEngine.transform;
            // Indices below MaxChannel are effect channels; MaxChannel is the track, named
            // Ambience, and MaxChannel plus one is the fade-out slot, and only these two get the
            // stereo upmix filter.
            if (i<MaxChannel)
            {
                Obj.name                                        = CHANNELNAME + i;
            }
            else
            {
                Obj.name                                        = (i == (CHANNEL.Length - 1)) ? "FadingOut" : "Ambience";
                Obj.AddComponent<CDspStereoUpmix>();
            }
            CHANNEL[i].ASource                                  = Obj.GetComponent<AudioSource>();
            // Effect channels start at priority 50; PlayTrack sets the track source to 0.
            CHANNEL[i].ASource.priority                         = 50;
            CHANNEL[i].BoundToObj                               = new CBoundObj();
        }
            CHANNEL_USED                                        = 0;
            // CHANNEL_MAX leaves out the two track slots, so every effect-channel loop stops
            // before them.
            CHANNEL_MAX                                         = CHANNEL.Length - 2;

            CBoundObj.NULL                                      = new CBoundObj();

        // Load sound volumes
        AudioListener.volume                                    = CGame.ajn.GetFloat("Audio", "MasterVol" ,1.0f);
        // Volumes come from the Audio section of ajn; byy is the ambience level used by
        // GetCurrentTrackVolume.
        byy                                                     = CGame.ajn.GetFloat("Audio", "AmbienceVol"           ,0.6f);
        MUSIC_VOLUME                                            = CGame.ajn.GetFloat("Audio", "MusicVol"              ,1.0f);
        GRUNT_RATE                                              = CGame.ajn.GetFloat("Audio", "GruntVol"              ,0.8f);
		
		// Runs last, because SetSpeakerMode reaches the upmix filters on the track and fade-out
		// channels created above.
		InitSpeakerMode();
    }
    
    /// <summary>
    /// Records the current and the maximum modes, then applies the saved mode, defaulting to the
    /// driver maximum, without persisting it or restarting the track.
    /// </summary>
    private static void InitSpeakerMode()
    {
        AUDIO_CONFIGURATION                     = AudioSettings.GetConfiguration();
        SPEAKER_MODE                            = GetSpeakerMode(AUDIO_CONFIGURATION.speakerMode);
        SPEAKER_MODE_MAX                        = GetSpeakerMode(AudioSettings.driverCapabilities);
        SetSpeakerMode(CGame.ajn.GetInt("Audio", "SpeakerMode", SPEAKER_MODE_MAX), false);
    }

    /// <summary>
    /// Maps a Unity speaker mode to its index in SPEAKER_MODES; an unlisted mode fails the assert
    /// and falls back to index 0, which is Mono.
    /// </summary>
    private static int  GetSpeakerMode(AudioSpeakerMode Mode)
    {
        for (int i = 0; i < SPEAKER_MODES.Length; i++)
        {
            if (SPEAKER_MODES[i] == Mode)
                return i;
        }
        CAssert.Check(false, string.Format("Not a supported Speaker Mode '{0}' ?!?", Mode) );
        return 0;
    }
    /// <summary>
    /// The upmix filters are updated before the early return, so the call from InitSpeakerMode sets
    /// them even when the mode is unchanged. Otherwise the device is reset with the new mode; when
    /// RestartAmbience is set, the choice is also saved, the current track is forced to start again
    /// and Display is called on every node in the visible-cell chain.
    /// </summary>
    internal static void                            SetSpeakerMode(int Mode, bool RestartAmbience = true)
    {
        GetTrack().ASource.GetComponent<CDspStereoUpmix>().enabled
                = (int)SPEAKER_MODES[Mode] >= (int)AudioSpeakerMode.Quad;
        GetFadingOut().ASource.GetComponent<CDspStereoUpmix>().enabled
            = (int)SPEAKER_MODES[Mode] >= (int)AudioSpeakerMode.Quad;

        if (Mode == SPEAKER_MODE)
            return;

        AUDIO_CONFIGURATION.speakerMode             = SPEAKER_MODES[Mode];
		SPEAKER_MODE                                = Mode;

        // The result only feeds the log; SPEAKER_MODE is already set whether the reset succeeded
        // or not.
        bool                Success                 = AudioSettings.Reset(AUDIO_CONFIGURATION);

        Debug.Log(string.Format("Change to Speaker Mode {0}: {1}", AUDIO_CONFIGURATION.speakerMode, Success ? "Success" : "Failure") );
		
		if (RestartAmbience)
        {
            CGame.ajn.SetValue("Audio", "SpeakerMode"    , Mode);
            PlayTrack(GetTrack().ClipName, Force:true, Track: TRACK_CHANNEL_INDEX);

            CLevel.CNode    Node    = CGame.Get().akp.m_VisibleCells.A as CLevel.CNode;
            while (Node != null) 
            {
                Node.Display(true, false);
                Node        = (CLevel.CNode)Node.CHAIN;
            }
        }
    }
    
    /** Stop playing any sounds that were bounded to an objects.
     * If is NULL then stop all bounded sounds
     */
    internal static void                            Unbound(GameObject Obj)
    {
        // With Obj null, every bound effect channel is released; otherwise only those bound to Obj
        // are. Each release clears the binding, moves the object back under GEngine, stops it if
        // busy and decrements CHANNEL_USED.
        if (0 < CHANNEL_USED)
        {
            for (int i = 0; i < CHANNEL_MAX; ++i)
            {
                    if (null == Obj)
                    {
                        if (null == CHANNEL[i].BoundToObj.Ent)
                            continue;
                    }
                    else if (Obj != CHANNEL[i].BoundToObj.Ent)
                    continue;
            
                CChannel              Set  = CHANNEL[i];
                Set.BoundToObj.Set(null);
                Set.Obj.transform.parent                  = GEngine.transform;
                if (Set.IsBusy())
                    Set.Stop();
                CHANNEL_USED--;
            }
        }
    }

    /// <summary>
    /// Releases every effect channel that is bound to any entity.
    /// </summary>
    internal static void                            UnbounAll()
    {
        Unbound(null);
    }
    /** Set of mechanism in order to have an ambiance sound.
     */
    internal static int GetTrackIndex()
    {
        // The track slot is second to last, right after the CHANNEL_MAX effect channels; the
        // fade-out slot is last.
        return CHANNEL.Length - 2;
    }

    internal static CChannel GetTrack()
    {
        return CHANNEL[GetTrackIndex()];
    }

    internal static CChannel GetFadingOut()
    {
        return CHANNEL[CHANNEL.Length - 1];
    }

    /// <summary>
    /// Menu music uses MUSIC_VOLUME; any other track uses byy times AMBIENCE_RATE, which is 0.24
    /// with the defaults.
    /// </summary>
    internal static float GetCurrentTrackVolume()
    {
        if (TRACK.MENU == TRACK_CHANNEL_INDEX)
            return MUSIC_VOLUME;
        return byy * AMBIENCE_RATE;
    }

    /// <summary>
    /// Loads the clip from Music/ onto the track channel as 2D audio at priority 0, looping by
    /// default and not pauseable. The track kind is stored first, so even a call that returns early
    /// changes the volume rule. Asking for the clip that is already set returns at once unless
    /// Force is given.
    /// </summary>
    internal static void PlayTrack(string ClipName = "MainMenu", TRACK Track = TRACK.MENU, bool Force = false, bool Loop = true)
    {
        CChannel    Sound           = GetTrack();

        TRACK_CHANNEL_INDEX           = Track;

        if (ClipName == Sound.ClipName && !Force)
            return;
                                            bool    IsBusy          = null != Sound.ASource.clip && Sound.ASource.isPlaying;
        Sound.ClipName                      = ClipName;
                                            float   vol             = GetCurrentTrackVolume();
        // At zero volume the name is kept but no clip is loaded, so a later forced call, such as
        // the one from SetSpeakerMode, can start it.
        if (CMath.IsZero(vol))
        {
            Sound.ASource.clip              = null;
            return;
        }

        CChannel    Fade                    = null;
        float       FadeVol                 = 0.0f;

        // If a music is playing then make a cool interpolation
        if (IsBusy)
        {
            // The playing source is swapped onto the fade-out channel, so the old music keeps
            // sounding there while the freed source takes the new clip. The GameObject names are
            // swapped too, so Ambience and FadingOut follow their roles.
            Fade                            = GetFadingOut();

            // If the fade-out source still holds the requested clip from an earlier change, the
            // new track starts at the volume that source had reached instead of at zero.
            if (null != Fade.ASource.clip && System.IO.Path.GetFileNameWithoutExtension(Fade.ASource.clip.name) == ClipName)
            {
                            FadeVol         = Fade.ASource.volume;
            }
            CToo.Swap(ref Fade.ASource, ref Sound.ASource);

            string      name                = Fade.ASource.name;
            Fade.ASource.name               = Sound.ASource.name;
            Sound.ASource.name              = name;
        }

        Sound.ASource.clip                  = LoadClip(ClipName, true);

        Sound.ASource.time                  = 0;
        // When cross-fading, the source starts at FadeVol and FadingAmbience raises it; otherwise
        // it starts at the full track volume.
        Sound.ASource.volume                = IsBusy ? FadeVol : vol;
        Sound.ASource.loop                  = Loop;
        Sound.ASource.spatialBlend          = 0.0f;
        Sound.ASource.priority              = 0;

        Sound.Play(false);

        if (IsBusy)
        {
            // Only one fade runs at a time; a fade still running is stopped before the new one
            // starts.
            if (null != FadingCoRoutine)
                CGame.Get().StopCoroutine(FadingCoRoutine);
            FadingCoRoutine                 = CGame.Get().StartCoroutine(FadingAmbience(vol, Sound.ASource, Fade.ASource));
        }
    }

    /// <summary>  Coroutine to fade from a volume to another by smothing the volume over 3 seconds.
    /// </summary>
    internal static IEnumerator FadingAmbience(float Volume, AudioSource To, AudioSource From)
    {
        // Moves To from its current share of the target volume up to the full target, and From
        // from its volume down to zero, both over 3 seconds. For example, a target of 0.24 with To
        // at 0.12 gives a share of 0.5 rising by 0.5/3 per second, while From at 0.24 drops by
        // 0.08 per second. The target is read again each frame so volume changes during the fade
        // take effect, and unscaled time makes the fade ignore Time.timeScale.
        float       diffToMultiply          = GetCurrentTrackVolume();
        float       fadeVol                 = From.volume;

        diffToMultiply                      = diffToMultiply > 0 ? To.volume / diffToMultiply : 0;
        float       fadeInRate              = (1.0f - diffToMultiply) / 3.0f;
        float       fadeOutRate             = (0.0f - fadeVol   ) / 3.0f;

        To.volume                           = diffToMultiply * GetCurrentTrackVolume();
        From.volume                         = fadeVol;
        for (;;)
        {
            diffToMultiply                  += Time.unscaledDeltaTime * fadeInRate;
            if (diffToMultiply >= 1)
                break;
            To.volume                       = diffToMultiply * GetCurrentTrackVolume();
            From.volume                     += Time.unscaledDeltaTime * fadeOutRate;

            yield return null;
        }
        // At the end To is set exactly to the target and From is stopped, which frees the fade-out
        // slot for the next change.
        To.volume                           = GetCurrentTrackVolume();
        From.Stop();

        FadingCoRoutine                     = null;
    }
    internal static void StopAmbience()
    {
        GetTrack().ASource.Stop();
    }

    /// <summary>
    /// With a bound entity and Replace set, the first effect channel bound to the same entity that
    /// allows replacement is reused. The same looping clip returns at once, and a busy sound is
    /// stopped if it loops or a new clip is given, so a null clip stops an entity's looping sound
    /// and then returns. Otherwise the first channel that is not busy is taken, and if all are busy
    /// the sound is dropped.
    /// </summary>
    internal static void Play(AudioClip Clip, string ObjName, string ClipName, string ObjFamily, Vector3 Pos, CBoundObj BoundToObj = null, float Volume = 1, bool CanPause = true, bool Replace = true)
    {
        CChannel        sound;
        sound                                               = null;

        if (BoundToObj != null && Replace)
        {
            for (int i = 0; i < CHANNEL_MAX; ++i)
            {
                if (CHANNEL[i].BoundToObj.Ent == BoundToObj.Ent)
                {
                    if (!CHANNEL[i].Replace)
                        continue;
                    sound                                   = CHANNEL[i];
                    if (sound.ASource.clip == Clip && sound.ASource.loop)
                        return;

                    if (sound.IsBusy())
                    {
                        if (sound.ASource.loop || Clip != null)
                        sound.Stop();
                    }
                    break;
                }
            }
        }
		
        if (Clip == null)
            return;

        // Find un use channel first
        if (sound == null)
        {
            int i = 0;
            for (; i < CHANNEL_MAX; ++i)
            {
                CAssert.Check(CHANNEL[i].ASource != null, "AudioSource #" + i + " is null");
                if (!CHANNEL[i].IsBusy())
                {
                    sound                                   = CHANNEL[i];
                    break;
                }
            }
            // i equals CHANNEL_MAX when no channel was free, so the peak also records that all
            // channels were busy.
            CHANNEL_PEAK                                      = Mathf.Max(CHANNEL_PEAK, i);
        }

        if (sound != null)
        {
            sound.ASource.clip                              = Clip;
            sound.ASource.time                              = 0;
            sound.CanPause                                  = CanPause;
            sound.Replace                                   = Replace;

            // Bound or positioned sounds are fully 3D; an unbound sound at the origin plays as 2D.
            sound.ASource.spatialBlend                  = BoundToObj != null || Pos != Vector3.zero ? 1.0f : 0;

            // CHANNEL_USED changes only when the channel's bound state flips, since the old
            // binding is still in place here. Unbound to bound adds one, bound to unbound removes
            // one, and moving a bound channel to another entity leaves the count unchanged.
            if ( null == BoundToObj ^ null == sound.BoundToObj.Ent)
            {
                if (null != BoundToObj)
                {
                    CAssert.Check(null != BoundToObj.Ent, string.Empty);
                            CHANNEL_USED++;
                }
                else
                {
                    CHANNEL_USED--;
                }
            }

            if (BoundToObj != null)
            {
                sound.Obj.transform.parent                  = BoundToObj.Ent.transform;
                sound.Obj.transform.localPosition           = Pos;
            }
            else
            {
                sound.Obj.transform.parent                  = GEngine.transform;
                sound.Obj.transform.localPosition           = Pos;
            }

            sound.ObjName                                   = ObjName;
            sound.ClipName                                  = ClipName;
            sound.ObjFamily                                 = ObjFamily;
            sound.ASource.volume                            = Volume;
            sound.BoundToObj.Set(                           BoundToObj);
            // Looping depends on the clip's file name ending in Loop; for loose files LoadClip
            // stored the full path, and the extension is stripped before the test.
            sound.ASource.loop                              = System.IO.Path.GetFileNameWithoutExtension(Clip.name).EndsWith("Loop");
            sound.Play(CanPause);
        }
    }

    /// <summary>
    /// Stops every effect channel whose three keys all match; the default family matches only
    /// channels that were played with the same default.
    /// </summary>
    internal static void Stop(string ObjName, string ClipName, string ObjFamily = "\0\0")
    {
        for (int i = 0; i < CHANNEL_MAX; ++i)
        {
            if (CHANNEL[i].ObjName == ObjName && CHANNEL[i].ClipName == ClipName && CHANNEL[i].ObjFamily == ObjFamily)
            {
                CHANNEL[i].Stop();
            }
        }
    }

    /// <summary>
    /// Plays at no position and with no binding, so the sound is 2D.
    /// </summary>
    internal static void Play2D(string ObjName, string ClipName, string ObjFamily = "\0\0", float Volume = 1, bool CanPause = true)
    {
        Play(ObjName, ClipName, Vector3.zero, null, ObjFamily, Volume, CanPause);
    }


    /// <summary>
    /// Resolves the names to a CSound and draws one variant, which scales Volume by that variant's
    /// factor. An unresolved name passes a null clip, which can still stop a bound looping sound.
    /// </summary>
    internal static void Play(string ObjName, string ClipName, Vector3 Pos, CBoundObj BoundToObj = null, string ObjFamily = "\0\0", float Volume = 1, bool CanPause = true, bool Replace = true)
    {
        CSound  Snd             = GetRandomSound(ObjName, ClipName, ObjFamily);
        Play(Snd != null ? Snd.GetClip(ref Volume) : null, ObjName, ClipName, ObjFamily, Pos, BoundToObj, Volume, CanPause, Replace);
    }

    /// <summary>
    /// For a name pair not yet cached, the default file is ObjName followed by ClipName, overridden
    /// by the ClipName key in the ObjName section. A value with no comma or space is loaded as one
    /// clip, and any other value is parsed as a variant list. If nothing loads, the section's Redir
    /// key names another section to try, and after that ObjFamily is tried once in place of
    /// ObjName.
    /// </summary>
    internal static CSound GetRandomSound(string ObjName, string ClipName, string ObjFamily)
    {
        // Remove any reference to Team name, ie "Player^SoldierHit", "Oma^SoldierHit"
        int             idxStart        = ObjName.IndexOf('^');
        // Only the text after the first '^' is kept, and the cache is keyed on that stripped name.
        if (0 <= idxStart)
                        ObjName         = ObjName.Substring(idxStart + 1);

        Dictionary<string, CSound>  map;
        if (!SOUND.TryGetValue(ObjName, out map))
                        SOUND[ObjName]  = map = new Dictionary<string, CSound>();

        CSound  Snd;
        if (!map.TryGetValue(ClipName, out Snd))
        {
            Snd                         = null;
            string      pName;
            string      Name            = null;
            pName                       = ObjName;
            for (;;)
            {
                Name                    = ObjName + ClipName;
                CTooIni.Section    Section = CONFIG.FindSection(ObjName, false, false);
                if (Section != null)
                {
                    Name                        = Section.GetString(ClipName, Name);

                    // NONE here ends the whole search and skips the family fallback.
                    if (Name == NONE)                               // Special un-allocated sound
                                        break;
                }

                if (-1 == Name.IndexOf(',') && -1 == Name.IndexOf(' '))
                {
                    AudioClip   mp3                         = LoadClip(Name);
                    if (null != mp3)
                                Snd                         = new CSound(mp3);
                }
                else
                {
                    Snd                         = new CSound(Name);
                }
                int     recCount                            = 0;
                // Follows Redir only while nothing has loaded and a section was found; if the
                // redirect names no existing section, the redirect name followed by ClipName is
                // used as the file.
                while (null == Snd && null != Section)
                {
                    string  Redirect            = Section.GetString("Redir", null);
                    if (null == Redirect)       break;          // No redirection found
                    if (MAX_RECURSE == ++recCount)
                    {
                        Debug.LogError(string.Format("Too much recursion to get AudioClip '{0}' (/{1}/{2}) ; Max = {3}", Name, pName, ClipName, recCount) );
                        break;
                    }

                    Section                     = CONFIG.FindSection(Redirect, false, false);
                    Name                        = Redirect + ClipName;
                    if (Section != null)
                    {
                        Name                    = Section.GetString(ClipName, Name);
                        // NONE in a redirected section ends only the Redir chain; the family
                        // fallback below can still run.
                        if (Name == NONE)                               // Special un-allocated sound
                                            break;
                    }

                    if (-1 == Name.IndexOf(',') && -1 == Name.IndexOf(' '))
                    {
                        AudioClip       Clip    = LoadClip(Name);
                        if (null != Clip)
                                        Snd     = new CSound(Clip);
                    }
                    else
                    {
                        Snd                     = new CSound(Name);
                    }
                }
                // ObjFamily is cleared after use, so the family is tried only once.
                if (null == Snd && null != ObjFamily)
                {
                    
                    ObjName                     = ObjFamily;
                    ObjFamily                   = null;
                    continue;
                }
                break;
            }
            // No warning is logged for missing sounds whose ClipName ends with Stop or is Dot or
            // DotEnd.
            if (null == Snd && Name != NONE && !ClipName.EndsWith("Stop") && ClipName != "Dot" && ClipName != "DotEnd")
            	Debug.LogWarning(string.Format("Can't find AudioClip '{0}' (/{1}/{2})", Name, pName, ClipName) );
            // The result is stored even when null, under the original cache key, so the search
            // runs once per name pair.
            map[ClipName]               = Snd;
        }
        return Snd;
    }

    /// <summary>
    /// Draws a variant to restore a channel in Load; the variant's volume factor is dropped.
    /// </summary>
    internal static AudioClip GetClip(string ObjName, string ClipName, string ObjFamily)
    {
        CSound  Snd                     = GetRandomSound(ObjName, ClipName, ObjFamily);
        float   Volume                  = 1.0f;
        return Snd != null ? Snd.GetClip(ref Volume) : null;
    }

    /// <summary>
    /// Looks under Music/ or Sounds/ in the base path for each extension in order. The first file
    /// that loads is opened through a file URL and its clip is named after the full path; if none
    /// loads, the same relative name is loaded from Resources. CChannel.Play copes with a clip
    /// whose data is not yet loaded.
    /// </summary>
    internal static AudioClip LoadClip(string Name, bool Music = false)
    {
        if (Music)
            Name                        = "Music/" + Name;
        else
            Name                        = "Sounds/" + Name;

        string          full            = CTooFile.GetBasePath() + Name;
        for (int i = 0; i < ANIMATION_EXTENSION.Length; ++i)
        {
            string  fullext = full + ANIMATION_EXTENSION[i];
            if (CTooFile.Exist(fullext, false))
            {
                WWW             MP3     = new WWW("file:///" + fullext);
                AudioClip       Clip    = MP3.audioClip;
                // A file that is found but fails to load logs a warning, and the next extension is
                // tried.
                if (Clip.loadState != AudioDataLoadState.Failed)
                {
                    Clip.name                   = fullext;
                    return Clip;
                }

                Debug.LogWarning("Could find " + fullext + " but couldn't load it!");
            }
        }

        return Resources.Load(Name) as AudioClip;
    }

    /// <summary>
    /// Only effect channels marked CanPause are affected. Pausing pauses the playing sources and
    /// flags them, but clears the clip of idle ones so they are not replayed on resume; resuming
    /// unpauses all of them.
    /// </summary>
    internal static void Pause(bool Pausing)
    {
            for (int i = 0; i < CHANNEL_MAX; ++i)
            {
                CChannel sound                              = CHANNEL[i];

                if (sound.ASource.clip == null || !sound.CanPause)
                    continue;
                
                if (Pausing)
                {
                    if (!sound.ASource.isPlaying)
                    {
                        sound.ASource.clip                  = null;
                    }
                    else
                    {
                        sound.ASource.Pause();
                        sound.IsPaused                      = true;
                    }
                }
                else
                {
                    sound.ASource.UnPause();
                    sound.IsPaused                          = false;
                }
            }
    }
}
