/*
 * Keeps one static instance per subclass T. Awake overwrites it with the newest component,
 * OnDestroy clears it, and the setter fills only an empty slot.
 */
using UnityEngine;

public class IWSingletonMonoBehaviour<T> : MonoBehaviour where T : IWSingletonMonoBehaviour<T>
{
	private static T instance;

	public static T Instance
	{
		get
		{
			return instance;
		}
		set
		{
			if (instance == null)
				instance = value;
		}
	}

	public void Awake()
	{
		instance = (T)this;
	}

    public void OnDestroy()
    {
        instance = null;
    }
}
