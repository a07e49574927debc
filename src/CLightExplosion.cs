using UnityEngine;

// Lets the light of an explosion drop off slowly instead of vanishing with the blast.
public class CLightExplosion : MonoBehaviour
{
	Light m_Light;
	float m_DropPerSecond;

	/// <summary>
	/// The light fades from its current intensity to zero in DropTime seconds (0 or less: at once).
	/// </summary>
	internal void SetDropRate(float DropTime)
	{
		m_Light = GetComponent<Light>();
		if (m_Light == null)
			return;
		m_DropPerSecond = DropTime > 0f ? m_Light.intensity / DropTime : float.MaxValue;
	}

	void Update()
	{
		if (m_Light == null)
			return;
		m_Light.intensity = Mathf.Max(0f, m_Light.intensity - m_DropPerSecond * Time.deltaTime);
	}
}
