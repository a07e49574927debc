using System;

/// <summary>
/// Held by CGame as m_Selection; nothing reads or writes it.
/// </summary>
class CSelection
{
}
