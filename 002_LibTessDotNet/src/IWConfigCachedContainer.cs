/*
 * Keeps T objects in a string-keyed dictionary and, through Serialize, writes them as a list of
 * child configs under the key held in Uid; Deserialize reads that list back into a new dictionary.
 * Uid must match on both sides, because it is the only key used.
 */
using System;
using System.Collections.Generic;
using UnityEngine;


public class IWConfigCachedContainer<T> : IIWConfigSerializable<IWConfigCachedContainer<T>> where T : IIWConfigSerializable<T>, new()
{
	public IWConfigCachedContainer()
	{
	}

    public IWConfigCachedContainer(string uid)
    {
        Uid = uid;
    }

	private string uid = string.Empty;

    public string Uid
    {
        get { return uid; }
        set { uid = value; }
    }

	private Dictionary<string, T> cachedElements = new Dictionary<string,T>();
    public Dictionary<string, T> CachedElements
    {
        get { return cachedElements; }
        set { cachedElements = value; }
    }

    public IWConfigCachedContainer<T> Deserialize(IWConfig configSource)
    {
        // Replaces the dictionary, so entries held before the call are dropped.
        cachedElements = new Dictionary<string, T>();

        var configCollection = configSource.GetParameterAsList(uid);

        foreach (var iwConfig in configCollection)
        {
            T t = new T();
            var deserializedValue = t.Deserialize(iwConfig);
            // Keys are rebuilt as list positions "0", "1", and so on, so the original keys are
            // lost in a round trip. IndexOf finds each config by reference, since each is a
            // distinct instance.
            this.cachedElements.Add(configCollection.IndexOf(iwConfig).ToString(), deserializedValue);
        }

        return this;
    }

    public IWConfig Serialize(IWConfig configTarget = null)
    {
        if (configTarget == null)
            configTarget = new IWConfig();

        List<IWConfig> configCollection = new List<IWConfig>();

        // List order follows the dictionary's enumeration order.
        foreach (var cachedElementKey in this.cachedElements.Keys)
        {

            var element = this.cachedElements[cachedElementKey];
            var elementIwConfig = element.Serialize();

            configCollection.Add(elementIwConfig);

        }

        configTarget.SetParameterAsList(this.uid, configCollection);

        return configTarget;
    }
}
