// Stand-in for Unity's GUI Event, EventType and EventModifiers (the engine is the game's host, not rebuilt here).
using System;

namespace UnityEngine
{
	public enum EventType
	{
		MouseDown = 0,
		MouseUp = 1,
		MouseMove = 2,
		MouseDrag = 3,
		KeyDown = 4,
		KeyUp = 5,
		ScrollWheel = 6,
		Repaint = 7,
		Layout = 8,
		DragUpdated = 9,
		DragPerform = 10,
		Ignore = 11,
		Used = 12,
		ValidateCommand = 13,
		ExecuteCommand = 14,
		DragExited = 15,
		ContextClick = 16
	}

	[Flags]
	public enum EventModifiers
	{
		None = 0,
		Shift = 1,
		Control = 2,
		Alt = 4,
		Command = 8,
		Numeric = 16,
		CapsLock = 32,
		FunctionKey = 64
	}

	public sealed class Event
	{
		// Where the mouse was, in screen GUI pixels (top-left origin), when the event happened.
		internal Vector2 screenMouse;

		public Event() { }

		// Set while OnGUI runs, null outside it.
		public static Event current { get; set; }

		public EventType type { get; set; }
		public KeyCode keyCode { get; set; }
		public char character { get; set; }
		public int button { get; set; }
		public Vector2 delta { get; set; }
		public int clickCount { get; set; }
		public EventModifiers modifiers { get; set; }

		// Where the mouse was, in the coordinates of the GUI code now running (GUI.matrix, groups and scroll views undone).
		public Vector2 mousePosition { get { return (Vector2)GUI.matrix.inverse.MultiplyPoint3x4(screenMouse) - GUIDispatcher.Offset; } }

		public bool shift { get { return (modifiers & EventModifiers.Shift) != 0; } }
		public bool control { get { return (modifiers & EventModifiers.Control) != 0; } }

		public bool isKey { get { return type == EventType.KeyDown || type == EventType.KeyUp; } }

		// Marks the event as handled; Layout and Repaint cannot be used.
		public void Use()
		{
			if (type == EventType.Repaint || type == EventType.Layout) return;
			type = EventType.Used;
		}
	}
}
