/// <summary>
/// An object that round-trips through an IWConfig. Deserialize fills this object from the config
/// and returns it; Serialize writes into the given config (a new one when null) and returns it.
/// </summary>
public interface IIWConfigSerializable<T>
{
    T Deserialize(IWConfig configSource);

    IWConfig Serialize(IWConfig configTarget = null);
}
