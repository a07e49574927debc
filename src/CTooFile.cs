using System;
using System.IO;
using UnityEngine;

/// <summary>
/// A file of the game (saves, levels, written ini and text files), read through cgy; the static
/// part holds the path helpers. The base path (GetBasePath) is the folder where the game writes its
/// files; CreateText and Exist are told whether their name is in it.
/// </summary>
internal class CTooFile
{
	internal BinaryReader cgy;

	/// <summary>
	/// Set by GetContent for the file it looked up last; CStory keeps it as "the dialog is the
	/// user's file".
	/// </summary>
	internal static bool chc;

	internal static string GetBasePath()
	{
		throw new NotImplementedException();
	}

	internal static DateTime GetBuildDate()
	{
		throw new NotImplementedException();
	}

	internal static CTooFile Open(string Name, FileAccess Access)
	{
		throw new NotImplementedException();
	}

	internal static CTooFile Create(string Name)
	{
		throw new NotImplementedException();
	}

	internal static CTooFile CreateText(string Name, bool InBasePath)
	{
		throw new NotImplementedException();
	}

	internal static CTooTextFile OpenText(string Name)
	{
		throw new NotImplementedException();
	}

	internal static string GetContent(string Name)
	{
		throw new NotImplementedException();
	}

	internal static void Close(ref CTooFile File)
	{
		throw new NotImplementedException();
	}

	internal static void Close(ref CTooTextFile File)
	{
		throw new NotImplementedException();
	}

	internal static bool Exist(string Name, bool InBasePath)
	{
		throw new NotImplementedException();
	}

	internal static void Rename(string From, string To)
	{
		throw new NotImplementedException();
	}

	internal static void CreateDir(string Name)
	{
		throw new NotImplementedException();
	}

	internal static string[] FindFiles(string Dir, string Pattern)
	{
		throw new NotImplementedException();
	}

	internal static DateTime GetLastWriteTime(string Name)
	{
		throw new NotImplementedException();
	}

	internal static string GetName(string Path)
	{
		throw new NotImplementedException();
	}

	internal static string PutName(string Path, string Name)
	{
		throw new NotImplementedException();
	}

	internal static string PutExt(string Path, string Ext)
	{
		throw new NotImplementedException();
	}

	internal static string GetNumeratedName(string Name, int Max)
	{
		throw new NotImplementedException();
	}

	internal static string CleanFilename(string Name)
	{
		throw new NotImplementedException();
	}

	internal void Close()
	{
		throw new NotImplementedException();
	}

	internal long GetSize()
	{
		throw new NotImplementedException();
	}

	internal long GetPosition()
	{
		throw new NotImplementedException();
	}

	internal void SetPosition(long Position)
	{
		throw new NotImplementedException();
	}

	internal void Seek(int Offset, SeekOrigin Origin)
	{
		throw new NotImplementedException();
	}

	internal bool ReadBool()
	{
		throw new NotImplementedException();
	}

	internal byte ReadByte()
	{
		throw new NotImplementedException();
	}

	internal short ReadShort()
	{
		throw new NotImplementedException();
	}

	internal int ReadInt()
	{
		throw new NotImplementedException();
	}

	internal float ReadFloat()
	{
		throw new NotImplementedException();
	}

	internal double ReadDouble()
	{
		throw new NotImplementedException();
	}

	internal string ReadString()
	{
		throw new NotImplementedException();
	}

	internal Vector3 ReadVector3()
	{
		throw new NotImplementedException();
	}

	internal Quaternion ReadQuaternion()
	{
		throw new NotImplementedException();
	}

	internal void WriteBool(bool Value)
	{
		throw new NotImplementedException();
	}

	internal void WriteByte(int Value)
	{
		throw new NotImplementedException();
	}

	internal void WriteShort(int Value)
	{
		throw new NotImplementedException();
	}

	internal void WriteInt(int Value)
	{
		throw new NotImplementedException();
	}

	internal void WriteFloat(float Value)
	{
		throw new NotImplementedException();
	}

	internal void WriteDouble(double Value)
	{
		throw new NotImplementedException();
	}

	internal void WriteChar(char Value)
	{
		throw new NotImplementedException();
	}

	internal void WriteString(string Value)
	{
		throw new NotImplementedException();
	}

	internal void Write(Vector3 Value)
	{
		throw new NotImplementedException();
	}

	internal void Write(Quaternion Value)
	{
		throw new NotImplementedException();
	}
}
