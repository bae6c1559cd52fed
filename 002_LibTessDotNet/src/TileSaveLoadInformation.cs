/*
 * Stores one tile's saved position, rotation and list of pin direction flags. It converts them to
 * and from an IWConfig under the keys position, rotation, pinsDirections and uid. Deserialize
 * fills and returns this instance, while Serialize writes into the given config, or a new one, and
 * returns it.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class TileSaveLoadInformation : IIWConfigSerializable<TileSaveLoadInformation>
{
	private Vector3 position;

	private Quaternion rotation;

	private string uid = "TileSaveLoadInformation";

	private List<bool> pinsDirections = new List<bool>();

	public string Uid
	{
		get
		{
			return uid;
		}
		set
		{
			uid = value;
		}
	}

	public List<bool> PinsDirections
	{
		get
		{
			return pinsDirections;
		}
		set
		{
			pinsDirections = value;
		}
	}

	public Vector3 Position
	{
		get
		{
			return position;
		}
		set
		{
			position = value;
		}
	}

	public Quaternion Rotation
	{
		get
		{
			return rotation;
		}
		set
		{
			rotation = value;
		}
	}

	public TileSaveLoadInformation Deserialize(IWConfig configSource)
	{
		if (configSource == null)
		{
			return this;
		}
		// The flag list is replaced only when the array exists. Each element is unboxed to bool,
		// so an element of any other type throws.
		if (configSource.GetParameterAsArray("pinsDirections") != null)
		{
			PinsDirections = new List<bool>();
			foreach (object item in configSource.GetParameterAsArray("pinsDirections"))
			{
				PinsDirections.Add((bool)item);
			}
		}
		position = configSource.GetParameterAsVector3("position");
		rotation = configSource.GetParameterAsQuaternion("rotation");
		Uid = configSource.GetParameterAsString("uid");
		return this;
	}

	public IWConfig Serialize(IWConfig configTarget = null)
	{
		if (configTarget == null)
		{
			configTarget = new IWConfig();
		}
		// The flags are copied into an ArrayList so they can be stored as a config array.
		configTarget.SetParameterAsArray("pinsDirections", new ArrayList(PinsDirections.ToArray()));
		configTarget.SetParameterAsVector3("position", position);
		configTarget.SetParameterAsQuaternion("rotation", rotation);
		configTarget.SetParameterAsString("uid", Uid);
		return configTarget;
	}
}
