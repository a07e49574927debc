using System;
using UnityEngine;

/// <summary>
/// A mob (or other entity) that the mouse can select; the selection is drawn with an outline shader
/// and the Models/Selected marker set on it.
/// </summary>
class CGuiSelectable : CGuiEntity
{
	// The selected one.
	internal static CGuiSelectable A;
	internal static Shader m_SelectShader;
	internal static Shader m_SelectShaderTransparent;
	internal static Shader m_SelectShaderCutOut;

	// The outline of the selected target.
	static readonly Color SelectColor = new Color(1f, 0.25f, 0.1f, 1f);
	// The marker on the selected one.
	static GameObject m_Indicator;

	// Each renderer's own shader while an outline is shown.
	Renderer[] m_Renderers;
	Shader[] m_Shaders;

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
		if (A == null) {
			return;
		}
		CGuiSelectable Old = A;
		A = null;
		Old.RestoreColor();
		Old.DetachIndicator(true);
	}

	// Its kind for the mouse: a selectable (CGame.Update selects a mob so).
	void Awake()
	{
		avy = s.C;
	}

	// A click selects it.
	internal override void OnMouseDown()
	{
		Select();
	}

	// The player picks it as the target.
	internal void Select()
	{
		SetSelection();
	}

	// It becomes the selection: outlined, with the marker.
	internal void SetSelection()
	{
		if (A == this) {
			return;
		}
		ClearSelection();
		A = this;
		SetColor(SelectColor);
		if (m_Indicator == null) {
			m_Indicator = Instantiate(Resources.Load("Models/Selected", typeof(GameObject))) as GameObject;
		}
		m_Indicator.SetActive(true);
		m_Indicator.transform.parent = transform;
		m_Indicator.transform.localPosition = Vector3.zero;
	}

	// Its renderers get the outline shader (the transparent or cut-out one for such materials) in the colour.
	internal void SetColor(Color Col)
	{
		if (m_Renderers == null) {
			m_Renderers = GetComponentsInChildren<Renderer>();
			m_Shaders = new Shader[m_Renderers.Length];
			for (int i = 0; i < m_Renderers.Length; i++) {
				m_Shaders[i] = m_Renderers[i].material.shader;
			}
		}
		for (int i = 0; i < m_Renderers.Length; i++) {
			string Name = m_Shaders[i] != null ? m_Shaders[i].name : string.Empty;
			Material Mat = m_Renderers[i].material;
			Mat.shader = Name.Contains("Transparent") ? m_SelectShaderTransparent : (Name.Contains("Cutout") || Name.Contains("CutOut") ? m_SelectShaderCutOut : m_SelectShader);
			Mat.SetColor("_OutlineColor", Col);
		}
	}

	// Back to the outline of the selection if it is the selected one, else to its own shaders.
	internal void RestoreColor()
	{
		if (A == this) {
			SetColor(SelectColor);
			return;
		}
		if (m_Renderers == null) {
			return;
		}
		for (int i = 0; i < m_Renderers.Length; i++) {
			m_Renderers[i].material.shader = m_Shaders[i];
		}
		m_Renderers = null;
		m_Shaders = null;
	}

	// Takes the marker off it (before it goes away), hidden if p0.
	internal void DetachIndicator(bool p0)
	{
		if (m_Indicator == null || m_Indicator.transform.parent != transform) {
			return;
		}
		m_Indicator.transform.parent = null;
		if (p0) {
			m_Indicator.SetActive(false);
		}
	}
}
