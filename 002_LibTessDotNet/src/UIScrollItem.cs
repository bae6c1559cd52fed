/*
 * Base for scroll rows, which subclasses fill from an object in Init.
 */
using UnityEngine;

public abstract class UIScrollItem : MonoBehaviour
{
    public abstract void Init(object initingObject);

    public virtual void InitDownloading()
    {
        gameObject.SetActive(true);
    }
}
