using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

/// <summary>
/// The formula language of the data files: EvalTree parses a formula into a tree of F nodes, which
/// are worked out against a dictionary of variables (see CDictionary).
/// A formula is made of numbers ("0.5"), variables (a name: "Lvl", "BaseHP", or "Section.Key" for
/// a value of the ini given to Eval), parentheses, functions (Min, Max, Abs, Floor, Ceil, Round,
/// Pow, Sqrt, with their arguments between parentheses, separated by commas) and the operators,
/// from the loosest to the tightest: "||"; "&&"; "==" "!=" "&lt;" "&lt;=" "&gt;" "&gt;="; "+" "-";
/// "*" "/"; the sign "-". Operators of one level group from the left ("8 / 4 / 2" is 1);
/// comparisons and "&&", "||" give 1 (true) or 0. A variable that has no value is worth 0.
/// </summary>
internal class CInterpreter
{
	/// <summary>
	/// Kind of a node (F.GetType): A a constant, a a variable, B a node with two operands (I), b a
	/// node with a list of operands (N).
	/// </summary>
	internal enum e : int
	{
		A = 0,
		a = 1,
		B = 2,
		b = 3,
	}

	/// <summary>
	/// A node of a formula tree. A bare F is the formula that stands for a missing one: it is worth 0.
	/// </summary>
	internal class F
	{
		internal new virtual e GetType()
		{
			return e.A;
		}

		internal virtual float GetValue(Dictionary<string, double> Variables = null)
		{
			return (float)Compute(Variables);
		}

		internal virtual int GetValueInt(Dictionary<string, double> Variables)
		{
			return Mathf.RoundToInt(GetValue(Variables));
		}

		internal virtual bool ContainVariable(string Name)
		{
			return false;
		}

		internal virtual double Compute(Dictionary<string, double> Variables)
		{
			return 0;
		}
	}

	/// <summary>
	/// A constant.
	/// </summary>
	internal class f : F
	{
		internal double m_Value;

		internal f(double Value)
		{
			m_Value = Value;
		}

		internal override double Compute(Dictionary<string, double> Variables)
		{
			return m_Value;
		}
	}

	/// <summary>
	/// A variable: its value in the dictionary, else in the ini given to Eval ("Section.Key"),
	/// else 0.
	/// </summary>
	internal class CVariable : F
	{
		internal string m_Name;

		internal CVariable(string Name)
		{
			m_Name = Name;
		}

		internal override e GetType()
		{
			return e.a;
		}

		internal override bool ContainVariable(string Name)
		{
			return m_Name == Name;
		}

		internal override double Compute(Dictionary<string, double> Variables)
		{
			double Value;
			if (Variables != null && Variables.TryGetValue(m_Name, out Value)) return Value;
			if (m_Ini != null && m_Name.IndexOf('.') > 0) return m_Ini.GetDouble(m_Name, 0);
			return 0;
		}
	}

	/// <summary>
	/// A node with two operands, A and a, joined by the operator m_Op ('+', '-', '*', '/', '&lt;',
	/// '&gt;', 'l' for "&lt;=", 'g' for "&gt;=", '=' for "==", '!' for "!=", '&' for "&&", '|' for "||").
	/// </summary>
	internal class I : F
	{
		internal F A;
		internal F a;
		internal char m_Op;

		internal override e GetType()
		{
			return e.B;
		}

		internal override bool ContainVariable(string Name)
		{
			return A.ContainVariable(Name) || a.ContainVariable(Name);
		}

		internal override double Compute(Dictionary<string, double> Variables)
		{
			double Left = A.Compute(Variables);
			double Right = a.Compute(Variables);
			switch (m_Op)
			{
				case '+': return Left + Right;
				case '-': return Left - Right;
				case '*': return Left * Right;
				case '/': return Left / Right;
				case '<': return Left < Right ? 1 : 0;
				case '>': return Left > Right ? 1 : 0;
				case 'l': return Left <= Right ? 1 : 0;
				case 'g': return Left >= Right ? 1 : 0;
				case '=': return Left == Right ? 1 : 0;
				case '!': return Left != Right ? 1 : 0;
				case '&': return (Left != 0 && Right != 0) ? 1 : 0;
				default: return (Left != 0 || Right != 0) ? 1 : 0;
			}
		}
	}

