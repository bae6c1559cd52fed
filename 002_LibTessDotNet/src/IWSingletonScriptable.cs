/*
 * Creates one ScriptableObject of type T on first access to Instance. Refresh drops the reference,
 * so the next access creates a fresh instance; the old object is not destroyed here.
 */
using UnityEngine;


public class IWSingletonScriptable<T> : ScriptableObject where T : IWSingletonScriptable<T>
{
    static IWSingletonScriptable()
    {
    }

    private static T instance = null;

    public static T Instance
    {
        get
        {
            if (instance == null)
            {
                instance = ScriptableObject.CreateInstance<T>();
            }
            
            return instance; 
        }
    }

    public void Refresh()
    {
        instance = null;
    }
}
