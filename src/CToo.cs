using System;
using System.Collections;
using System.Text;
using UnityEngine;

/// <summary>
/// Toolbox: text parsing of the data files, small generics, the build and registration checks.
/// </summary>
internal class CToo
{
	/// <summary>
	/// Mode of CheckNewBuild.
	/// </summary>
	internal enum a : int
	{
		A = 0,
		a = 1,
		B = 2,
		b = 3,
	}

	/// <summary>
	/// Readable names of some attributes (B.i), with the same values.
	/// </summary>
	internal enum COdds : int
	{
		m_MaxHp = (int)global::B.i.c,
		m_MaxMana = (int)global::B.i.e,
		m_AttackThreat = (int)global::B.i.G,
		m_AttackThreatP = (int)global::B.i.H,
		m_MaxDamage = (int)global::B.i.N,
	}

	// Build and registration state that CMenuManager shows (b and c in the registration texts, E the
	// changelog address) and the Steam app id cgc.
	internal static string b;
	internal static string c;
	internal static string E;
	internal static string cfw;
	internal static bool cfx;
	internal static bool cfy;
	internal static bool cfz;
	internal static bool cga;
	internal static bool cgf;
	internal static bool cgg;
	internal static Steamworks.AppId_t cgc;

	internal static bool CheckTrial(bool Verbose)
	{
		throw new NotImplementedException();
	}

	internal static IEnumerator CheckNewBuild(CToo.a Reason, object Param)
	{
		throw new NotImplementedException();
	}

	internal static string Reverse(string Str)
	{
		throw new NotImplementedException();
	}

	internal static string GetOsTag()
	{
		throw new NotImplementedException();
	}

	/// <summary>
	/// Message followed by where it comes from (file, section).
	/// </summary>
	internal static string AddContext(string Message, string Context)
	{
		throw new NotImplementedException();
	}

	/// <summary>
	/// Index of Name in Names; when missing, a warning naming Kind and Context, and Default.
	/// </summary>
	internal static int GetIndex(string Name, string[] Names, string Kind, string Context = null, int Default = -1)
	{
		throw new NotImplementedException();
	}

	internal static string[] GetToken(string Str, char Separator = ' ')
	{
		throw new NotImplementedException();
	}

	/// <summary>
	/// Reads the next word of Str from Position and moves Position past it.
	/// </summary>
	internal static string GetString(string Str, ref int Position, bool Option1, bool Option2)
	{
		throw new NotImplementedException();
	}

	internal static int GoTo1stChar(string Str, int Position)
	{
		throw new NotImplementedException();
	}

	internal static bool IsNumber(string Str)
	{
		throw new NotImplementedException();
	}

	internal static string RemoveComment(string Text, bool Option1, bool Option2, bool Option3)
	{
		throw new NotImplementedException();
	}

	/// <summary>
	/// Str cut into lines of at most MaxChar characters, also appended to Sb when given.
	/// </summary>
	internal static string BreakLine(string Str, int MaxChar = 40, CStringBuilder Sb = null)
	{
		throw new NotImplementedException();
	}

	internal static string FillTab(string Str, int Width)
	{
		throw new NotImplementedException();
	}

	internal static string GetSignFormat(float Value, bool DisplayInt)
	{
		throw new NotImplementedException();
	}

	internal static string[] FindAllFiles(string Dir, string Pattern, string Kind)
	{
		throw new NotImplementedException();
	}

	internal static float FastRand(int Seed)
	{
		throw new NotImplementedException();
	}

	internal static int Opp(int Index)
	{
		throw new NotImplementedException();
	}

	internal static T[] NewArray<T>(int Count) where T : new()
	{
		throw new NotImplementedException();
	}

	internal static void Swap<T>(ref T A, ref T B)
	{
		throw new NotImplementedException();
	}
}
