/// <summary>
/// Holds one saved puzzle game: its puzzle and package ids, tile count, pin index, distortion
/// factor, rotation and photo flags, progress, and per-tile records. It converts these to and from
/// an IWConfig under fixed key names. Deserialize fills this same instance and returns it, while
/// Serialize writes into the given config, or a new one, and returns that. The key strings in the
/// two methods must match, or a saved field will not come back on load.
/// </summary>
public class PuzzleSaveLoadInformation : IIWConfigSerializable<PuzzleSaveLoadInformation>
{
	private int pinIndex;

	private float distortionFactor;

	private int tilesCount;

	private bool rotationEnabled;

	private bool photo;

	private int progressPercents;

	private string uid = "PuzzleSaveLoadInformation";

	private IWConfigCachedContainer<TileSaveLoadInformation> tileInformations = new IWConfigCachedContainer<TileSaveLoadInformation>("tileInformations");

	/// <summary>
	/// Empty rather than null by default; PuzzleSaveLoadManager drops loaded entries whose package
	/// or puzzle id is null.
	/// </summary>
	private string targetPuzzleId = string.Empty;

	private string targetPackageId = string.Empty;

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

	public IWConfigCachedContainer<TileSaveLoadInformation> TileInformations
	{
		get
		{
			return tileInformations;
		}
		set
		{
			tileInformations = value;
		}
	}

	public int PinIndex
	{
		get
		{
			return pinIndex;
		}
		set
		{
			pinIndex = value;
		}
	}

	public float DistortionFactor
	{
		get
		{
			return distortionFactor;
		}
		set
		{
			distortionFactor = value;
		}
	}

	public int TilesCount
	{
		get
		{
			return tilesCount;
		}
		set
		{
			tilesCount = value;
		}
	}

	public string TargetPuzzleId
	{
		get
		{
			return targetPuzzleId;
		}
		set
		{
			targetPuzzleId = value;
		}
	}

	public string TargetPackageId
	{
		get
		{
			return targetPackageId;
		}
		set
		{
			targetPackageId = value;
		}
	}

	public bool RotationEnabled
	{
		get
		{
			return rotationEnabled;
		}
		set
		{
			rotationEnabled = value;
		}
	}

	public bool Photo
	{
		get
		{
			return photo;
		}
		set
		{
			photo = value;
		}
	}

	public int ProgressPercents
	{
		get
		{
			return progressPercents;
		}
		set
		{
			progressPercents = value;
		}
	}

	public PuzzleSaveLoadInformation Deserialize(IWConfig configSource)
	{
		if (configSource == null)
		{
			// A null source leaves every field unchanged and still returns this instance.
			return this;
		}
		// The tile container is replaced only when the config holds a tileInformations list;
		// otherwise the current container and its tiles are kept.
		if (configSource.GetParameterAsList("tileInformations") != null)
		{
			// A fresh container is built, so the tiles of the replaced container do not carry over
			// into the loaded game.
			TileInformations = new IWConfigCachedContainer<TileSaveLoadInformation>("tileInformations").Deserialize(configSource);
		}
		PinIndex = configSource.GetParameterAsInt("pinIndex");
		DistortionFactor = configSource.GetParameterAsFloat("distortionFactor");
		TilesCount = configSource.GetParameterAsInt("tilesCount");
		TargetPuzzleId = configSource.GetParameterAsString("targetPuzzleId");
		TargetPackageId = configSource.GetParameterAsString("targetPackageId");
		Uid = configSource.GetParameterAsString("uid");
		// Flags missing from the config load as false.
		RotationEnabled = configSource.GetParameterAsBool("rotationEnabled", false);
		Photo = configSource.GetParameterAsBool("photo", false);
		ProgressPercents = configSource.GetParameterAsInt("progressPercents");
		return this;
	}

	public IWConfig Serialize(IWConfig configTarget = null)
	{
		if (configTarget == null)
		{
			configTarget = new IWConfig();
		}
		// The tile container writes its entries into the target and returns the config that the
		// remaining setters then fill.
		configTarget = TileInformations.Serialize(configTarget);
		configTarget.SetParameterAsInt("pinIndex", PinIndex);
		configTarget.SetParameterAsFloat("distortionFactor", DistortionFactor);
		configTarget.SetParameterAsInt("tilesCount", TilesCount);
		configTarget.SetParameterAsString("targetPuzzleId", TargetPuzzleId);
		configTarget.SetParameterAsString("targetPackageId", TargetPackageId);
		configTarget.SetParameterAsString("uid", Uid);
		configTarget.SetParameterAsBool("rotationEnabled", RotationEnabled);
		configTarget.SetParameterAsBool("photo", Photo);
		configTarget.SetParameterAsInt("progressPercents", ProgressPercents);
		return configTarget;
	}
}
