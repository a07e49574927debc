// Stand-in for Unity's Application (the engine is the game's host, not rebuilt here): scene loading through the scenes the host registered, quitting, a blank screenshot.
using System;
using System.IO;
using System.IO.Compression;

namespace UnityEngine
{
	public sealed class Application
	{
		internal static string s_LoadedLevelName = "";

		Application() { }

		// At the end of the current frame (at once between frames): every object not kept by
		// DontDestroyOnLoad is destroyed, then the scene registered under the name is built.
		public static void LoadLevel(string name) { Loop.LoadLevel(name); }

		// At the end of the current frame: OnApplicationQuit to every script, everything is
		// destroyed, and Host.Quitting becomes true.
		public static void Quit() { Loop.Quit(); }

		public static SystemLanguage systemLanguage { get { return SystemLanguage.English; } }

		public static void OpenURL(string url) { }

		// No picture exists here: a black PNG of the screen size (times superSize).
		public static void CaptureScreenshot(string filename, int superSize)
		{
			int k = superSize > 1 ? superSize : 1;
			try { File.WriteAllBytes(filename, BlankPng(Screen.width * k, Screen.height * k)); }
			catch (Exception e) { Debug.LogError("Failed to store screen shot (" + filename + "): " + e.Message); }
		}

		static byte[] BlankPng(int width, int height)
		{
			var png = new MemoryStream();
			png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 }, 0, 8);
			var header = new byte[13];
			PutInt(header, 0, width);
			PutInt(header, 4, height);
			header[8] = 8;	// bits per sample
			header[9] = 2;	// RGB
			Chunk(png, "IHDR", header);
			var packed = new MemoryStream();
			using (var z = new ZLibStream(packed, CompressionLevel.Optimal, true))
			{
				var row = new byte[1 + width * 3];	// filter byte 0, then black pixels
				for (int y = 0; y < height; y++) z.Write(row, 0, row.Length);
			}
			Chunk(png, "IDAT", packed.ToArray());
			Chunk(png, "IEND", new byte[0]);
			return png.ToArray();
		}

		static void Chunk(Stream s, string type, byte[] data)
		{
			var buf = new byte[12 + data.Length];
			PutInt(buf, 0, data.Length);
			for (int i = 0; i < 4; i++) buf[4 + i] = (byte)type[i];
			Array.Copy(data, 0, buf, 8, data.Length);
			PutInt(buf, 8 + data.Length, (int)Crc32(buf, 4, 4 + data.Length));
			s.Write(buf, 0, buf.Length);
		}

		static void PutInt(byte[] b, int at, int v)
		{
			b[at] = (byte)(v >> 24); b[at + 1] = (byte)(v >> 16); b[at + 2] = (byte)(v >> 8); b[at + 3] = (byte)v;
		}

		static uint Crc32(byte[] b, int start, int count)
		{
			uint c = 0xFFFFFFFFu;
			for (int i = start; i < start + count; i++)
			{
				c ^= b[i];
				for (int k = 0; k < 8; k++) c = (c & 1) != 0 ? 0xEDB88320u ^ (c >> 1) : c >> 1;
			}
			return c ^ 0xFFFFFFFFu;
		}
	}

	// The engine's values for the languages the game names.
	public enum SystemLanguage
	{
		English = 10,
		Estonian = 11,
		Faroese = 12,
		Finnish = 13,
		French = 14,
		German = 15,
	}
}
