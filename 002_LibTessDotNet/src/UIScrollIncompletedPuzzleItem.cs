/*
 * Draws one slot of the unfinished-puzzles grid. A saved game gets its chunk count, progress
 * percent and preview image, and an enabled button. A null gets a disabled empty slot with the
 * default texture and the status label. Photo puzzles take their texture directly from Catalog.
 * Other puzzles fetch it through nested async callbacks for the catalog, the pack and the preview.
 * targetGame is what UIIncompletedPuzzlesWindow reads when the slot is tapped.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Linq;
using System;

public class UIScrollIncompletedPuzzleItem : UIScrollItem
{
    [SerializeField]
    private Text statusLabel;
    [SerializeField]
    private RawImage puzzleImage;
    [SerializeField]
    private Button button;
    [SerializeField]
    private Texture defaultSprite;
    [SerializeField]
    private Text progressLabel;
    [SerializeField]
    private GameObject chunksCountIcon;
    [SerializeField]
    private Text chunksCountLabel;

    public PuzzleSaveLoadInformation targetGame;

    public override void Init(object initingObject)
    {
        targetGame = initingObject as PuzzleSaveLoadInformation;
        if (targetGame != null)
        {
            chunksCountIcon.SetActive(true);
            chunksCountLabel.gameObject.SetActive(true);
            // TilesCount is per side, so 5 shows "25".
            chunksCountLabel.text = (targetGame.TilesCount * targetGame.TilesCount).ToString();
            progressLabel.gameObject.SetActive(true);
            progressLabel.text = targetGame.ProgressPercents + "%";
            button.interactable = true;
            statusLabel.gameObject.SetActive(false);
            if (targetGame.Photo)
            {
                puzzleImage.texture = Catalog.Instance.GetPhotoPuzzleTexture(targetGame.TargetPackageId, targetGame.TargetPuzzleId);
            }
            else
            {
                // The callbacks keep this game: the cell may show another one by the time they run.
                PuzzleSaveLoadInformation game = targetGame;
                // Until the preview arrives, the slot keeps whatever texture it already had.
                Catalog.Instance.GetImagesPacksCatalog((ImagesPacksCatalog catalog) =>
                {
                    catalog.GetPackById(game.TargetPackageId, (ImagesPackInfo info) =>
                    {
                        ImageInfo localImageInfo = info == null ? null : info.images.CachedElements.Values.FirstOrDefault(x => x.id.Equals(game.TargetPuzzleId));
                        // When the pack or its image with this id is gone, the slot keeps its
                        // current texture.
                        if (localImageInfo == null)
                        {
                            Debug.Log(game.TargetPackageId + " has no puzzle with id : " + game.TargetPuzzleId);
                            return;
                        }
                        localImageInfo.GetPreviewImage((Texture2D texture) =>
                        {
                            // Compared by reference against the field. A preview that arrives
                            // after Init was called with another game, or with null, is dropped.
                            if (targetGame == game)
                            {
                                puzzleImage.texture = texture;
                            }
                        });
                    });
                });
            }
        }
        else
        {
            chunksCountIcon.SetActive(false);
            chunksCountLabel.gameObject.SetActive(false);
            progressLabel.gameObject.SetActive(false);
            button.interactable = false;
            statusLabel.gameObject.SetActive(true);
            puzzleImage.texture = defaultSprite;
        }
    }
}
