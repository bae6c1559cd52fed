/*
 * Holds two Unity-serializable Vector3 fields, d_in and d_out; the empty constructor leaves both
 * at zero.
 */
using System;
using UnityEngine;

[Serializable]
public class GridPointDeviationConcrete
{
	public Vector3 d_in;
	public Vector3 d_out;
	public GridPointDeviationConcrete(){
		
	}
}
