/// <summary>
/// A link of a doubly linked chain: A is the previous element, a the next one. The chain may be
/// held by a CChainList, or be linked by hand as CTooIni links its entries.
/// </summary>
internal class CChainElement
{
	internal CChainElement A;
	internal CChainElement a;

	/// <summary>
	/// The other name of a, the next element.
	/// </summary>
	internal CChainElement m_NextLink { get { return a; } set { a = value; } }
	internal CChainElement m_Next { get { return a; } set { a = value; } }	// the name CDot.cs and CDotList.cs use

	/// <summary>
	/// Links this element right after Prev, outside any list.
	/// </summary>
	internal void AddAfter(CChainElement Prev)
	{
		A = Prev;
		a = Prev.a;
		if (a != null)
			a.A = this;
		Prev.a = this;
	}

	/// <summary>
	/// Links this element right before Next, outside any list.
	/// </summary>
	internal void AddBefore(CChainElement Next)
	{
		a = Next;
		A = Next.A;
		if (A != null)
			A.a = this;
		Next.A = this;
	}

	/// <summary>
	/// Unlinks this element from its neighbours. A list holding it is not told: use
	/// CChainList.Remove for an element of a list.
	/// </summary>
	internal void Remove()
	{
		if (A != null)
			A.a = a;
		if (a != null)
			a.A = A;
		A = a = null;
	}
}
