using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;

/// <summary>
/// The picture catalog: the pack list, the packs and their pictures. Every file comes through
/// CachesManager (the copy under persistentDataPath/Catalog, then the catalog URL, then the copy
/// bundled in Resources/Cache/Catalog). Once a day the published catalog version is read; when it
/// differs from UserData.CatalogVersion the cached files are dropped and VersionUpdated is raised.
/// </summary>
public class Catalog : IWSingletonMonoBehaviourAuto<Catalog>
{
    #region Fields
    private const string CATALOG_URL = "https://files.example/JigsawPuzzleOnline/Catalog/";
    private const string CATALOG_FOLDER_NAME = "Catalog";
    private const string CATALOG_FILE_NAME = "catalog";
    private const string VERSION_FILE_NAME = "version";
    private const string VERSION_FIELD_NAME = "version";
    private const double VERSION_CHECK_PERIOD_DAYS = 1;

    public event Action VersionUpdated;

    private ImagesPacksCatalog imagesPacksCatalog;
    // Callers waiting for the pack list while it loads; null when no load is running.
    private List<Action<ImagesPacksCatalog>> waitingCatalogActions;
    private bool checkingVersion;
    #endregion

    #region Methods
    private void Start()
    {
        CheckVersion();
    }

    private void CheckVersion()
    {
        if (checkingVersion || (DateTime.Now - UserData.Instance.CheckVersionDate).TotalDays < VERSION_CHECK_PERIOD_DAYS)
            return;
        StartCoroutine(CheckingVersion());
    }

    private IEnumerator CheckingVersion()
    {
        checkingVersion = true;
        WWW www = new WWW(GetUrl(VERSION_FILE_NAME));
        yield return www;
        checkingVersion = false;

        // A failed check is retried on the next launch.
        if (!string.IsNullOrEmpty(www.error))
            yield break;
        Hashtable versionTable = IWMiniJSON.jsonDecode(www.text) as Hashtable;
        if (versionTable == null)
            yield break;
        int version = new IWConfig(versionTable).GetParameterAsInt(VERSION_FIELD_NAME, -1);
        if (version < 0)
            yield break;

        UserData.Instance.CheckVersionDate = DateTime.Now;
        if (version == UserData.Instance.CatalogVersion)
            yield break;

        string folder = Application.persistentDataPath + "/" + CATALOG_FOLDER_NAME;
        if (Directory.Exists(folder))
            Directory.Delete(folder, true);
        UserData.Instance.CatalogVersion = version;
        imagesPacksCatalog = null;
        if (VersionUpdated != null)
            VersionUpdated();
    }

    /// <summary>
    /// Gives the pack list, loading it on the first call (at once when it is cached on disk);
    /// null when no copy can be read. A failed load is tried again on the next call.
    /// </summary>
    public void GetImagesPacksCatalog(Action<ImagesPacksCatalog> catalogAction)
    {
        if (imagesPacksCatalog != null)
        {
            catalogAction(imagesPacksCatalog);
            return;
        }
        if (waitingCatalogActions != null)
        {
            waitingCatalogActions.Add(catalogAction);
            return;
        }
        waitingCatalogActions = new List<Action<ImagesPacksCatalog>> { catalogAction };
        LoadCatalog();
    }

    private void LoadCatalog()
    {
        LoadConfig(CATALOG_FILE_NAME, (IWConfig config) =>
        {
            ImagesPacksCatalog catalog = config != null ? new ImagesPacksCatalog().Deserialize(config) : null;
            imagesPacksCatalog = catalog;
            List<Action<ImagesPacksCatalog>> actions = waitingCatalogActions;
            waitingCatalogActions = null;
            foreach (Action<ImagesPacksCatalog> action in actions)
            {
                action(catalog);
            }
        });
    }

    /// <summary>
    /// Free packs and bought packs, in catalog order; empty when the catalog cannot be read.
    /// </summary>
    public void GetPackInfosCanBeUsed(Action<List<ShortImagesPackInfo>> packsAction)
    {
        GetImagesPacksCatalog((ImagesPacksCatalog catalog) =>
        {
            packsAction(catalog == null ? new List<ShortImagesPackInfo>() :
                catalog.packs_short.CachedElements.Values.Where(x => x.isFree || UserData.Instance.BoughtPacksManager.Contains(x.id)).ToList());
        });
    }

