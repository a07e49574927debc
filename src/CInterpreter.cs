using System;
using System.Collections.Generic;

/// <summary>
/// The formula language of the data files: EvalTree parses a formula into a tree of F nodes, which
/// are worked out against a dictionary of variables (see CDictionary).
/// </summary>
internal class CInterpreter
{
	/// <summary>
	/// Kind of a node (F.GetType): B a node with two operands (I), b a node with a list of
	/// operands (N).
	/// </summary>
	internal enum e : int
	{
		A = 0,
		a = 1,
		B = 2,
		b = 3,
	}

	/// <summary>
	/// A node of a formula tree.
	/// </summary>
	internal class F
	{
		internal new virtual e GetType()
		{
			throw new NotImplementedException();
		}

		internal virtual float GetValue(Dictionary<string, double> Variables = null)
		{
			throw new NotImplementedException();
		}

		internal virtual int GetValueInt(Dictionary<string, double> Variables)
		{
			throw new NotImplementedException();
		}

		internal virtual bool ContainVariable(string Name)
		{
			throw new NotImplementedException();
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
	}

	/// <summary>
	/// A node with two operands.
	/// </summary>
	internal class I : F
	{
		internal F A;
		internal F a;
	}

	/// <summary>
	/// A product of its two operands (MobDesc.AddScale scales a formula with it).
	/// </summary>
	internal class l : I
	{
	}

	/// <summary>
	/// A node with a list of operands.
	/// </summary>
	internal class N : F
	{
		internal F[] A;
	}

	/// <summary>
	/// The formula that stands for a missing one (CGameDb.GetAttribute).
	/// </summary>
	internal static F axf;

	internal static F EvalTree(string Formula)
	{
		throw new NotImplementedException();
	}

	/// <summary>
	/// Works out Formula at once, with Variables and the values of Ini.
	/// </summary>
	internal static double Eval(string Formula, Dictionary<string, double> Variables, CTooIni Ini = null)
	{
		throw new NotImplementedException();
	}
}
