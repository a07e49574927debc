using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;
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
	// cfx: the game runs as a trial (no valid key; dialogs read it as Game:Trial). cga: a key was
	// found that is not valid. cfy: the saves are to be locked. cgg: locked saves may be unlocked.
	// cgf: a version or account check is waiting for its answer. cfz: the version and register
	// options are hidden. cfw: the punctuation signs a dialog keeps on the line of their word.
	internal static string b;
	internal static string c;
	internal static string E = string.Empty;
	internal static string cfw = "!?:;";
	internal static bool cfx = true;
	internal static bool cfy;
	internal static bool cfz;
	internal static bool cga;
	internal static bool cgf;
	internal static bool cgg;
	internal static Steamworks.AppId_t cgc;

	/// <summary>
	/// Checks the registration and returns true when the game is a trial (cfx). The registration is
	/// the signed answer of the registration server (RequestKey keeps it in Key.txt in the user's
	/// folder); nothing here can check that signature, so no file makes the game registered: with
	/// or without Key.txt the game is a trial, and there is no registered name (b, c) to show.
	/// A key that can't be checked is not called invalid either (cga, cfy stay off: no save gets
	/// locked for it). Verbose (the Register page) has nothing more to tell.
	/// </summary>
	internal static bool CheckTrial(bool Verbose)
	{
		cfx = true;
		b = null;
		c = null;
		return cfx;
	}

	/// <summary>
	/// Asks the web site for the newest build (coroutine). a.A: at the start with the check on,
	/// a.b: at the start with it off (nothing is asked), a.a: "CheckVersionNow", a.B:
	/// "CheckAccount". A failed request is logged, and told to the player when the player asked.
	/// A signed answer holds the newest build on its first line and the changelog address on the
	/// second; a newer build than this one opens the NewVersion page.
	/// </summary>
	internal static IEnumerator CheckNewBuild(CToo.a Reason, object Param)
	{
		if (Reason == CToo.a.b)
			yield break;
		cgf = true;
		WWW Request = new WWW("http://www.gamestudio.example/build.php?g=DG&os=" + GetOsTag() + "&b=" + CGameState.m_Build);
		yield return Request;
		cgf = false;
		bool Asked = Reason == CToo.a.a || Reason == CToo.a.B;
		if (!Request.text.EndsWith("MG-Sign"))
		{
			Debug.Log("Can't check the build: no signed answer from the web site");
			if (Asked)
				CGame.akf.WarningGT("CantWWW", null);
			yield break;
		}
		string[] Lines = GetToken(Request.text.Replace("MG-Sign", string.Empty), '\n');
		int Build;
		if (int.TryParse(Lines[0], out Build) && Build > CGameState.m_Build)
		{
			E = Lines.Length > 1 ? Lines[1] : string.Empty;
			CGame.akf.EnterMenu(global::c.c.K);
		}
	}

	/// <summary>
	/// Turns a text of the code's hidden ones back: not written here (no decoder of the code's
	/// hidden texts). Only the warning for an invalid key (cga) calls it, and CheckTrial never sets
	/// cga.
	/// </summary>
	internal static string Reverse(string Str)
	{
		throw new NotImplementedException();
	}

	/// <summary>
	/// The system the game runs on, as the language codes name it ("Log" + tag).
	/// </summary>
	internal static string GetOsTag()
	{
		if (OperatingSystem.IsWindows())
			return "Win";
		if (OperatingSystem.IsMacOS())
			return "Mac";
		return "Linux";
	}

	/// <summary>
	/// Message followed by where it comes from (file, section).
	/// </summary>
	internal static string AddContext(string Message, string Context)
	{
		if (string.IsNullOrEmpty(Context))
			return Message;
		return Message + " (in " + Context + ")";
	}

	/// <summary>
	/// Index of Name in Names; when missing, a warning naming Kind and Context, and Default. No
	/// name (an absent key) gives Default without a warning.
	/// </summary>
	internal static int GetIndex(string Name, string[] Names, string Kind, string Context = null, int Default = -1)
	{
		if (Name == null)
			return Default;
		for (int i = 0; i < Names.Length; i++)
		{
			if (Names[i] == Name)
				return i;
		}
		Debug.LogWarning(AddContext("Unknown " + Kind + " '" + Name + "'", Context));
		return Default;
	}

	/// <summary>
	/// The parts of Str between Separators, without the blanks around them; blank parts are
	/// skipped (so several spaces separate as one), but a blank Str gives one empty part.
	/// </summary>
	internal static string[] GetToken(string Str, char Separator = ' ')
	{
		List<string> Tokens = new List<string>();
		foreach (string Part in Str.Split(Separator))
		{
			string Token = Part.Trim(c_Blanks);
			if (Token.Length > 0)
				Tokens.Add(Token);
		}
		if (Tokens.Count == 0)
			Tokens.Add(string.Empty);
		return Tokens.ToArray();
	}

	static readonly char[] c_Blanks = new char[] { ' ', '\t', '\r', '\n' };

	static bool IsBlank(char C)
	{
		return C == ' ' || C == '\t' || C == '\r' || C == '\n';
	}

	/// <summary>
	/// Reads the next word of Str from Position and moves Position past it. A word ends at a blank
	/// or at the end; SkipBefore skips the blanks before it, SkipAfter also the blanks after it.
	/// At the end of Str the word is empty.
	/// </summary>
	internal static string GetString(string Str, ref int Position, bool SkipBefore, bool SkipAfter)
	{
		if (SkipBefore)
			Position = GoTo1stChar(Str, Position);
		int Start = Position;
		while (Position < Str.Length && !IsBlank(Str[Position]))
			Position++;
		string Word = Str.Substring(Start, Position - Start);
		if (SkipAfter)
			Position = GoTo1stChar(Str, Position);
		return Word;
	}

	/// <summary>
	/// The position of the first character that is not a blank, from Position on (the length of
	/// Str when there is none).
	/// </summary>
	internal static int GoTo1stChar(string Str, int Position)
	{
		if (Position < 0)
			Position = 0;
		while (Position < Str.Length && IsBlank(Str[Position]))
			Position++;
		return Position;
	}

	internal static bool IsNumber(string Str)
	{
		return double.TryParse(Str, NumberStyles.Float, CultureInfo.InvariantCulture, out _);
	}

	/// <summary>
	/// Removes the /* */ comments. LineComments: also the // comments, up to the end of their line
	/// (when false they stay, and a /* in them starts nothing). Trim: the blanks at both ends of
	/// each line go. BlankLines: the lines left empty go, and the lines are joined by '\n' with no
	/// '\n' after the last one.
	/// The ini files are read with all three off, so that their // comments are written back.
	/// </summary>
	internal static string RemoveComment(string Text, bool LineComments, bool Trim, bool BlankLines)
	{
		StringBuilder Sb = new StringBuilder(Text.Length);
		int i = 0;
		while (i < Text.Length)
		{
			char C = Text[i];
			char Next = i + 1 < Text.Length ? Text[i + 1] : '\0';
			if (C == '/' && Next == '/')
			{
				int End = Text.IndexOf('\n', i);
				if (End < 0)
					End = Text.Length;
				if (!LineComments)
					Sb.Append(Text, i, End - i);
				i = End;
			}
			else if (C == '/' && Next == '*')
			{
				int End = Text.IndexOf("*/", i + 2, StringComparison.Ordinal);
				i = End < 0 ? Text.Length : End + 2;
			}
			else
			{
				Sb.Append(C);
				i++;
			}
		}
		if (!Trim && !BlankLines)
			return Sb.ToString();
		string[] Lines = Sb.ToString().Split('\n');
		StringBuilder Result = new StringBuilder(Sb.Length);
		for (int l = 0; l < Lines.Length; l++)
		{
			string Line = Trim ? Lines[l].Trim(c_Blanks) : Lines[l];
			if (BlankLines)
			{
				if (Line.Trim(c_Blanks).Length == 0)
					continue;
				if (Result.Length > 0)
					Result.Append('\n');
			}
			else if (l > 0)
				Result.Append('\n');
			Result.Append(Line);
		}
		return Result.ToString();
	}

	/// <summary>
	/// Str cut into lines of at most MaxChar shown characters (rich-text tags are not counted), also
	/// appended to Sb when given. Lines are cut at spaces (a run of spaces counts as one); a word
	/// longer than MaxChar keeps a line of its own; the line breaks of Str stay.
	/// </summary>
	internal static string BreakLine(string Str, int MaxChar = 40, CStringBuilder Sb = null)
	{
		StringBuilder Result = new StringBuilder(Str.Length + 8);
		string[] Paragraphs = Str.Split('\n');
		for (int p = 0; p < Paragraphs.Length; p++)
		{
			if (p > 0)
				Result.Append('\n');
			int LineLength = 0;
			foreach (string Word in Paragraphs[p].Split(' ', StringSplitOptions.RemoveEmptyEntries))
			{
				int Shown = Regex.Replace(Word, "<[^<>]*>", string.Empty).Length;
				if (LineLength > 0)
				{
					if (LineLength + 1 + Shown > MaxChar)
					{
						Result.Append('\n');
						LineLength = 0;
					}
					else
					{
						Result.Append(' ');
						LineLength++;
					}
				}
				Result.Append(Word);
				LineLength += Shown;
			}
		}
		string Broken = Result.ToString();
		if (Sb != null)
			Sb.StrBld.Append(Broken);
		return Broken;
	}

	/// <summary>
	/// Str followed by tabs up to the column Width (tab stops every 8 characters); none when Str
	/// already reaches it.
	/// </summary>
	internal static string FillTab(string Str, int Width)
	{
		int Column = Str.Length;
		while (Column < Width)
		{
			Str += '\t';
			Column = (Column / 8 + 1) * 8;
		}
		return Str;
	}

	/// <summary>
	/// Value with its sign, "+" for zero and up: "+3", "-2" (DisplayInt, rounded) or "+1.5".
	/// </summary>
	internal static string GetSignFormat(float Value, bool DisplayInt)
	{
		if (DisplayInt)
			return Mathf.RoundToInt(Value).ToString("+0;-0;+0");
		return Value.ToString("+0.0;-0.0;+0.0");
	}

	/// <summary>
	/// The names (without folder) of the files of Dir matching Pattern, the user's and the shipped
	/// ones (CTooFile.FindFiles); a warning naming Kind when there are none.
	/// </summary>
	internal static string[] FindAllFiles(string Dir, string Pattern, string Kind)
	{
		string[] Files = CTooFile.FindFiles(Dir, Pattern);
		for (int i = 0; i < Files.Length; i++)
			Files[i] = CTooFile.GetName(Files[i]);
		if (Files.Length == 0)
			Debug.LogWarning("Can't find any " + Kind + " ('" + Pattern + "' in '" + Dir + "')");
		return Files;
	}

	/// <summary>
	/// A number in [0, 1) that depends only on Seed, the same on every run.
	/// </summary>
	internal static float FastRand(int Seed)
	{
		uint X = (uint)Seed;
		X ^= X >> 16;
		X *= 0x7feb352d;
		X ^= X >> 15;
		X *= 0x846ca68b;
		X ^= X >> 16;
		return (X & 0xffffff) / 16777216f;
	}

	/// <summary>
	/// The other of the two indices 0 and 1.
	/// </summary>
	internal static int Opp(int Index)
	{
		return 1 - Index;
	}

	internal static T[] NewArray<T>(int Count) where T : new()
	{
		T[] Array = new T[Count];
		for (int i = 0; i < Count; i++)
			Array[i] = new T();
		return Array;
	}

	internal static void Swap<T>(ref T A, ref T B)
	{
		T Temp = A;
		A = B;
		B = Temp;
	}
}
