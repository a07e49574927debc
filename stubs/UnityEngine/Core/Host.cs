// Stand-in for the engine's host side (the engine is the game's host, not rebuilt here): the API the start program and the tests drive the player loop with.
using System;
using UnityEngine;

namespace UnityEngine.StandIn
{
	public static class Host
	{
		// Simulated seconds per frame; Time advances by it (times Time.timeScale).
		public static float FrameTime { get; set; } = 1f / 60f;

		// Set once Application.Quit has been carried out.
		public static bool Quitting { get; internal set; }

		// The builder of a scene Application.LoadLevel can name.
		public static void RegisterScene(string name, Action build) { Loop.scenes[name] = build; }

		// Same as Application.LoadLevel: at the end of the current frame, or at once between frames.
		public static void LoadScene(string name) { Loop.LoadLevel(name); }

		// One frame: delayed destroys, input, Start, FixedUpdate steps (each followed by the
		// trigger messages), Update, coroutines and Invoke, LateUpdate, OnGUI, end-of-frame
		// destroys and scene load or quit, then time advances.
		public static void Frame() { Loop.Frame(); }

		// n frames, or fewer if the game quits.
		public static void RunFrames(int n)
		{
			for (int i = 0; i < n && !Quitting; i++) Loop.Frame();
		}

		// What Resources.Load(path) gives for a GameObject: a prefab (kept out of the scene) that
		// build fills with children and components; Resources.LoadAll of its folder lists it.
		// Unregistered paths give an empty placeholder.
		public static void RegisterPrefab(string path, Action<GameObject> build) { Resources.RegisterPrefab(path, build); }

		public static void SetScreenSize(int width, int height)
		{
			Screen.s_Width = width;
			Screen.s_Height = height;
		}

		// For tests: destroys every object (scripts get OnDisable/OnDestroy), forgets loaded
		// placeholders, resets Time and FrameTime and the quit flag. Registered scenes and
		// prefabs stay.
		public static void Reset()
		{
			Loop.Reset();
			FrameTime = 1f / 60f;
			Quitting = false;
		}
	}
}
