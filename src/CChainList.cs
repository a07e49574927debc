using System.Collections;

/// <summary>
/// Head of a chain of CChainElement: A is the first element (m_First), acv the number of elements
/// (Count). An element belongs to one list at a time.
/// </summary>
internal class CChainList : IEnumerable
{
	internal CChainElement A;
	internal int acv;

	internal CChainElement m_First { get { return A; } set { A = value; } }
	internal int Count { get { return acv; } set { acv = value; } }

	/// <summary>
	/// Adds Element at the front.
	/// </summary>
	internal void Add(CChainElement Element)
	{
		Element.A = null;
		Element.a = A;
		if (A != null)
			A.A = Element;
		A = Element;
		acv++;
	}

	internal void AddFirst(CChainElement Element) { Add(Element); }

	/// <summary>
	/// Moves every element of Other to the end of this list; Other is left empty.
	/// </summary>
	internal void Add(CChainList Other)
	{
		if (Other == this || Other.A == null)
			return;
		CChainElement Last = GetLast();
		if (Last == null)
			A = Other.A;
		else
		{
			Last.a = Other.A;
			Other.A.A = Last;
		}
		acv += Other.acv;
		Other.A = null;
		Other.acv = 0;
	}

	internal void AddEnd(CChainElement Element)
	{
		CChainElement Last = GetLast();
		if (Last == null)
			Add(Element);
		else
			AddAfter(Element, Last);
	}

	/// <summary>
	/// Inserts Element right after Prev, which is in this list.
	/// </summary>
	internal void AddAfter(CChainElement Element, CChainElement Prev)
	{
		Element.AddAfter(Prev);
		acv++;
	}

	/// <summary>
	/// Inserts Element right before Next, which is in this list.
	/// </summary>
	internal void AddBefore(CChainElement Element, CChainElement Next)
	{
		Element.AddBefore(Next);
		if (Next == A)
			A = Element;
		acv++;
	}

	internal void Remove(CChainElement Element)
	{
		if (Element == A)
			A = Element.a;
		Element.Remove();
		acv--;
	}

	internal void Remove(int Index)
	{
		Remove(Get(Index));
	}

	internal void Clear()
	{
		CChainElement Element = A;
		while (Element != null)
		{
			CChainElement Next = Element.a;
			Element.A = Element.a = null;
			Element = Next;
		}
		A = null;
		acv = 0;
	}

	/// <summary>
	/// The element at Index (0 is the first), or null past the end.
	/// </summary>
	internal CChainElement Get(int Index)
	{
		CChainElement Element = A;
		for (; Element != null && Index > 0; Index--)
			Element = Element.a;
		return Element;
	}

	internal CChainElement GetLast()
	{
		CChainElement Element = A;
		if (Element == null)
			return null;
		while (Element.a != null)
			Element = Element.a;
		return Element;
	}

	/// <summary>
	/// The next element is read before the current one is returned, so the loop body may remove
	/// the current element.
	/// </summary>
	public IEnumerator GetEnumerator()
	{
		CChainElement Next;
		for (CChainElement Element = A; Element != null; Element = Next)
		{
			Next = Element.a;
			yield return Element;
		}
	}
}
