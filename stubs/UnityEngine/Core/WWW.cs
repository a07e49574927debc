// Stand-in for Unity's WWW (the engine is the game's host, not rebuilt here): no network, so web requests fail at once; file:/// URLs read the file.
using System;
using System.IO;
using System.Net;
using System.Text;

namespace UnityEngine
{
	public class WWW
	{
		readonly string urlValue;
		readonly byte[] data;
		readonly string errorValue;
		readonly string filePath;
		AudioClip clip;

		public WWW(string url)
		{
			urlValue = url;
			if (url != null && url.StartsWith("file://", StringComparison.OrdinalIgnoreCase))
			{
				filePath = LocalPath(url.Substring(7));
				try { data = File.ReadAllBytes(filePath); }
				catch (Exception e) { errorValue = e.Message; }
			}
			else errorValue = "no network";
		}

		// "file:///C:/x", "file:////abs/x" and "file:///relative/x" all name a file here.
		static string LocalPath(string rest)
		{
			rest = Uri.UnescapeDataString(rest);
			string noSlash = rest.TrimStart('/');
			if (noSlash.Length > 1 && noSlash[1] == ':') return noSlash;
			string absolute = "/" + noSlash;
			return File.Exists(absolute) || !File.Exists(noSlash) ? absolute : noSlash;
		}

		public bool isDone { get { return true; } }

		public string text { get { return data == null ? "" : Encoding.UTF8.GetString(data); } }

		// A clip of the file (no sound is decoded; a WAV file gives its length); failed when the
		// file could not be read.
		public AudioClip audioClip
		{
			get
			{
				if (clip == null)
				{
					string clipName = filePath != null ? Path.GetFileNameWithoutExtension(filePath) : "";
					clip = new AudioClip(clipName, WavLength(data), data != null ? AudioDataLoadState.Loaded : AudioDataLoadState.Failed);
				}
				return clip;
			}
		}

		// Seconds of a RIFF/WAVE file from its header; other formats get the default length.
		static float WavLength(byte[] d)
		{
			if (d == null || d.Length < 12 || Encoding.ASCII.GetString(d, 0, 4) != "RIFF" || Encoding.ASCII.GetString(d, 8, 4) != "WAVE")
				return AudioClip.DefaultLength;
			int byteRate = 0;
			for (int at = 12; at + 8 <= d.Length;)
			{
				string id = Encoding.ASCII.GetString(d, at, 4);
				int size = BitConverter.ToInt32(d, at + 4);
				if (size < 0) break;
				if (id == "fmt " && at + 20 <= d.Length) byteRate = BitConverter.ToInt32(d, at + 16);
				if (id == "data") return byteRate > 0 ? (float)size / byteRate : AudioClip.DefaultLength;
				at += 8 + size + (size & 1);
			}
			return AudioClip.DefaultLength;
		}

		public static string EscapeURL(string s) { return WebUtility.UrlEncode(s); }
	}
}
