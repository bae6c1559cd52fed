/*
 * Component giving access to a pin prefab's point objects and sphere collider.
 */
using System.Collections.Generic;
using UnityEngine;

public class TilePinPrefab : MonoBehaviour
{
	public List<GameObject> points;

	public SphereCollider pinCollider;
}
