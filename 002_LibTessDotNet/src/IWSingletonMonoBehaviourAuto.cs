/*
 * Static instance per subclass T, created on demand: reading Instance with none set builds a
 * GameObject, adds T, and renames the object to the component's ToString text. Awake overwrites
 * the instance and OnDestroy clears it.
 */
using UnityEngine;

public class IWSingletonMonoBehaviourAuto<T> : MonoBehaviour where T : IWSingletonMonoBehaviourAuto<T>
{
	private static T instance;

	public static bool InstanceIsNull
	{
		get
		{
			return instance == null;
		}
	}

	public static T Instance
	{
		get
		{
			if (instance == null)
			{
				GameObject obj = new GameObject("Manager");
				instance = obj.AddComponent<T>();

				obj.name = instance.ToString();
			}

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
