/*
 * One row of the puzzle list. It shows a downloading state, then either the preview texture with
 * an enabled button or a no-internet state, and passes its puzzle id to the choose-puzzle window
 * when clicked.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;

public class UIScrollChoosePuzzleItem : UIScrollItem
{
    public const string ID_PARAMETER_NAME = "id";
    public const string TEXTURE_PARAMETER_NAME = "texture";

    [SerializeField]
    private RawImage puzzlePreviewImage;
    [SerializeField]
    private GameObject downloadingObject;
    [SerializeField]
    private GameObject noInternetObject;
    [SerializeField]
    private Button puzzleButton;
    [SerializeField]
    private UIChoosePuzzleWindow puzzleWindow;

    /// <summary>
    /// Id from the last Init; it is null for a row without a picture.
    /// </summary>
    private string targetId;

    public override void InitDownloading()
    {
        base.InitDownloading();
        puzzlePreviewImage.color = GlobalVariables.transparentColor;
        puzzleButton.interactable = false;
        downloadingObject.SetActive(true);
        noInternetObject.SetActive(false);
    }

    public override void Init(object initingObject)
    {
        // The window sends a null row for a pack it cannot find: a row without a picture.
        Dictionary<string, object> parameters = initingObject as Dictionary<string, object> ?? new Dictionary<string, object> { { ID_PARAMETER_NAME, null }, { TEXTURE_PARAMETER_NAME, null } };
        // Both keys must be present, and every row the window builds carries them.
        Texture2D texture = parameters[TEXTURE_PARAMETER_NAME] as Texture2D;
        targetId = parameters[ID_PARAMETER_NAME] as string;
        // A row without a texture shows the no-internet object and keeps its button disabled, so
        // it cannot be clicked.
        if (texture != null)
        {
            puzzlePreviewImage.texture = texture;
            puzzlePreviewImage.color = GlobalVariables.notTransparentColor;
            puzzleButton.interactable = true;
            downloadingObject.SetActive(false);
            noInternetObject.SetActive(false);
        }
        else
        {
            puzzlePreviewImage.texture = null;
            puzzlePreviewImage.color = GlobalVariables.transparentColor;
            puzzleButton.interactable = false;
            downloadingObject.SetActive(false);
            noInternetObject.SetActive(true);
        }
    }

    public void OnPuzzleClicked()
    {
        puzzleWindow.PuzzlePreviewImageClicked(targetId);
    }
}
