/*
 * Serializable record of a pin: position, owning tile, and linked brother pin.
 */
using System;
using UnityEngine;

[Serializable]
public class TilePin
{
	public Vector3 Position;

	public GridTile tile;

	public bool connectedWithBrother;

	public bool reversed;

	public TilePin brother;
}
