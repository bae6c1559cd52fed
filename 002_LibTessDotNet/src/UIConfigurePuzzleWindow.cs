/*
 * Lets the player choose tile count, distortion, tile shape and rotation for a single-player
 * puzzle, previews the result, and then starts or resumes the puzzle. Show resets state, restores
 * the last slider values from UserData and calls InitTargetImage. InitTargetImage walks a chain of
 * catalog callbacks down to a texture, and ApplyTargetImage runs a coroutine that hands that
 * texture to PuzzleCreator and calls UpdatePuzzle. UpdatePuzzle rebuilds only when the rounded
 * tile count or distortion has changed and an image is loaded. The updatingPuzzleNow flag keeps
 * Play from acting until the rebuild callback clears it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class UIConfigurePuzzleWindow : UIBaseWindow
{
	public const string TargetPuzzleIdParameterName = "targetPuzzleId";
	public const string TargetPackIdParameterName = "targetPackId";

	private const float CHUNKS_COUNT_STEP = 1;
	private const float DISTORTION_STEP = 0.1f;

	[SerializeField]
	private Text chunksValueLabel;
	[SerializeField]
	private Text distortionValueLabel;
	[SerializeField]
	private Slider chunksSlider;
	[SerializeField]
	private Slider distortionSlider;

	[SerializeField]
	private Image selectedTileImage;
	[SerializeField]
	private List<Sprite> possibleTileImages;

	[SerializeField]
	private Image rotationImage;
	[SerializeField]
	private Sprite rotationEnabledSprite;
	[SerializeField]
	private Sprite rotationDisabledSprite;

	[SerializeField]
	private GameObject tilesAvailableInVip;
	[SerializeField]
	private GameObject chunksAvailableInVip;
	[SerializeField]
	private GameObject distortionAvailableInVip;

	[SerializeField]
	protected GameObject getPremiumButton;
	[SerializeField]
	protected GameObject playButton;

	[SerializeField]
	protected RawImage imgPreview;
	[SerializeField]
	protected GameObject loadingIcon;
	[SerializeField]
	protected GameObject noInternetIcon;

	/// <summary>
	/// Tiles per side last applied. The value -1 makes the next UpdatePuzzle treat the count as
	/// changed.
	/// </summary>
	private int targetTilesCount;
	/// <summary>
	/// Last applied distortion, truncated to one decimal. Like -1 above, null makes the next
	/// UpdatePuzzle treat it as changed.
	/// </summary>
	private float? distortionValue;

	/// <summary>
	/// True once a texture for the target puzzle has loaded. Rebuilds and Play wait on it.
	/// </summary>
	private bool imageDefined;

	/// <summary>
	/// Set while a rebuild is pending. Play returns early while it is true.
	/// </summary>
	private bool updatingPuzzleNow;

	protected bool photoPuzzle;

	private void Awake()
	{
		photoPuzzle = false;
	}

	public override void	Show(Dictionary<string, object> parameters)
	{
		base.Show(parameters);
		
		UIManager.Instance.HideWindow(WindowType.PuzzleCompletedPanel);

		PuzzleCreator.Instance.Clear();
		PuzzleCreator.Instance.solvingPuzzle = false;

		imageDefined = false;
		LoadingIcon();

		targetTilesCount = -1;
		distortionValue = null;

		// Play stays blocked from here until the image loads and the first rebuild finishes.
		updatingPuzzleNow = true;
		UpdateTileImage();
		UpdateRotationToggle();

		// The chunks slider holds the total tile count, which is the square of the per-side count
		// stored in UserData: 6 per side sets the slider to 36.
		chunksSlider.value = UserData.Instance.LastTilesCountValue * UserData.Instance.LastTilesCountValue;
		distortionSlider.value = UserData.Instance.LastDistortionValue;

		UIManager.Instance.InitBackAction(BackAction);

		InitTargetImage();

		UpdateChunksLabel();
		UpdateDistortionLabel();
	}

	/// <summary>
	/// Both the pack id and the puzzle id must be in the show parameters. The lookup goes catalog,
	/// then pack by id, then image by id among the pack's cached images, then full texture. A null
	/// at any step shows the no-internet state, and only a texture reaches ApplyTargetImage.
	/// </summary>
	protected virtual void InitTargetImage()
	{
		if (!cachedParameters.ContainsKey(TargetPackIdParameterName) || !cachedParameters.ContainsKey(TargetPuzzleIdParameterName))
		{
			imageDefined = false;
			NoInternetConnection();
		}
		else
		{
			UpdateData();

			Catalog.Instance.GetImagesPacksCatalog(
				(ImagesPacksCatalog packsCatalog) =>
				{
					if (packsCatalog == null)
					{
						NoInternetConnection();
					}
					else
					{
						packsCatalog.GetPackById(
							(string)cachedParameters[TargetPackIdParameterName], 
							(ImagesPackInfo pack) =>
					        {
								if (pack == null)
								{
									NoInternetConnection();
								}
								else
								{
									ImageInfo image = pack.images.CachedElements.Values.FirstOrDefault((ImageInfo x) => x.id.Equals(cachedParameters[TargetPuzzleIdParameterName]));

									if (image == null)
									{
										NoInternetConnection();
									}
									else
									{
										image.GetFullImage(
											(Texture2D texture) =>
											{
												if (texture == null)
												{
													NoInternetConnection();
												}
												else
												{
													ApplyTargetImage(texture);
												}
											}
										);																			
									}
								}
					        }
						);
					}
				}
			);
		}
    }

	/// <summary>
	/// Marks the image as loaded even when the window is inactive, because Unity cannot start a
	/// coroutine on an inactive GameObject; in that case no preview is built.
	/// </summary>
	protected void ApplyTargetImage(Texture2D texture)
	{
		imageDefined = true;

		if (gameObject.activeSelf)
		{
			StartCoroutine(ApplyTargetImageCoroutine(texture));
		}
	}

	/// <summary>
	/// Steps are spread over frames with one yield each. The sentinels are reset and the saved
	/// slider values reapplied, so UpdatePuzzle rebuilds with the new texture and the stored
	/// settings. The loading window is hidden after that.
	/// </summary>
	private IEnumerator ApplyTargetImageCoroutine(Texture2D texture)
	{
		PuzzleCreator.Instance.texture = texture;

		yield return null;

		CameraController.Instance.RenderTextureSetActive(true);

		yield return null;

		targetTilesCount = -1;
		distortionValue = null;

		yield return null;
		
		chunksSlider.value = UserData.Instance.LastTilesCountValue * UserData.Instance.LastTilesCountValue;
		distortionSlider.value = UserData.Instance.LastDistortionValue;
		
		UpdatePuzzle();
		UIManager.Instance.HideWindow(WindowType.LoadingWindow);
	}

	private void LoadingIcon()
	{
		if (imgPreview != null)
		{
			imgPreview.gameObject.SetActive(false);
		}

		if (loadingIcon != null)
		{
			loadingIcon.SetActive(true);
		}

		if (noInternetIcon != null)
		{
			noInternetIcon.SetActive(false);
		}
	}

	/// <summary>
	/// Shows only the no-internet icon and clears imageDefined, which keeps Play disabled.
	/// </summary>
	private void NoInternetConnection()
	{
		Debug.Log("No internet connection");
		
		imageDefined = false;

		if (imgPreview != null)
		{
			imgPreview.gameObject.SetActive(false);
		}

		if (loadingIcon != null)
		{
			loadingIcon.SetActive(false);
		}

		if (noInternetIcon != null)
		{
			noInternetIcon.SetActive(true);
		}
	}

	private void UpdateTileImage()
	{
		// Indexes possibleTileImages by PuzzleCreator's selected index, so the list needs an entry
		// for every index that property can hold.
		selectedTileImage.sprite = possibleTileImages[PuzzleCreator.Instance.SelectedPinPrefabIndex];
	}

	public override void Hide()
	{
		base.Hide();

		// Turns off the render texture that ApplyTargetImageCoroutine turned on.
		CameraController.Instance.RenderTextureSetActive(false);
	}

	protected virtual void BackAction()
	{
		Hide();

		// Discards the configured puzzle and reloads the saved one before returning to puzzle
		// selection.
		PuzzleCreator.Instance.Clear(true);
		PuzzleCreator.Instance.LoadSavedPuzzle(true);
		UIManager.Instance.ShowWindow(WindowType.ChoosePuzzleWindow);
	}

	/// <summary>
	/// Compares the rounded slider values with the last applied ones. Each change is saved to
	/// UserData and labelled even without an image, but a rebuild runs only when imageDefined is
	/// true. A change to distortion alone still rebuilds with the current tile count.
	/// </summary>
	public void UpdatePuzzle()
	{
		bool toApply = false;

		// Slider 30 gives a square root of about 5.48, truncated to 5 per side, so the label shows
		// 25.
		int tilesCount = (int)Mathf.Sqrt(chunksSlider.value);

		if (tilesCount != targetTilesCount)
		{
			UserData.Instance.LastTilesCountValue = tilesCount;
			chunksValueLabel.text = (tilesCount * tilesCount).ToString();
			targetTilesCount = tilesCount;

			if (imageDefined)
			{
				toApply = true;
			}
		}

		// Truncates to one decimal: 0.37 becomes 3 / 10 = 0.3.
		float distortion = (int)(distortionSlider.value * 10) / 10f;
		if (!distortionValue.HasValue || !distortion.Equals(distortionValue.Value))
		{
			UserData.Instance.LastDistortionValue = distortion;
			distortionValueLabel.text = distortion.ToString();
			distortionValue = distortion;

			if (imageDefined)
			{
				// Distortion is set before ApplyTilesCount so that the rebuild below uses it.
				PuzzleCreator.Instance.SetDistortion(distortionValue.Value);
				toApply = true;
			}
		}

		if (toApply)
		{
			updatingPuzzleNow = true;

			// The source texture shows under the spinner until the rebuild callback swaps in the
			// camera's render target.
			imgPreview.gameObject.SetActive(true);
			imgPreview.texture = PuzzleCreator.Instance.texture;
			loadingIcon.gameObject.SetActive(true);

			PuzzleCreator.Instance.ApplyTilesCount(targetTilesCount, () => 
				{ 
					updatingPuzzleNow = false;

					imgPreview.texture = CameraController.Instance.Camera.targetTexture;
					loadingIcon.gameObject.SetActive(false);
				});
		}
		else
		{
			updatingPuzzleNow = false;
		}
		
		UpdateData();
	}

	public void Play()
	{
		// Ignores clicks until an image is loaded and no rebuild is pending.
		if (!imageDefined || updatingPuzzleNow)
		{
			return;
		}
        
		Action playAction = () =>
		{
			UIManager.Instance.ShowWindow(WindowType.LoadingWindow);

			Hide();

			PuzzleCreator.Instance.StartSolvePuzzle(photoPuzzle: photoPuzzle);

			UIManager.Instance.HideWindow(WindowType.MainMenuPanel);

		};

		// Looks up a save by the pack and puzzle ids held statically by the choose windows, not by
		// the ids in the show parameters.
		PuzzleSaveLoadInformation savedPuzzle = PuzzleSaveLoadManager.Instance.GetSaveLoadInformation(UIChoosePackWindow.CurrentPackId, UIChoosePuzzleWindow.CurrentPuzzleId);
        
		// If a save exists, OK resumes it and Cancel runs playAction to start a new puzzle with
		// the current settings. Without a save, the new puzzle starts directly.
		if (savedPuzzle != null)
		{
			UIManager.Instance.ShowWindow(WindowType.ConfirmDialog, new Dictionary<string, object>()
			{
				{ UIConfirmDialog.BODY_PARAMETER_NAME, LocalizationManager.Instance.GetLocalizedString("lbl_confirm_incompleted_puzzle_body") },
				{ UIConfirmDialog.HEADER_PARAMETER_NAME, LocalizationManager.Instance.GetLocalizedString("lbl_confirm_incompleted_puzzle_header") },
				{ UIConfirmDialog.OK_BUTTON_LABEL_PARAMETER_NAME, LocalizationManager.Instance.GetLocalizedString("lbl_confirm_incompleted_puzzle_continue") },
				{ UIConfirmDialog.OK_BUTTON_ACTION_PARAMETER_NAME, (Action)(() =>
					{
						UIManager.Instance.ShowWindow(WindowType.LoadingWindow);

						Hide();
						
						UIManager.Instance.HideWindow(WindowType.MainMenuPanel);

						PuzzleCreator.Instance.LoadSavedPuzzle(savedPuzzle, false);
					})
				},
				{ UIConfirmDialog.CANCEL_BUTTON_ACTION_PARAMETER_NAME, playAction },
				{ UIConfirmDialog.CANCEL_BUTTON_LABEL_PARAMETER_NAME, LocalizationManager.Instance.GetLocalizedString("lbl_confirm_incompleted_puzzle_create_new") },
			});
		}
		else
		{
			playAction();
		}
	}

	public void TileClicked()
	{
		PuzzleCreator.Instance.SelectedPinPrefabIndex++;

		// Blocks Play during the rebuild; the completion callback clears the flag.
		updatingPuzzleNow = true;

		if (imageDefined)
		{
			imgPreview.gameObject.SetActive(true);
			imgPreview.texture = PuzzleCreator.Instance.texture;
			loadingIcon.gameObject.SetActive(true);

			PuzzleCreator.Instance.ApplyTilesCount(targetTilesCount, () => 
				{
					imgPreview.texture = CameraController.Instance.Camera.targetTexture;
					loadingIcon.gameObject.SetActive(false);

					// The tile sprite changes only after the rebuild has finished.
					UpdateTileImage();
					UpdateData();

					updatingPuzzleNow = false;
				});
		}
		else
		{
			UpdateTileImage();
			UpdateData();
		}
	}

	public void RotationClicked()
	{
		PuzzleCreator.Instance.RotationEnabled = !PuzzleCreator.Instance.RotationEnabled;

		UpdateRotationToggle();
	}

	private void UpdateRotationToggle()
	{
		rotationImage.sprite = PuzzleCreator.Instance.RotationEnabled ? rotationEnabledSprite : rotationDisabledSprite;
		rotationImage.SetNativeSize();
	}

	/// <summary>
	/// Hides every VIP marker and the premium button and always shows Play, whatever the settings
	/// are.
	/// </summary>
	public override void UpdateData()
	{
		base.UpdateData();

		if (chunksAvailableInVip != null)
		{
			chunksAvailableInVip.SetActive(false);
		}

		if (tilesAvailableInVip != null)
		{
			tilesAvailableInVip.SetActive(false);
		}

		if (distortionAvailableInVip != null)
		{
			distortionAvailableInVip.SetActive(false);
		}

		playButton.SetActive(true);
		getPremiumButton.SetActive(false);        
	}

	/// <summary>
	/// True when the count is more than 8 per side, the shown tile sprite is not the first in the
	/// list, or distortion is not 0. A null distortionValue compares unequal to 0f, so it also
	/// counts.
	/// </summary>
	protected virtual bool AvailableInVip()
	{
		bool needChunks = targetTilesCount > 8;
		bool needTiles = possibleTileImages.IndexOf(selectedTileImage.sprite) != 0;
		bool needDistortion = !distortionValue.Equals(0f);

		return needChunks || needDistortion || needTiles;
	}

	public void UpdateChunksLabel()
	{
		// Shows the square of the truncated per-side count: slider 50 gives 7 per side and a label
		// of 49.
		chunksValueLabel.text = Mathf.Pow((int)Mathf.Sqrt(chunksSlider.value), 2).ToString();
		
		UpdateData();
	}
    
	public void UpdateDistortionLabel()
	{
		distortionValueLabel.text = ((int)(distortionSlider.value * 10) / 10f).ToString();
		
		UpdateData();
	}

	public void OnIncreaseChunksCountButton_Clicked()
	{
		if (chunksSlider.value.Equals(chunksSlider.maxValue))
		{
			return;
		}

		// Adds one tile per side and squares the result: slider 25 (5 per side) becomes 36, capped
		// at maxValue.
		chunksSlider.value = Mathf.Min(chunksSlider.maxValue, Mathf.RoundToInt(Mathf.Pow((int)Mathf.Sqrt(chunksSlider.value) + CHUNKS_COUNT_STEP, 2)));

		UpdatePuzzle();
	}

	public void OnDecreaseChunksCountButton_Clicked()
	{
		if (chunksSlider.value.Equals(chunksSlider.minValue))
		{
			return;
		}

		// Slider 25 (5 per side) becomes 16, floored at minValue.
		chunksSlider.value = Mathf.Max(chunksSlider.minValue, Mathf.RoundToInt(Mathf.Pow((int)Mathf.Sqrt(chunksSlider.value) - CHUNKS_COUNT_STEP, 2)));

		UpdatePuzzle();
	}

	public void OnIncreaseDistortionButton_Clicked()
	{		
		if (distortionSlider.value.Equals(distortionSlider.maxValue))
		{
			return;
		}

		// Adds 0.1 without rounding; UpdatePuzzle then truncates the value to one decimal.
		distortionSlider.value = Mathf.Min(distortionSlider.maxValue, distortionSlider.value + DISTORTION_STEP);

		UpdatePuzzle();
	}
    
	public void OnDecreaseDistortionButton_Clicked()
	{
		if (distortionSlider.value.Equals(distortionSlider.minValue))
		{
			return;
		}
        
		// Rounds after subtracting: 0.37 - 0.1 = 0.27, which rounds to 0.3.
		distortionSlider.value = Mathf.Max(distortionSlider.minValue, Mathf.Round((distortionSlider.value - DISTORTION_STEP) * 10) / 10f);

		UpdatePuzzle();
	}
}
