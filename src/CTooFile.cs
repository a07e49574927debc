using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using UnityEngine;

/// <summary>
/// A file of the game (saves, levels, written ini and text files), read through cgy; the static
/// part holds the path helpers. The base path (GetBasePath) is the folder where the game writes its
/// files; CreateText and Exist are told whether their name is in it.
/// A relative name to read is looked up first in the user's folder (m_BasePath), then in the
/// shipped data folder (m_DataPath). The files the game writes are named by the callers with
/// GetBasePath() in front (CreateText adds it when told InBasePath). Names are matched without
/// regard to case when the exact name is missing, as on the system the game was made on.
/// </summary>
internal class CTooFile
{
	internal BinaryReader cgy;

	/// <summary>
	/// Set by GetContent for the file it looked up last; CStory keeps it as "the dialog is the
	/// user's file".
	/// </summary>
	internal static bool chc;

	/// <summary>
	/// The user's folder, where the game writes Dungeon.ini, Characters.ini, Saves/ and screenshots.
	/// </summary>
	internal static string m_BasePath = Path.GetFullPath(Environment.GetEnvironmentVariable("DUNGEON_HOME") ?? ".");

	/// <summary>
	/// The shipped data folder (Ini/, Maps/, Menu/, Dialog/ ...), only read.
	/// </summary>
	internal static string m_DataPath = Environment.GetEnvironmentVariable("DUNGEON_DATA") ?? "data";

	BinaryWriter m_Writer;		// binary files opened to write
	TextWriter m_Text;			// text files made by CreateText: strings are written as they are

