// Stand-in for the particle-FX pack's EffectSettings script, compiled into the game's assembly (its event carries the game's CollisionInfo): elements shown/hidden on a timer; CollisionEnter is never raised.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class EffectSettings : MonoBehaviour
{
	public event EventHandler<CollisionInfo> CollisionEnter;

	private readonly List<GameObject> m_ActiveElements = new List<GameObject>();
	private readonly List<GameObject> m_InactiveElements = new List<GameObject>();

	// An element that is shown now: it is hidden once its time is up.
	public void RegistreActiveElement(GameObject element, float time)
	{
		m_ActiveElements.Add(element);
		StartCoroutine(SetActiveAfter(element, time, false));
	}

	// An element that is hidden now (the caller deactivates it): it is shown once its time is up.
	public void RegistreInactiveElement(GameObject element, float time)
	{
		m_InactiveElements.Add(element);
		StartCoroutine(SetActiveAfter(element, time, true));
	}

	private IEnumerator SetActiveAfter(GameObject element, float time, bool active)
	{
		yield return new WaitForSeconds(time);
		if (element != null)
			element.SetActive(active);
	}
}