	/// <summary>
	/// A product of its two operands (MobDesc.AddScale scales a formula with it).
	/// </summary>
	internal class l : I
	{
		internal l()
		{
			m_Op = '*';
		}
	}

	/// <summary>
	/// A node with a list of operands: the function m_Name applied to A.
	/// </summary>
	internal class N : F
	{
		internal F[] A;
		internal string m_Name;

		internal override e GetType()
		{
			return e.b;
		}

		internal override bool ContainVariable(string Name)
		{
			for (int i = 0; i < A.Length; i++)
			{
				if (A[i].ContainVariable(Name)) return true;
			}
			return false;
		}

		internal override double Compute(Dictionary<string, double> Variables)
		{
			double Value = A[0].Compute(Variables);
			switch (m_Name)
			{
				case "Min":
					for (int i = 1; i < A.Length; i++) Value = Math.Min(Value, A[i].Compute(Variables));
					return Value;
				case "Max":
					for (int i = 1; i < A.Length; i++) Value = Math.Max(Value, A[i].Compute(Variables));
					return Value;
				case "Abs": return Math.Abs(Value);
				case "Floor": return Math.Floor(Value);
				case "Ceil": return Math.Ceiling(Value);
				case "Round": return Math.Round(Value, MidpointRounding.AwayFromZero);
				case "Sqrt": return Math.Sqrt(Value);
				default: return Math.Pow(Value, A[1].Compute(Variables));
			}
		}
	}

	/// <summary>
	/// The functions and how many arguments each takes (-1: one or more).
	/// </summary>
	static string[] FunctionNames = { "Min", "Max", "Abs", "Floor", "Ceil", "Round", "Sqrt", "Pow" };
	static int[] FunctionArgs = { -1, -1, 1, 1, 1, 1, 1, 2 };

	/// <summary>
	/// The formula that stands for a missing one (CGameDb.GetAttribute).
	/// </summary>
	internal static F axf;

	/// <summary>
	/// The ini whose values the variables read while Eval works a formula out.
	/// </summary>
	static CTooIni m_Ini;

	// The formula being parsed, the position in it and the error met, if any.
	string m_Text;
	int m_Pos;
	string m_Error;

	/// <summary>
	/// The tree of Formula; null when there is no formula (null or blank) or when it has an error,
	/// which is logged.
	/// </summary>
	internal static F EvalTree(string Formula)
	{
		if (Formula == null || Formula.Trim().Length == 0) return null;
		CInterpreter Parser = new CInterpreter();
		F Tree = Parser.Parse(Formula);
		if (Tree == null) Debug.LogError("Error in Formula '" + Formula + "': " + Parser.m_Error);
		return Tree;
	}

	/// <summary>
	/// Works out Formula at once, with Variables and the values of Ini. A text that is not a
	/// formula (a dialog's string value) is worth 0, as an unknown variable is.
	/// </summary>
	internal static float Eval(string Formula, Dictionary<string, double> Variables, CTooIni Ini = null)
	{
		F Tree = new CInterpreter().Parse(Formula);
		if (Tree == null) return 0;
		m_Ini = Ini;
		float Value = Tree.GetValue(Variables);
		m_Ini = null;
		return Value;
	}

	F Parse(string Formula)
	{
		m_Text = Formula;
		m_Pos = 0;
		F Tree = ParseOr();
		if (Tree != null && Peek() != '\0')
		{
			Tree = Fail("Unexpected '" + m_Text.Substring(m_Pos) + "'");
		}
		return Tree;
	}

	F Fail(string Error)
	{
		if (m_Error == null) m_Error = Error;
		return null;
	}

	/// <summary>
	/// The next character that is not a blank ('\0' at the end).
	/// </summary>
	char Peek()
	{
		while (m_Pos < m_Text.Length && char.IsWhiteSpace(m_Text[m_Pos])) m_Pos++;
		return m_Pos < m_Text.Length ? m_Text[m_Pos] : '\0';
	}

	/// <summary>
	/// Takes the operator Op if it comes next.
	/// </summary>
	bool Take(string Op)
	{
		Peek();
		if (string.CompareOrdinal(m_Text, m_Pos, Op, 0, Op.Length) != 0) return false;
		m_Pos += Op.Length;
		return true;
	}

