/*
 * One scroll item showing a puzzle preview. InitDownloading hides the image and shows the
 * downloading indicator. Init casts its argument to ImageInfo and requests a preview; the callback
 * shows the texture, or the no-internet indicator when it gets null. A null or non-ImageInfo
 * argument goes straight to the no-internet state.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIScrollChoosePackageItem : UIScrollItem
{
    [SerializeField] private RawImage puzzleImg;
    [SerializeField] private GameObject downloadingObject;
    [SerializeField] private GameObject noInternetObject;

    /// <summary>
    /// Set by Init; null when the argument was not an ImageInfo.
    /// </summary>
    public ImageInfo targetImgInfo;

    public override void InitDownloading()
    {
        base.InitDownloading();
        puzzleImg.gameObject.SetActive(false);
        downloadingObject.SetActive(true);
        noInternetObject.SetActive(false);
    }

    public override void Init(object initingObject)
    {
        // A wrong type yields null here, which lands in the no-internet branch, as with the
        // single-null list the store package window passes when a pack is not found.
        targetImgInfo = initingObject as ImageInfo;
        if (targetImgInfo != null)
        {
            targetImgInfo.GetPreviewImage((Texture2D texture) =>
            {
                if (texture != null)
                {
                    puzzleImg.gameObject.SetActive(true);
                    downloadingObject.SetActive(false);
                    noInternetObject.SetActive(false);
                    puzzleImg.texture = texture;
                }
                else
                {
                    downloadingObject.SetActive(false);
                    noInternetObject.SetActive(true);
                }
            });
        }
        else
        {
            downloadingObject.SetActive(false);
            noInternetObject.SetActive(true);
        }
    }
}
