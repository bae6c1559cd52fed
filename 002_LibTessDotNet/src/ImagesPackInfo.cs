/// <summary>
/// One pack's file: its id and its pictures ("images").
/// </summary>
public class ImagesPackInfo
{
    #region Fields
    public string id = string.Empty;
    public IWConfigCachedContainer<ImageInfo> images = new IWConfigCachedContainer<ImageInfo>("images");
    #endregion

    #region Methods
    public ImagesPackInfo Deserialize(IWConfig configSource)
    {
        if (configSource == null)
            return this;
        id = configSource.GetParameterAsString("id", string.Empty);
        images = new IWConfigCachedContainer<ImageInfo>("images").Deserialize(configSource);
        return this;
    }
    #endregion
}