	static F Join(F Left, char Op, F Right)
	{
		if (Left == null || Right == null) return null;
		I Node = new I();
		Node.A = Left;
		Node.a = Right;
		Node.m_Op = Op;
		return Node;
	}

	F ParseOr()
	{
		F Left = ParseAnd();
		while (Left != null && Take("||")) Left = Join(Left, '|', ParseAnd());
		return Left;
	}

	F ParseAnd()
	{
		F Left = ParseCompare();
		while (Left != null && Take("&&")) Left = Join(Left, '&', ParseCompare());
		return Left;
	}

	F ParseCompare()
	{
		F Left = ParseSum();
		while (Left != null)
		{
			if (Take("==")) Left = Join(Left, '=', ParseSum());
			else if (Take("!=")) Left = Join(Left, '!', ParseSum());
			else if (Take("<=")) Left = Join(Left, 'l', ParseSum());
			else if (Take(">=")) Left = Join(Left, 'g', ParseSum());
			else if (Take("<")) Left = Join(Left, '<', ParseSum());
			else if (Take(">")) Left = Join(Left, '>', ParseSum());
			else break;
		}
		return Left;
	}

	F ParseSum()
	{
		F Left = ParseProduct();
		while (Left != null)
		{
			if (Take("+")) Left = Join(Left, '+', ParseProduct());
			else if (Take("-")) Left = Join(Left, '-', ParseProduct());
			else break;
		}
		return Left;
	}

	F ParseProduct()
	{
		F Left = ParseSign();
		while (Left != null)
		{
			if (Take("*")) Left = Join(Left, '*', ParseSign());
			else if (Take("/")) Left = Join(Left, '/', ParseSign());
			else break;
		}
		return Left;
	}

	/// <summary>
	/// "-x" is read as "0 - x".
	/// </summary>
	F ParseSign()
	{
		if (Take("-")) return Join(new f(0), '-', ParseSign());
		return ParseOperand();
	}

	F ParseOperand()
	{
		char c = Peek();
		if (c == '(')
		{
			m_Pos++;
			F Inner = ParseOr();
			if (Inner == null) return null;
			if (!Take(")")) return Fail("Missing ')'");
			return Inner;
		}

		int Start = m_Pos;
		if (char.IsDigit(c) || c == '.')
		{
			while (m_Pos < m_Text.Length && (char.IsDigit(m_Text[m_Pos]) || m_Text[m_Pos] == '.')) m_Pos++;
			double Value;
			if (!double.TryParse(m_Text.Substring(Start, m_Pos - Start), NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out Value))
			{
				return Fail("Bad number '" + m_Text.Substring(Start, m_Pos - Start) + "'");
			}
			return new f(Value);
		}

		if (char.IsLetter(c) || c == '_')
		{
			while (m_Pos < m_Text.Length && (char.IsLetterOrDigit(m_Text[m_Pos]) || m_Text[m_Pos] == '_' || m_Text[m_Pos] == '.')) m_Pos++;
			string Name = m_Text.Substring(Start, m_Pos - Start);
			if (Peek() != '(') return new CVariable(Name);

			m_Pos++;
			int Function = Array.IndexOf(FunctionNames, Name);
			if (Function < 0) return Fail("Unknown function '" + Name + "'");
			List<F> Args = new List<F>();
			do
			{
				F Arg = ParseOr();
				if (Arg == null) return null;
				Args.Add(Arg);
			} while (Take(","));
			if (!Take(")")) return Fail("Missing ')' after the arguments of '" + Name + "'");
			if (FunctionArgs[Function] >= 0 ? Args.Count != FunctionArgs[Function] : Args.Count < 1)
			{
				return Fail("'" + Name + "' takes " + (FunctionArgs[Function] >= 0 ? FunctionArgs[Function].ToString() : "one or more") + " arguments, not " + Args.Count);
			}
			N Node = new N();
			Node.m_Name = Name;
			Node.A = Args.ToArray();
			return Node;
		}

		if (c == '\0') return Fail("Missing operand at the end");
		return Fail("Unexpected '" + c + "'");
	}
}
