/*
 * Lists the image packs the catalog reports as usable and opens the puzzle picker for a clicked
 * pack. While the window is enabled, the list is rebuilt on every catalog VersionUpdated event. A
 * clicked id is checked against the packs catalog, stored in the static CurrentPackId, and passed
 * on as targetPack to ChoosePuzzleWindow.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class UIChoosePackWindow : UIBaseWindow
{
    [SerializeField]
    UIItemsScroll catalogItemsScroll;

    /// <summary>
    /// Static, so UIManager and other code can read and set it without a window instance.
    /// </summary>
    static string currentPackId;
    /// <summary>
    /// On editor used UIManager to call this
    /// </summary>
    public static string CurrentPackId
    {
        get { return currentPackId; }
        set { currentPackId = value; }
    }

    #region Events
    private void OnEnable()
    {
        IWSingletonMonoBehaviourAuto<Catalog>.Instance.VersionUpdated += UpdateData;
    }

    private void OnDisable()
    {
        // Unsubscribing is skipped when InstanceIsNull reports no Catalog instance.
        if (!IWSingletonMonoBehaviourAuto<Catalog>.InstanceIsNull)
        {
            IWSingletonMonoBehaviourAuto<Catalog>.Instance.VersionUpdated -= UpdateData;
        }
    }
    #endregion

    public override void UpdateData()
    {
        base.UpdateData();
        catalogItemsScroll.InitCount(1);
        IWSingletonMonoBehaviourAuto<Catalog>.Instance.GetPackInfosCanBeUsed(delegate (List<ShortImagesPackInfo> imagesPackCatalog)
        {
            if (imagesPackCatalog.Count != 0)
            {
                catalogItemsScroll.Init(imagesPackCatalog);
            }
            else
            {
                // An empty result becomes one null entry, which UIScrollChoosePackItem.Init shows
                // in its no-internet state.
                catalogItemsScroll.Init(new List<object> { null });
            }
        });
    }

    public void PackWasClicked(string packId)
    {
        IWSingletonMonoBehaviourAuto<Catalog>.Instance.GetImagesPacksCatalog(delegate (ImagesPacksCatalog imagesPacks)
        {
            // An unknown id is logged and ignored, which leaves the window open and CurrentPackId
            // unchanged.
            if (imagesPacks.packs_short.CachedElements.Values.FirstOrDefault(x => x.id.Equals(packId)) == null)
            {
                Debug.LogError("CANT FIND PACK WITH ID:" + packId);
                return;
            }
            CurrentPackId = packId;
            Hide();
            IWSingletonMonoBehaviour<UIManager>.Instance.ShowWindow(WindowType.ChoosePuzzleWindow, new Dictionary<string, object>
            {
                {"targetPack",packId}
            });
        });
    }
}
