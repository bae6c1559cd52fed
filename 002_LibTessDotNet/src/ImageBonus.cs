/*
 * Shows the puzzle image at half opacity while the bonus is active, and hides it when the bonus
 * ends or the puzzle completes. Activation switches the image's shared material to a transparent
 * shader with alpha 0.5. Deactivation switches it back to the unlit texture shader and keeps the
 * color.
 */
using System.Collections.Generic;
using System;
using UnityEngine;

public class ImageBonus : Bonus
{
    public ImageBonus()
    {
        this.Cooldown = 120;
        this.duration = 60f;
        // The starting price of 10 is replaced by the Parse Picture value when that fetch
        // succeeds.
        this.CoinsPrice = 10;
    }

    public override void Activate(bool onlineMode = false)
    {
        base.Activate(onlineMode);
        IWSingletonMonoBehaviour<PuzzleCreator>.Instance.image.SetActive(true);
        // The material is shared, so the shader and color changes reach every renderer that uses
        // it.
        IWSingletonMonoBehaviour<PuzzleCreator>.Instance.image.GetComponent<Renderer>().sharedMaterial.shader = Shader.Find("Unlit/TransparentColored");
        Color imageColor = IWSingletonMonoBehaviour<PuzzleCreator>.Instance.image.GetComponent<Renderer>().sharedMaterial.color;
        imageColor.a = 0.5f;
        IWSingletonMonoBehaviour<PuzzleCreator>.Instance.image.GetComponent<Renderer>().sharedMaterial.SetColor("_Color", imageColor);

        IWSingletonMonoBehaviourAuto<GameEventsManager>.Instance.AddActionToEvent(GameEventType.PuzzleCompleted, PuzzleCompleted_handler);
    }

    public override void Deacivate()
    {
        base.Deacivate();
        IWSingletonMonoBehaviour<PuzzleCreator>.Instance.image.SetActive(false);
        IWSingletonMonoBehaviourAuto<GameEventsManager>.Instance.RemoveActionFromEvent(GameEventType.PuzzleCompleted, PuzzleCompleted_handler);
        // If the shader is already the unlit texture one, the material is already in its normal
        // state and the reset is skipped.
        if (IWSingletonMonoBehaviour<PuzzleCreator>.Instance.image.GetComponent<Renderer>().sharedMaterial.shader.name.Equals("Unlit/Texture"))
        {
            return;
        }
        Color imageColor = IWSingletonMonoBehaviour<PuzzleCreator>.Instance.image.GetComponent<Renderer>().sharedMaterial.color;
        IWSingletonMonoBehaviour<PuzzleCreator>.Instance.image.GetComponent<Renderer>().sharedMaterial.shader = Shader.Find("Unlit/Texture");
        IWSingletonMonoBehaviour<PuzzleCreator>.Instance.image.GetComponent<Renderer>().sharedMaterial.SetColor("_Color", imageColor);
    }


    void PuzzleCompleted_handler(Dictionary<String, System.Object> parameters)
    {
        Deacivate();
    }
}
