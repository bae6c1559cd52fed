/*
 * Lets the user pick a square area of a texture and hands the cropped result to a callback. Show
 * fits the texture into a display 850 units high, with scaleFactor converting display units back
 * to texture pixels, and places a minimum-size square in the middle. Dragging a corner resizes the
 * square along its diagonal while the neighbouring corners follow. Dragging the inner area moves
 * all four corners, and both kinds of drag reject moves that would leave the image. After every
 * accepted change UpdateBorderOnBorderPointers refits the four side panels and the draggable area,
 * and OK copies the pixels under the square into a new texture.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using UnityEngine.UI;

public class UIChoosePhotoAreaWindow : UIBaseWindow
{
    public const string TARGET_IMAGE_PARAMETER_NAME = "targetImage";
    public const string TARGET_ACTION_PARAMETER_NAME = "targetAction";

    private const float IMAGE_HEIGHT = 850;
    private const float IMAGE_MAX_WIDTH = 1700;
    private const float MIN_BORDER_SIZE = 850;

    /// <summary>
    /// Callback taken from the "targetAction" parameter; it is invoked with the cropped texture on
    /// OK.
    /// </summary>
    private Action<Texture2D> targetAction;

    /// <summary>
    /// Smallest allowed side of the square; Show sets it to 850 divided by scaleFactor.
    /// </summary>
    [SerializeField]
    private float minBorderSize = MIN_BORDER_SIZE;
    /// <summary>
    /// Texture pixels per display unit; for example, a texture 1700 pixels high gives 2.
    /// </summary>
    [SerializeField]
    private float scaleFactor = 1;
    [SerializeField]
    private Texture2D targetTexture;
    [SerializeField]
    private RectTransform topBorder;
    [SerializeField]
    private RectTransform bottomBorder;
    [SerializeField]
    private RectTransform leftBorder;
    [SerializeField]
    private RectTransform rightBorder;
    [SerializeField]
    private RectTransform topLeftBorderPointer;
    [SerializeField]
    private RectTransform topRightBorderPointer;
    [SerializeField]
    private RectTransform bottomRightBorderPointer;
    [SerializeField]
    private RectTransform bottomLeftBorderPointer;
    [SerializeField]
    private RectTransform draggableArea;
    [SerializeField]
    private RawImage image;
    /// <summary>
    /// Mouse position that the current drag offset is measured from.
    /// </summary>
    [SerializeField]
    private Vector3 inputStartPosition;
    /// <summary>
    /// The four corners, in the order in which the area drag checks and moves them.
    /// </summary>
    private List<RectTransform> borderPointers;

    void Awake()
    {
        borderPointers = new List<RectTransform>() { topLeftBorderPointer, topRightBorderPointer, bottomRightBorderPointer, bottomLeftBorderPointer };
    }

    public override void Show(Dictionary<string, object> parameters)
    {
        base.Show(parameters);

        // Both keys must be present, because the Dictionary indexer throws for a missing one.
        targetAction = parameters[TARGET_ACTION_PARAMETER_NAME] as Action<Texture2D>;
        targetTexture = parameters[TARGET_IMAGE_PARAMETER_NAME] as Texture2D;

        // Example: a 2400 by 1700 texture gives scaleFactor 2 and a display width of 1200, within
        // the 1700 limit. A 3600 wide one would give 1800 and stop here, leaving the image and the
        // area unset.
        scaleFactor = targetTexture.height / IMAGE_HEIGHT;
        if (targetTexture.width / scaleFactor > IMAGE_MAX_WIDTH)
        {
            Debug.LogError("Width of image bigger than max");
            return;
        }
        image.rectTransform.sizeDelta = new Vector2(targetTexture.width / scaleFactor, IMAGE_HEIGHT);
        image.texture = targetTexture;

        // For the 1700-high texture this is 425 display units, which SetDefaultArea also uses as
        // the starting side.
        minBorderSize = MIN_BORDER_SIZE / scaleFactor;

        SetDefaultArea();
    }

    public void OnOkButton_Clicked()
    {
        Hide();
        if (targetAction != null)
            targetAction(GetCurrentTexture());
    }

    private Texture2D GetCurrentTexture()
    {
        // Side of the square in texture pixels: the display height between the left corners times
        // scaleFactor, for example 425 × 2 = 850.
        int targetSize = (int)((topLeftBorderPointer.localPosition.y - bottomLeftBorderPointer.localPosition.y) * scaleFactor);
        Texture2D currentTexture = new Texture2D(targetSize, targetSize);
        // Pointer coordinates are centred on the image, so adding half the image size moves the
        // origin to its bottom-left corner before scaling. A bottom-left pointer at (-212.5,
        // -212.5) on a 1200 by 850 image gives (387.5, 212.5) × 2 = (775, 425).
        Vector2 startPos = new Vector2(bottomLeftBorderPointer.localPosition.x + image.rectTransform.sizeDelta.x / 2, bottomLeftBorderPointer.localPosition.y + image.rectTransform.sizeDelta.y / 2) * scaleFactor;
        for (int x = 0; x < targetSize; x++)
        {
            for (int y = 0; y < targetSize; y++)
            {
                // Rows count up from the bottom in both textures, which matches the bottom-left
                // start position.
                currentTexture.SetPixel(x, y, targetTexture.GetPixel((int)startPos.x + x, (int)startPos.y + y));
            }
        }
        currentTexture.Apply();
        // The copied pixels are applied first, then the texture is passed to TextureScale.Bilinear
        // with 850 by 850.
        TextureScale.Bilinear(currentTexture, 850, 850);
        return currentTexture;
    }

    public void OnBorderPoint_BeginDrag(RectTransform borderPoint)
    {
        inputStartPosition = Input.mousePosition;
    }

    public void OnBorderPoint_Drag(RectTransform borderPoint)
    {
        // The start is only reset after an accepted move, so a rejected drag keeps adding up until
        // the mouse reaches a spot that passes every check.
        Vector3 offset = Input.mousePosition - inputStartPosition;
        if (offset.x.Equals(0) && offset.y.Equals(0))
            return;

        // The offset is forced onto a diagonal, diag per axis, so the area stays square; a mouse
        // delta of (10, 4) gives diag 7.
        float diag = (Mathf.Abs(offset.x) + Mathf.Abs(offset.y)) / 2;

        // Top-right and bottom-left move along the (1, 1) diagonal, signed by x, or by y when x is
        // zero; (10, 4) becomes (7, 7) and (0, -6) becomes (-3, -3).
        if (borderPoint == topRightBorderPointer || borderPoint == bottomLeftBorderPointer)
        {
            if (offset.y.Equals(0))
            {
                if (offset.x < 0)
                    offset.x = offset.y = -diag;
                else
                    offset.x = offset.y = diag;
            }
            else if (offset.x.Equals(0))
            {
                if (offset.y < 0)
                    offset.x = offset.y = -diag;
                else
                    offset.x = offset.y = diag;
            }
            else if (offset.x > 0)
                offset.x = offset.y = diag;
            else
                offset.x = offset.y = -diag;
        }
        else
        {
            // Top-left and bottom-right move along the (1, -1) diagonal: positive x gives (diag,
            // -diag) and negative x gives (-diag, diag), so (10, 4) becomes (7, -7).
            if (offset.y.Equals(0))
            {
                if (offset.x < 0)
                {
                    offset.y = diag;
                    offset.x = -diag;
                }
                else
                {
                    offset.y = -diag;
                    offset.x = diag;
                }
            }
            else if (offset.x.Equals(0))
            {
                if (offset.y < 0)
                {
                    offset.y = diag;
                    offset.x = -diag;
                }
                else
                {
                    offset.y = -diag;
                    offset.x = diag;
                }
            }
            else if (offset.x > 0)
            {
                offset.y = -diag;
                offset.x = diag;
            }
            else
            {
                offset.y = diag;
                offset.x = -diag;
            }
        }

        Vector3 target = borderPoint.localPosition + offset;

        // The opposite corner must stay at least the diagonal of a minimum square away,
        // minBorderSize × √2, which is about 601 for 425.
        if (borderPoint == topLeftBorderPointer && Vector3.Distance(target, bottomRightBorderPointer.localPosition) < minBorderSize * Mathf.Sqrt(2))
            return;
        if (borderPoint == bottomRightBorderPointer && Vector3.Distance(target, topLeftBorderPointer.localPosition) < minBorderSize * Mathf.Sqrt(2))
            return;
        if (borderPoint == bottomLeftBorderPointer && Vector3.Distance(target, topRightBorderPointer.localPosition) < minBorderSize * Mathf.Sqrt(2))
            return;
        if (borderPoint == topRightBorderPointer && Vector3.Distance(target, bottomLeftBorderPointer.localPosition) < minBorderSize * Mathf.Sqrt(2))
            return;

        // Every corner must stay within half the image size on both axes, measured from the
        // centre.
        if (!TargetPositionIsValid(target))
            return;

        borderPoint.position = borderPoint.position + offset;
        inputStartPosition = Input.mousePosition;
        // The opposite corner stays put, and the two neighbours take the moved corner's x or y so
        // that the four still form a rectangle.
        if (borderPoint == topLeftBorderPointer)
        {
            Vector3 targetPosition = topRightBorderPointer.position;
            targetPosition.y = borderPoint.position.y;
            topRightBorderPointer.position = targetPosition;
            targetPosition = bottomLeftBorderPointer.position;
            targetPosition.x = borderPoint.position.x;
            bottomLeftBorderPointer.position = targetPosition;
        }
        else if (borderPoint == topRightBorderPointer)
        {
            Vector3 targetPosition = topLeftBorderPointer.position;
            targetPosition.y = borderPoint.position.y;
            topLeftBorderPointer.position = targetPosition;
            targetPosition = bottomRightBorderPointer.position;
            targetPosition.x = borderPoint.position.x;
            bottomRightBorderPointer.position = targetPosition;
        }
        else if (borderPoint == bottomRightBorderPointer)
        {
            Vector3 targetPosition = topRightBorderPointer.position;
            targetPosition.x = borderPoint.position.x;
            topRightBorderPointer.position = targetPosition;
            targetPosition = bottomLeftBorderPointer.position;
            targetPosition.y = borderPoint.position.y;
            bottomLeftBorderPointer.position = targetPosition;
        }
        else if (borderPoint == bottomLeftBorderPointer)
        {
            Vector3 targetPosition = topLeftBorderPointer.position;
            targetPosition.x = borderPoint.position.x;
            topLeftBorderPointer.position = targetPosition;
            targetPosition = bottomRightBorderPointer.position;
            targetPosition.y = borderPoint.position.y;
            bottomRightBorderPointer.position = targetPosition;
        }
        UpdateBorderOnBorderPointers();
    }

    public void OnDraggableArea_BeginDrag()
    {
        inputStartPosition = Input.mousePosition;
    }

    public void OnDraggableArea_Drag()
    {
        Vector3 offset = Input.mousePosition - inputStartPosition;
        // Unlike the corner drag, the start is reset every frame, so a blocked move is dropped
        // rather than carried over.
        inputStartPosition = Input.mousePosition;
        if (offset.x.Equals(0) && offset.y.Equals(0))
            return;

        // The pointers are in display units, as the mouse delta: the area follows the pointer.
        foreach (RectTransform borderPointer in borderPointers)
        {
            // All four corners are checked before any of them moves, so the area shifts as a whole
            // or not at all.
            if (!TargetPositionIsValid(borderPointer.localPosition + offset))
                return;
        }
        foreach (RectTransform borderPointer in borderPointers)
        {
            borderPointer.localPosition += offset;
        }
        UpdateBorderOnBorderPointers();
    }

    private bool TargetPositionIsValid(Vector3 targetPos)
    {
        if (targetPos.y > image.rectTransform.sizeDelta.y / 2)
            return false;
        if (targetPos.y < -image.rectTransform.sizeDelta.y / 2)
            return false;
        if (targetPos.x > image.rectTransform.sizeDelta.x / 2)
            return false;
        if (targetPos.x < -image.rectTransform.sizeDelta.x / 2)
            return false;

        return true;
    }

    private void SetDefaultArea()
    {
        // Centres a square of side minBorderSize on the image.
        float defaultPos = minBorderSize / 2;
        topLeftBorderPointer.localPosition = new Vector3(-defaultPos, defaultPos);
        topRightBorderPointer.localPosition = new Vector3(defaultPos, defaultPos);
        bottomRightBorderPointer.localPosition = new Vector3(defaultPos, -defaultPos);
        bottomLeftBorderPointer.localPosition = new Vector3(-defaultPos, -defaultPos);
        UpdateBorderOnBorderPointers();
    }

    private void Update()
    {
        if (Input.GetKeyUp(KeyCode.F))
            SetDefaultArea();
    }

    private void UpdateBorderOnBorderPointers()
    {
        // Panel sizes are measured from the image edges. For a 1200 by 850 image with corners at
        // ±212.5, the left panel is 387.5 wide and the top and bottom panels are 212.5 high.
        float leftBorderRight = image.rectTransform.sizeDelta.x / 2 + topLeftBorderPointer.localPosition.x;
        float topBorderSize = IMAGE_HEIGHT / 2 - topLeftBorderPointer.localPosition.y;
        float bottomBorderHeight = IMAGE_HEIGHT / 2 + bottomLeftBorderPointer.localPosition.y;
        float rightBorderSize = image.rectTransform.sizeDelta.x / 2 - topRightBorderPointer.localPosition.x;

        // The side panels span only between the top and bottom panels, which take the full width.
        leftBorder.offsetMin = new Vector2(0, bottomBorderHeight);
        leftBorder.offsetMax = new Vector2(leftBorderRight, -topBorderSize);
        rightBorder.offsetMin = new Vector2(-rightBorderSize, bottomBorderHeight);
        rightBorder.offsetMax = new Vector2(0, -topBorderSize);
        topBorder.sizeDelta = new Vector2(0, topBorderSize);
        bottomBorder.offsetMax = new Vector2(0, bottomBorderHeight);

        // The drag area sits at the midpoint of two opposite corners and spans the square.
        draggableArea.localPosition = (topLeftBorderPointer.localPosition + bottomRightBorderPointer.localPosition) / 2;
        draggableArea.sizeDelta = new Vector2(topRightBorderPointer.localPosition.x - topLeftBorderPointer.localPosition.x, topRightBorderPointer.localPosition.y - bottomRightBorderPointer.localPosition.y);
    }
}
