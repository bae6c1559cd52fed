// Stand-in for the Android plug-in's singleton base (used by the sign-in, billing and device
// stand-ins): a MonoBehaviour whose `instance` is created on a new GameObject on first use, and
// again after the old one was destroyed.
using UnityEngine;

public abstract class SA_Singleton<T> : MonoBehaviour where T : MonoBehaviour
{
	private static T _instance;

	public static T instance
	{
		get
		{
			if (_instance == null)
			{
				_instance = new GameObject(typeof(T).Name).AddComponent<T>();
			}
			return _instance;
		}
	}

	/// <summary>True while a live instance exists (does not create one).</summary>
	public static bool HasInstance { get { return _instance != null; } }
}
