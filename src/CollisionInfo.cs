/*
 * Carries the raycast hit of a reported collision as event arguments.
 */
using UnityEngine;
using System;

public class CollisionInfo : EventArgs
{
    public RaycastHit hit;
}
