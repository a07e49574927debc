// Stand-in for Unity's ScriptableObject and TrackedReference (the engine is the game's host, not rebuilt here): base classes only.
namespace UnityEngine
{
	public class ScriptableObject : Object
	{
		public ScriptableObject() { }
	}

	public class TrackedReference
	{
		protected TrackedReference() { }
	}
}
