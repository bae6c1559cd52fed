using System;
using UnityEngine;

/// <summary>
/// One picture of a pack: "&lt;rootPackId&gt;/&lt;id&gt;.jpg" and its preview
/// "&lt;rootPackId&gt;/&lt;id&gt;_preview.jpg" in the catalog folder.
/// </summary>
public class ImageInfo : IIWConfigSerializable<ImageInfo>
{
    #region Fields
    public string id = string.Empty;
    public string rootPackId = string.Empty;

    private bool fullImageLoaded;
    private Texture2D previewImage;
    #endregion

    #region Properties
    /// <summary>
    /// True once the full picture has been read, so it can be had without the network.
    /// </summary>
    public bool FullImageIsLoaded
    {
        get { return fullImageLoaded; }
    }
    #endregion

    #region Methods
    /// <summary>
    /// Gives the full picture, read anew on each call (callers may change the texture they get);
    /// null when it cannot be read.
    /// </summary>
    public void GetFullImage(Action<Texture2D> imageAction)
    {
        Catalog.Instance.LoadTexture(rootPackId + "/" + id + ".jpg", (Texture2D texture) =>
        {
            if (texture != null)
                fullImageLoaded = true;
            imageAction(texture);
        });
    }

    /// <summary>
    /// Gives the preview (kept after the first load); null when it cannot be read.
    /// </summary>
    public void GetPreviewImage(Action<Texture2D> imageAction)
    {
        if (previewImage != null)
        {
            imageAction(previewImage);
            return;
        }
        Catalog.Instance.LoadTexture(rootPackId + "/" + id + "_preview.jpg", (Texture2D texture) =>
        {
            if (texture != null)
                previewImage = texture;
            imageAction(texture);
        });
    }

    public ImageInfo Deserialize(IWConfig configSource)
    {
        if (configSource == null)
            return this;
        id = configSource.GetParameterAsString("id", string.Empty);
        rootPackId = configSource.GetParameterAsString("rootPackId", string.Empty);
        return this;
    }

    public IWConfig Serialize(IWConfig configTarget = null)
    {
        if (configTarget == null)
            configTarget = new IWConfig();
        configTarget.SetParameterAsString("id", id);
        configTarget.SetParameterAsString("rootPackId", rootPackId);
        return configTarget;
    }
    #endregion
}
