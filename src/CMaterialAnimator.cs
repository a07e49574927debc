/*
 * Animates materials each frame. Each entry can scroll texture offsets vertically and pulse a
 * color property around the value it had at start. On destroy, both are reset.
 */
using UnityEngine;


public class CMaterialAnimator : MonoBehaviour
{
	public A[] boi;

	private void Start ()
	{
		foreach (A entry in boi) {
			entry.Init();
		}
	}

	private void OnDestroy ()
	{
		foreach (A entry in boi) {
			entry.Uninit();
		}
	}

	private void Update ()
	{
		foreach (A entry in boi) {
			entry.Update();
		}
	}

	[System.Serializable]
	public class A
	{
		public Material boj;
		public bool bok;
		public float bol = 0.1f;
		public bool a = true;
		public string bom = "_GlowColor";
		public float bon = 5;
		public float B = 0.05f;
		public float b = 0.05f;
		internal Color boo;

		internal void Init ()
		{
			if (a) {
				// The original color is captured only when pulsing is on. Uninit restores it.
				boo = boj.GetColor(bom);
			}
		}

		internal void Uninit ()
		{
			if (bok) {
				SetScroll(new Vector2(0, 0));
			}
			if (a) {
				boj.SetColor(bom, boo);
			}
		}

		private void SetScroll (Vector2 offset)
		{
			boj.SetTextureOffset("_MainTex", offset);
			boj.SetTextureOffset("_BumpMap", offset);
			boj.SetTextureOffset("_Illum", offset);
		}

		internal void Update ()
		{
			if (bok) {
				// The vertical offset grows with time. With bol = 0.1, it reaches 1.0 after 10
				// seconds.
				float scroll = Time.time * bol;
				SetScroll(new Vector2(0, scroll));
			}

			if (this.a) {
				// Two sines at a 1:0.7 rate sum to at most ±1.5. Positive swings scale by B and
				// negative ones by b. With the default 0.05, each channel shifts by at most
				// ±0.075.
				float glow = (Mathf.Sin(Time.time * bon)) + 0.5f * Mathf.Sin(Time.time * 0.7f * bon);
				if (glow > 0) {
					glow *= B;
				} else {
					glow *= b;
				}
				boj.SetColor(bom, CGui.GetColor(
					boo.r + glow, boo.g + glow, boo.b + glow, boo.a + glow));
			}
		}
	}
}