	// Opens a folder in the system's file browser, as Process.Start(folder) did on the game's runtime
	// (which executed through the shell); where no opener exists the folder is logged instead.
	internal static void ShowFolder(string Folder)
	{
		try {
			System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(Folder) { UseShellExecute = true });
		} catch (System.ComponentModel.Win32Exception) {
			Debug.Log("No opener for the folder: " + Folder);
		}
	}

	internal static string GetBasePath()
	{
		string Path = m_BasePath;
		if (!Path.EndsWith("/") && !Path.EndsWith("\\"))
			Path += '/';
		return Path;
	}

	/// <summary>
	/// The day the game's code was built: the time of its assembly file.
	/// </summary>
	internal static DateTime GetBuildDate()
	{
		return File.GetLastWriteTime(typeof(CTooFile).Assembly.Location);
	}

	/// <summary>
	/// The file of Name as it exists in Folder, or null. Each part of the name that is missing as
	/// written is looked for without regard to case.
	/// </summary>
	static string Find(string Folder, string Name)
	{
		string Full = Path.Combine(Folder, Name);
		if (File.Exists(Full))
			return Full;
		string[] Parts = Name.Split('/', '\\');
		string Current = Folder;
		for (int i = 0; i < Parts.Length; i++)
		{
			if (Parts[i].Length == 0 || Parts[i] == ".")
				continue;
			bool Last = i == Parts.Length - 1;
			string Next = Path.Combine(Current, Parts[i]);
			if (Last ? !File.Exists(Next) : !Directory.Exists(Next))
			{
				if (!Directory.Exists(Current))
					return null;
				Next = null;
				foreach (string Entry in Last ? Directory.GetFiles(Current) : Directory.GetDirectories(Current))
				{
					if (string.Equals(Path.GetFileName(Entry), Parts[i], StringComparison.OrdinalIgnoreCase))
					{
						Next = Entry;
						break;
					}
				}
				if (Next == null)
					return null;
			}
			Current = Next;
		}
		return Current;
	}

	/// <summary>
	/// The file to read for Name: a full path as it is, else the user's file, else the shipped one;
	/// null when there is none. InUserFolder tells where it was found.
	/// </summary>
	static string FindToRead(string Name, out bool InUserFolder)
	{
		InUserFolder = false;
		if (Path.IsPathRooted(Name))
			return File.Exists(Name) ? Name : null;
		string Found = Find(m_BasePath, Name);
		if (Found != null)
		{
			InUserFolder = true;
			return Found;
		}
		return Find(m_DataPath, Name);
	}

	/// <summary>
	/// Name is relative to the user's folder (read: or the data folder); null when it is missing.
	/// Read and write at once share one position (Seek, then write over what was read).
	/// </summary>
	internal static CTooFile Open(string Name, FileAccess Access)
	{
		string Found;
		if (Access == FileAccess.Read)
			Found = FindToRead(Name, out _);
		else if (Path.IsPathRooted(Name))
			Found = File.Exists(Name) ? Name : null;
		else
			Found = Find(m_BasePath, Name);
		if (Found == null)
			return null;
		FileStream Stream = new FileStream(Found, FileMode.Open, Access, Access == FileAccess.Read ? FileShare.Read : FileShare.None);
		CTooFile Fp = new CTooFile();
		if (Access != FileAccess.Write)
			Fp.cgy = new BinaryReader(Stream, Encoding.UTF8, true);
		if (Access != FileAccess.Read)
			Fp.m_Writer = new BinaryWriter(Stream, Encoding.UTF8, true);
		return Fp;
	}

	/// <summary>
	/// A new binary file at Name, a path as the callers make it (GetBasePath() + ...); an old one is
	/// replaced; null when it can't be made.
	/// </summary>
	internal static CTooFile Create(string Name)
	{
		Stream Stream = CreateStream(Name);
		if (Stream == null)
			return null;
		CTooFile File = new CTooFile();
		File.m_Writer = new BinaryWriter(Stream, Encoding.UTF8, false);
		return File;
	}

	/// <summary>
	/// A new text file (UTF-8, no byte order mark), in the user's folder when InBasePath, else at
	/// Name itself; null when it can't be made.
	/// </summary>
	internal static CTooFile CreateText(string Name, bool InBasePath)
	{
		Stream Stream = CreateStream(InBasePath ? GetBasePath() + Name : Name);
		if (Stream == null)
			return null;
		CTooFile File = new CTooFile();
		File.m_Text = new StreamWriter(Stream, new UTF8Encoding(false));
		return File;
	}

	/// <summary>
	/// The user's folder starts empty: the folder of a written file is made with it.
	/// </summary>
	static Stream CreateStream(string Full)
	{
		try
		{
			string Dir = Path.GetDirectoryName(Full);
			if (!string.IsNullOrEmpty(Dir))
				Directory.CreateDirectory(Dir);
			return new FileStream(Full, FileMode.Create, FileAccess.Write, FileShare.None);
		}
		catch (IOException)
		{
			return null;
		}
		catch (UnauthorizedAccessException)
		{
			return null;
		}
	}

	internal static CTooTextFile OpenText(string Name)
	{
		string Found = FindToRead(Name, out _);
		return Found == null ? null : new CTooTextFile(Found);
	}

	/// <summary>
	/// The whole text of Name, or null when it is missing; chc tells whether it was the user's file.
	/// </summary>
	internal static string GetContent(string Name)
	{
		string Found = FindToRead(Name, out chc);
		if (Found == null)
			return null;
		CTooTextFile File = new CTooTextFile(Found);
		string Content = File.ReadAll();
		File.Close();
		return Content;
	}

	internal static void Close(ref CTooFile File)
	{
		if (File != null)
			File.Close();
		File = null;
	}

	internal static void Close(ref CTooTextFile File)
	{
		if (File != null)
			File.Close();
		File = null;
	}

	/// <summary>
	/// InBasePath: Name is relative to the user's folder; else it is the path itself.
	/// </summary>
	internal static bool Exist(string Name, bool InBasePath)
	{
		if (!InBasePath)
			return File.Exists(Name);
		return Find(m_BasePath, Name) != null;
	}

	/// <summary>
	/// From and To are paths as the callers make them (GetBasePath() + ...). Nothing happens when
	/// From is missing; a file at To is replaced.
	/// </summary>
	internal static void Rename(string From, string To)
	{
		if (!File.Exists(From))
			return;
		File.Move(From, To, true);
	}

	/// <summary>
	/// Name is a path as the callers make it (GetBasePath() + ...).
	/// </summary>
	internal static void CreateDir(string Name)
	{
		Directory.CreateDirectory(Name);
	}

	/// <summary>
	/// The files of Dir matching Pattern (case aside), the user's first and then the shipped ones
	/// whose name the user has not; full paths, ordered by name within each folder.
	/// </summary>
	internal static string[] FindFiles(string Dir, string Pattern)
	{
		List<string> Files = new List<string>();
		HashSet<string> Names = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
		EnumerationOptions Options = new EnumerationOptions { MatchCasing = MatchCasing.CaseInsensitive };
		string[] Roots = Path.IsPathRooted(Dir) ? new string[] { "" } : new string[] { m_BasePath, m_DataPath };
		foreach (string Root in Roots)
		{
			string Folder = Root.Length == 0 ? Dir : FindDir(Root, Dir);
			if (Folder == null || !Directory.Exists(Folder))
				continue;
			string[] Found = Directory.GetFiles(Folder, Pattern, Options);
			Array.Sort(Found, StringComparer.Ordinal);
			foreach (string File in Found)
			{
				if (Names.Add(Path.GetFileName(File)))
					Files.Add(File.Replace('\\', '/'));
			}
		}
		return Files.ToArray();
	}

	static string FindDir(string Root, string Dir)
	{
		string Full = Path.Combine(Root, Dir);
		if (Directory.Exists(Full) || !Directory.Exists(Root))
			return Full;
		foreach (string Entry in Directory.GetDirectories(Root))
		{
			if (string.Equals(Path.GetFileName(Entry), Dir, StringComparison.OrdinalIgnoreCase))
				return Entry;
		}
		return null;
	}

	/// <summary>
	/// The time of the file read for Name; a missing file gives File.GetLastWriteTime's own answer
	/// for a missing file (a time long past).
	/// </summary>
	internal static DateTime GetLastWriteTime(string Name)
	{
		string Found = FindToRead(Name, out _);
		return File.GetLastWriteTime(Found ?? GetBasePath() + Name);
	}

	/// <summary>
	/// The file name with its extension, without its folder.
	/// </summary>
	internal static string GetName(string Path)
	{
		return Path.Substring(NameStart(Path));
	}

	/// <summary>
	/// Path with its file name replaced by Name.
	/// </summary>
	internal static string PutName(string Path, string Name)
	{
		return Path.Substring(0, NameStart(Path)) + Name;
	}

	/// <summary>
	/// Path with its extension (from the last '.' of the file name) replaced by Ext, which holds
	/// its own dot: PutExt("Saves/Quick.sav", "-1.sav") is "Saves/Quick-1.sav"; an empty Ext
	/// removes the extension.
	/// </summary>
	internal static string PutExt(string Path, string Ext)
	{
		int Dot = Path.LastIndexOf('.');
		if (Dot < NameStart(Path))
			Dot = Path.Length;
		return Path.Substring(0, Dot) + Ext;
	}

	static int NameStart(string Path)
	{
		return Path.LastIndexOfAny(new char[] { '/', '\\' }) + 1;
	}

	/// <summary>
	/// The first free name in the user's folder made of Name with a number of Max's digit count
	/// before its extension: "Screenshot.png" gives ".../Screenshot0001.png". The full path is
	/// returned; Max itself when all are taken.
	/// </summary>
	internal static string GetNumeratedName(string Name, int Max)
	{
		string Full = GetBasePath() + Name;
		int Dot = Full.LastIndexOf('.');
		if (Dot < NameStart(Full))
			Dot = Full.Length;
		string Format = new string('0', Max.ToString().Length);
		string Numbered = null;
		for (int i = 1; i <= Max; i++)
		{
			Numbered = Full.Substring(0, Dot) + i.ToString(Format) + Full.Substring(Dot);
			if (!File.Exists(Numbered))
				break;
		}
		return Numbered;
	}

	/// <summary>
	/// Name without the characters a file name can't hold on any system the game runs on.
	/// </summary>
	internal static string CleanFilename(string Name)
	{
		StringBuilder Clean = new StringBuilder(Name.Length);
		foreach (char C in Name)
		{
			if (C >= ' ' && "\\/:*?\"<>|".IndexOf(C) < 0)
				Clean.Append(C);
		}
		return Clean.ToString();
	}

	internal void Close()
	{
		if (m_Text != null)
			m_Text.Dispose();
		if (m_Writer != null)
			m_Writer.Flush();
		if (cgy != null || m_Writer != null)
			GetStream().Dispose();
		m_Text = null;
		m_Writer = null;
		cgy = null;
	}

	Stream GetStream()
	{
		return cgy != null ? cgy.BaseStream : m_Writer.BaseStream;
	}

	internal long GetSize()
	{
		return GetStream().Length;
	}

	internal long GetPosition()
	{
		return GetStream().Position;
	}

	internal void SetPosition(long Position)
	{
		GetStream().Position = Position;
	}

	internal void Seek(int Offset, SeekOrigin Origin)
	{
		GetStream().Seek(Offset, Origin);
	}

	internal bool ReadBool()
	{
		return cgy.ReadBoolean();
	}

	internal byte ReadByte()
	{
		return cgy.ReadByte();
	}

	internal short ReadShort()
	{
		return cgy.ReadInt16();
	}

	internal int ReadInt()
	{
		return cgy.ReadInt32();
	}

	internal float ReadFloat()
	{
		return cgy.ReadSingle();
	}

	internal double ReadDouble()
	{
		return cgy.ReadDouble();
	}

	/// <summary>
	/// A string as WriteString writes it in a binary file: its UTF-8 length, then its bytes.
	/// </summary>
	internal string ReadString()
	{
		return cgy.ReadString();
	}

	internal Vector3 ReadVector3()
	{
		float X = cgy.ReadSingle();
		float Y = cgy.ReadSingle();
		return new Vector3(X, Y, cgy.ReadSingle());
	}

	internal Quaternion ReadQuaternion()
	{
		float X = cgy.ReadSingle();
		float Y = cgy.ReadSingle();
		float Z = cgy.ReadSingle();
		return new Quaternion(X, Y, Z, cgy.ReadSingle());
	}

	internal void WriteBool(bool Value)
	{
		m_Writer.Write(Value);
	}

	internal void WriteByte(int Value)
	{
		m_Writer.Write((byte)Value);
	}

	internal void WriteShort(int Value)
	{
		m_Writer.Write((short)Value);
	}

	internal void WriteInt(int Value)
	{
		m_Writer.Write(Value);
	}

	internal void WriteFloat(float Value)
	{
		m_Writer.Write(Value);
	}

	internal void WriteDouble(double Value)
	{
		m_Writer.Write(Value);
	}

	/// <summary>
	/// Text files only.
	/// </summary>
	internal void WriteChar(char Value)
	{
		m_Text.Write(Value);
	}

	/// <summary>
	/// In a text file the characters themselves; in a binary file the string ReadString reads.
	/// </summary>
	internal void WriteString(string Value)
	{
		if (m_Text != null)
			m_Text.Write(Value);
		else
			m_Writer.Write(Value);
	}

	internal void Write(Vector3 Value)
	{
		m_Writer.Write(Value.x);
		m_Writer.Write(Value.y);
		m_Writer.Write(Value.z);
	}

	internal void Write(Quaternion Value)
	{
		m_Writer.Write(Value.x);
		m_Writer.Write(Value.y);
		m_Writer.Write(Value.z);
		m_Writer.Write(Value.w);
	}
}
