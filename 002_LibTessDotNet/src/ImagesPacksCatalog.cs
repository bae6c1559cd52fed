using System;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// The pack list ("packs_short" in the catalog file). Packs themselves are loaded on demand from
/// "&lt;packId&gt;/pack" and kept once loaded.
/// </summary>
public class ImagesPacksCatalog
{
    #region Fields
    private const string PACK_FILE_NAME = "pack";

    public IWConfigCachedContainer<ShortImagesPackInfo> packs_short = new IWConfigCachedContainer<ShortImagesPackInfo>("packs_short");

    private readonly Dictionary<string, ImagesPackInfo> loadedPacks = new Dictionary<string, ImagesPackInfo>();
    private readonly Dictionary<string, List<Action<ImagesPackInfo>>> waitingPackActions = new Dictionary<string, List<Action<ImagesPackInfo>>>();
    #endregion

    #region Methods
    /// <summary>
    /// Gives the pack with this id (at once when already loaded); null for an id that is not in the
    /// list or a pack that cannot be read.
    /// </summary>
    public void GetPackById(string id, Action<ImagesPackInfo> packAction)
    {
        if (id == null || packs_short.CachedElements.Values.FirstOrDefault(x => x.id.Equals(id)) == null)
        {
            packAction(null);
            return;
        }
        ImagesPackInfo pack;
        if (loadedPacks.TryGetValue(id, out pack))
        {
            packAction(pack);
            return;
        }
        List<Action<ImagesPackInfo>> waiting;
        if (waitingPackActions.TryGetValue(id, out waiting))
        {
            waiting.Add(packAction);
            return;
        }
        waitingPackActions.Add(id, new List<Action<ImagesPackInfo>> { packAction });
        Catalog.Instance.LoadConfig(id + "/" + PACK_FILE_NAME, (IWConfig config) =>
        {
            ImagesPackInfo loaded = null;
            if (config != null)
            {
                loaded = new ImagesPackInfo().Deserialize(config);
                loaded.id = id;
                foreach (ImageInfo image in loaded.images.CachedElements.Values)
                {
                    image.rootPackId = id;
                }
                loadedPacks[id] = loaded;
            }
            List<Action<ImagesPackInfo>> actions = waitingPackActions[id];
            waitingPackActions.Remove(id);
            foreach (Action<ImagesPackInfo> action in actions)
            {
                action(loaded);
            }
        });
    }

    public ImagesPacksCatalog Deserialize(IWConfig configSource)
    {
        if (configSource != null)
            packs_short = new IWConfigCachedContainer<ShortImagesPackInfo>("packs_short").Deserialize(configSource);
        return this;
    }
    #endregion
}
