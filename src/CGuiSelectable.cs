using System;
using UnityEngine;

/// <summary>
/// A mob (or other entity) that the mouse can select; the selection is drawn with an outline shader.
/// </summary>
class CGuiSelectable : CGuiEntity
{
	// The selected one.
	internal static CGuiSelectable A;
	internal static Shader m_SelectShader;
	internal static Shader m_SelectShaderTransparent;
	internal static Shader m_SelectShaderCutOut;

	// The selection under the name CEntity.cs uses.
	internal static CGuiSelectable sSelected {
		get { return A; }
		set { A = value; }
	}

	// The entity under the name TOClient.cs uses.
	internal CEntity Ancestor {
		get { return avz; }
		set { avz = value; }
	}

	internal static void ClearSelection()
	{
		throw new NotImplementedException();
	}

	internal void Select()
	{
		throw new NotImplementedException();
	}

	internal void SetSelection()
	{
		throw new NotImplementedException();
	}

	internal void SetColor(Color Col)
	{
		throw new NotImplementedException();
	}

	internal void RestoreColor()
	{
		throw new NotImplementedException();
	}

	internal void DetachIndicator(bool p0)
	{
		throw new NotImplementedException();
	}
}
