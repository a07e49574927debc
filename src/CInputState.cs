using System;

/// <summary>
/// Held by CGame as m_InputState; nothing reads or writes it.
/// </summary>
class CInputState
{
}