    /// <summary>
    /// Packs for sale that are not bought yet; empty when the catalog cannot be read.
    /// </summary>
    public void GetPackInfosCanBeBought(Action<List<ShortImagesPackInfo>> packsAction)
    {
        GetImagesPacksCatalog((ImagesPacksCatalog catalog) =>
        {
            packsAction(catalog == null ? new List<ShortImagesPackInfo>() :
                catalog.packs_short.CachedElements.Values.Where(x => !x.isFree && !UserData.Instance.BoughtPacksManager.Contains(x.id)).ToList());
        });
    }

    /// <summary>
    /// The saved picture of a photo puzzle, or null when there is none.
    /// </summary>
    public Texture2D GetPhotoPuzzleTexture(string packageId, string puzzleId)
    {
        string path = GetPhotoPuzzlePath(packageId, puzzleId);
        if (!File.Exists(path))
        {
            Debug.LogError("No photo puzzle texture: " + path);
            return null;
        }
        return CreateTexture(File.ReadAllBytes(path));
    }

    public void SavePhotoPuzzleTexture(string packageId, string puzzleId, Texture2D texture)
    {
        if (texture == null)
            return;
        string path = GetPhotoPuzzlePath(packageId, puzzleId);
        try
        {
            CreateDirectoryFor(path);
            File.WriteAllBytes(path, texture.EncodeToJPG());
        }
        catch (Exception e)
        {
            Debug.LogError("Cant save photo puzzle texture " + path + ": " + e.Message);
        }
    }

    public void DeletePhotoPuzzleTexture(string packageId, string puzzleId)
    {
        DeleteFile(GetPhotoPuzzlePath(packageId, puzzleId));
    }

    private static string GetPhotoPuzzlePath(string packageId, string puzzleId)
    {
        return Application.persistentDataPath + "/" + packageId + "/" + puzzleId + ".jpg";
    }

    /// <summary>
    /// Reads a JSON file of the catalog (path relative to the catalog folder, no extension); null
    /// when no copy holds a JSON object. A bad copy on disk is deleted and the load tried once more.
    /// </summary>
    internal void LoadConfig(string relativePath, Action<IWConfig> configAction, bool retryBadFile = true)
    {
        string path = GetLocalPath(relativePath);
        bool fromFile = File.Exists(path);
        if (!fromFile)
            CreateDirectoryFor(path);
        CachesManager.Instance.GetTextFile(path, GetUrl(relativePath), (string text, bool result) =>
        {
            Hashtable table = result ? IWMiniJSON.jsonDecode(text) as Hashtable : null;
            if (table == null && fromFile && retryBadFile)
            {
                DeleteFile(path);
                LoadConfig(relativePath, configAction, false);
                return;
            }
            configAction(table != null ? new IWConfig(table) : null);
        });
    }

    /// <summary>
    /// Reads a picture of the catalog (path relative to the catalog folder); null when no copy
    /// decodes. A bad copy on disk is deleted and the load tried once more.
    /// </summary>
    internal void LoadTexture(string relativePath, Action<Texture2D> textureAction, bool retryBadFile = true)
    {
        string path = GetLocalPath(relativePath);
        bool fromFile = File.Exists(path);
        CachesManager.Instance.GetBytesFile(path, GetUrl(relativePath), (byte[] bytes, bool result) =>
        {
            Texture2D texture = result ? CreateTexture(bytes) : null;
            if (texture == null && fromFile && retryBadFile)
            {
                DeleteFile(path);
                LoadTexture(relativePath, textureAction, false);
                return;
            }
            textureAction(texture);
        });
    }

    private static string GetLocalPath(string relativePath)
    {
        return Application.persistentDataPath + "/" + CATALOG_FOLDER_NAME + "/" + relativePath;
    }

    private static string GetUrl(string relativePath)
    {
        return CATALOG_URL + relativePath;
    }

    private static Texture2D CreateTexture(byte[] bytes)
    {
        if (bytes == null || bytes.Length == 0)
            return null;
        try
        {
            Texture2D texture = new Texture2D(2, 2);
            return texture.LoadImage(bytes) ? texture : null;
        }
        catch (Exception e)
        {
            Debug.LogError("Cant decode image: " + e.Message);
            return null;
        }
    }

    private static void CreateDirectoryFor(string path)
    {
        try
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
        }
        catch (Exception e)
        {
            Debug.LogError("Cant create folder for " + path + ": " + e.Message);
        }
    }

    private static void DeleteFile(string path)
    {
        try
        {
            if (File.Exists(path))
                File.Delete(path);
        }
        catch (Exception e)
        {
            Debug.LogError("Cant delete " + path + ": " + e.Message);
        }
    }
    #endregion
}
