/*
 * Holds one pack's entry in the pack list, read from and written to an IWConfig under keys equal
 * to its field names, and loads the pack's preview texture through Catalog on first request,
 * keeping it once a load succeeds.
 */
using System;
using UnityEngine;

/// <summary>
/// A pack's entry in the pack list: names, store flags and its preview ("&lt;id&gt;/preview.jpg").
/// discountPercent is a fraction (0.3 is 30 %).
/// </summary>
public class ShortImagesPackInfo : IIWConfigSerializable<ShortImagesPackInfo>
{
    #region Fields
    public string id = string.Empty;
    public string name_ru = string.Empty;
    public string name_eng = string.Empty;
    public bool isFree;
    public bool isNew;
    public bool isPopular;
    public float discountPercent;

    /// <summary>
    /// Stays null until a load returns a texture; a failed load leaves it null, so the next call
    /// tries again.
    /// </summary>
    private Texture2D previewImage;
    #endregion

    #region Methods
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
        // Each call made while no preview is kept starts its own load, so two early calls load
        // twice.
        Catalog.Instance.LoadTexture(id + "/preview.jpg", (Texture2D texture) =>
        {
            if (texture != null)
                previewImage = texture;
            // The texture is passed on even when null, so the caller gets null when loading fails.
            imageAction(texture);
        });
    }

    public ShortImagesPackInfo Deserialize(IWConfig configSource)
    {
        // A null source leaves every field as it was.
        if (configSource == null)
            return this;
        id = configSource.GetParameterAsString("id", string.Empty);
        name_ru = configSource.GetParameterAsString("name_ru", string.Empty);
        name_eng = configSource.GetParameterAsString("name_eng", string.Empty);
        isFree = configSource.GetParameterAsBool("isFree");
        isNew = configSource.GetParameterAsBool("isNew");
        isPopular = configSource.GetParameterAsBool("isPopular");
        // A missing discountPercent reads as 0.
        discountPercent = configSource.GetParameterAsFloat("discountPercent", 0f);
        return this;
    }

    public IWConfig Serialize(IWConfig configTarget = null)
    {
        // Without a target a new IWConfig is filled and returned; a given one is filled in place
        // and returned.
        if (configTarget == null)
            configTarget = new IWConfig();
        configTarget.SetParameterAsString("id", id);
        configTarget.SetParameterAsString("name_ru", name_ru);
        configTarget.SetParameterAsString("name_eng", name_eng);
        configTarget.SetParameterAsBool("isFree", isFree);
        configTarget.SetParameterAsBool("isNew", isNew);
        configTarget.SetParameterAsBool("isPopular", isPopular);
        configTarget.SetParameterAsFloat("discountPercent", discountPercent);
        return configTarget;
    }
    #endregion
}
