/*
 * Wraps a Hashtable of key/value pairs with typed getters and setters. Create fills it from JSON
 * through IWMiniJSON, and ToJson encodes it back. Vectors and quaternions are stored as ArrayLists
 * of 3 or 4 floats, child configs as nested Hashtables, and config lists as ArrayLists of
 * Hashtables; these are the shapes the getters cast back to. Getters return a default when the
 * table is null or the key is absent. Setters overwrite or add, and report whether a table
 * existed. IIWConfigSerializable objects pass through their Serialize and Deserialize methods to
 * and from child configs.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;


public class IWConfig
{
    /// <summary>
    /// Shared, not copied: the constructor and the ParametersContainer setter keep the caller's
    /// reference, and child configs from GetParameterAsConfig and GetParameterAsList wrap the
    /// nested table itself, so writes through a child change the parent. It may be null, which is
    /// why every member checks it first.
    /// </summary>
    private Hashtable parametersHashTable;
    /// <summary>
    /// Only stored and exposed here; no member of this class reads it.
    /// </summary>
    private bool isSaveable = true;

    public Hashtable ParametersContainer
    {
        get
        {
            return this.parametersHashTable;
        }
        set
        {
            this.parametersHashTable = value;
        }
    }

    public bool IsSaveable
    {
        get { return isSaveable; }
        set { isSaveable = value; }
    }
    
    public IWConfig(Hashtable parametersHashTable)
    {
        this.parametersHashTable = parametersHashTable;
    }

    public IWConfig()
    {
        this.parametersHashTable = new Hashtable();
    }

    public static IWConfig Create(string json)
    {
        // If the decoder returns null, the cast yields null and the config holds no table, so
        // getters fall back to defaults and most setters return false.
        IWConfig newConfig = new IWConfig((Hashtable)IWMiniJSON.jsonDecode(json));
        return newConfig;
    }

    public string ToJson()
    {
        return IWMiniJSON.jsonEncode(this.parametersHashTable);
    }



    public string GetParameterAsString(string parameterkey)
    {
        if (this.parametersHashTable != null && this.parametersHashTable.ContainsKey(parameterkey))
        {
            // The "as string" cast gives null, not string.Empty, when the key exists but holds a
            // non-string such as a number; the empty default applies only to a missing key.
            return this.parametersHashTable[parameterkey] as string;
        }
        return string.Empty;
    }

    public int GetParameterAsInt(string parameterkey)
    {
        if (this.parametersHashTable != null && this.parametersHashTable.ContainsKey(parameterkey))
        {
            // Convert.ToInt32 rounds a stored double to the nearest even integer (2.5 gives 2, 3.7
            // gives 4), turns a stored null into 0 and throws FormatException on a non-numeric
            // string.
            return Convert.ToInt32(this.parametersHashTable[parameterkey]);
        }
        return 0;
    }

    public float GetParameterAsFloat(string parameterkey)
    {
        if (this.parametersHashTable != null && this.parametersHashTable.ContainsKey(parameterkey))
        {
            return Convert.ToSingle(this.parametersHashTable[parameterkey]);
        }
        return 0f;
    }

    public Vector3 GetParameterAsVector3(string parameterKey)
    {
        return this.GetParameterAsVector3(parameterKey, Vector3.zero);
    }

    public Vector3 GetParameterAsVector3(string parameterkey, Vector3 defaultValue)
    {
        if (this.parametersHashTable != null && this.parametersHashTable.ContainsKey(parameterkey))
        {
            // The value must be an ArrayList with at least three numeric entries. Extra entries
            // are ignored, fewer throw ArgumentOutOfRangeException, and any other type throws
            // InvalidCastException; defaultValue covers only a missing key.
            ArrayList vector3Coordinates = (ArrayList)this.parametersHashTable[parameterkey];
            float x = Convert.ToSingle(vector3Coordinates[0]);
            float y = Convert.ToSingle(vector3Coordinates[1]);
            float z = Convert.ToSingle(vector3Coordinates[2]);
            return new Vector3(x, y, z);
        }

        return defaultValue;
    }

    public Quaternion GetParameterAsQuaternion(string parameterkey)
    {
        if (this.parametersHashTable != null && this.parametersHashTable.ContainsKey(parameterkey))
        {
            // Reads x, y, z, w in the order SetParameterAsQuaternion writes them; a missing key
            // gives identity rather than an all-zero quaternion.
            ArrayList quaternionCoordinates = (ArrayList)this.parametersHashTable[parameterkey];
            float x = Convert.ToSingle(quaternionCoordinates[0]);
            float y = Convert.ToSingle(quaternionCoordinates[1]);
            float z = Convert.ToSingle(quaternionCoordinates[2]);
            float w = Convert.ToSingle(quaternionCoordinates[3]);
            return new Quaternion(x, y, z, w);
        }

        return Quaternion.identity;
    }

    public ArrayList GetParameterAsArray(string parameterkey)
    {
        if (this.parametersHashTable != null && this.parametersHashTable.ContainsKey(parameterkey))
        {
            // Returns the stored list itself, so edits to it change this config.
            return (ArrayList)this.parametersHashTable[parameterkey];
        }
        return null;
    }

    public string GetParameterAsString(string parameterkey, string defaultValue)
    {
        if (this.parametersHashTable != null && this.parametersHashTable.ContainsKey(parameterkey))
        {
            return this.parametersHashTable[parameterkey] as string;
        }

        return defaultValue;
    }

    public int GetParameterAsInt(string parameterkey, int defaultValue)
    {
        if (this.parametersHashTable != null && this.parametersHashTable.ContainsKey(parameterkey))
        {
            return Convert.ToInt32(this.parametersHashTable[parameterkey]);
        }
        return defaultValue;
    }

    public float GetParameterAsFloat(string parameterkey, float defaultValue)
    {
        if (this.parametersHashTable != null && this.parametersHashTable.ContainsKey(parameterkey))
        {
            return Convert.ToSingle(this.parametersHashTable[parameterkey]);
        }
        return defaultValue;
    }

    public bool GetParameterAsBool(string parameterkey, bool defaultValue = false)
    {
        if (this.parametersHashTable != null && this.parametersHashTable.ContainsKey(parameterkey))
        {
            // Convert.ToBoolean treats any nonzero number as true and parses the strings "True"
            // and "False" case-insensitively.
            return Convert.ToBoolean(this.parametersHashTable[parameterkey]);
        }

        return defaultValue;
    }







    public List<IWConfig> GetParameterAsList(string parameterkey)
    {
        ArrayList configsArray = this.GetParameterAsArray(parameterkey);

        List<IWConfig> configsList = new List<IWConfig>();

        if (configsArray != null)
        {
            // Each element is cast to Hashtable by the foreach, so a non-object entry throws
            // InvalidCastException. A missing key yields an empty list, never null.
            foreach (Hashtable configHashTable in configsArray)
            {
                IWConfig singleConfig = new IWConfig(configHashTable);
                configsList.Add(singleConfig);
            }
        }

        return configsList;
    }

    public List<T> GetParameterAsList<T>(string parameterkey) where T : IIWConfigSerializable<T>, new()
    {
        List<T> objectList = new List<T>();
        List<IWConfig> configCollection = this.GetParameterAsList(parameterkey);

        foreach (var iwConfig in configCollection)
        {
            // A fresh T is made for each element and the value Deserialize returns is kept, so T
            // may return itself or another instance.
            T t = new T();
            var deserializedValue = t.Deserialize(iwConfig);
            objectList.Add(deserializedValue);
        }

        return objectList;
            

    }

    public ArrayList GetParameterAsArray(string parameterkey, ArrayList defaultValue)
    {
        if (this.parametersHashTable != null && this.parametersHashTable.ContainsKey(parameterkey))
        {
            return (ArrayList)this.parametersHashTable[parameterkey];
        }

        return defaultValue;
    }

    public IWConfig GetParameterAsConfig(string parameterkey)
    {
        if (this.parametersHashTable != null && this.parametersHashTable.ContainsKey(parameterkey))
        {
            // Wraps the nested table without copying; a value that is not a Hashtable throws
            // InvalidCastException.
            IWConfig childConfig = new IWConfig((Hashtable)this.parametersHashTable[parameterkey]);
            return childConfig;
        }

        return null;
    }

    public T GetParameterAsObject<T>(string parameterkey) where T : IIWConfigSerializable<T>, new()
    {
        // When the key is missing, null is passed straight into T.Deserialize, so T decides what
        // an absent entry means.
        IWConfig configDeserializer = this.GetParameterAsConfig(parameterkey);
        T objectDeserializer = new T();

        return objectDeserializer.Deserialize(configDeserializer);
    }
    
    public bool SetParameterAsString(string parameterkey, string parametervalue)
    {
        if (parametersHashTable != null)
        {
            if (parametersHashTable.ContainsKey(parameterkey))
            {
                this.parametersHashTable[parameterkey] = parametervalue;
            }
            else
            {
                this.parametersHashTable.Add(parameterkey, parametervalue);
            }
        }

        // False means no table exists and nothing was written.
        return this.parametersHashTable != null;
    }

    public bool SetParameterAsInt(string parameterkey, int parametervalue)
    {
        if (this.parametersHashTable != null)
        {
            if (parametersHashTable.ContainsKey(parameterkey))
            {
                this.parametersHashTable[parameterkey] = parametervalue;
            }
            else
            {
                this.parametersHashTable.Add(parameterkey, parametervalue);
            }
        }

        return this.parametersHashTable != null;
    }

    public bool SetParameterAsFloat(string parameterkey, float parametervalue)
    {
        if (this.parametersHashTable != null)
        {
            if (parametersHashTable.ContainsKey(parameterkey))
            {
                this.parametersHashTable[parameterkey] = parametervalue;
            }
            else
            {
                this.parametersHashTable.Add(parameterkey, parametervalue);
            }
        }

        return this.parametersHashTable != null;
    }

    public bool SetParameterAsBool(string parameterkey, bool parametervalue)
    {
        if (this.parametersHashTable != null)
        {
            if (parametersHashTable.ContainsKey(parameterkey))
            {
                this.parametersHashTable[parameterkey] = parametervalue;
            }
            else
            {
                this.parametersHashTable.Add(parameterkey, parametervalue);
            }
        }

        return this.parametersHashTable != null;
    }


    public bool SetParameterAsVector3(string parameterkey, Vector3 parametervalue)
    {
        if (this.parametersHashTable != null)
        {
            // Stored as a list of three floats, the layout GetParameterAsVector3 reads back.
            ArrayList vector3Handler = new ArrayList();
            vector3Handler.Add(parametervalue.x);
            vector3Handler.Add(parametervalue.y);
            vector3Handler.Add(parametervalue.z);

            if (parametersHashTable.ContainsKey(parameterkey))
            {
                this.parametersHashTable[parameterkey] = vector3Handler;
            }
            else
            {
                this.parametersHashTable.Add(parameterkey, vector3Handler);
            }
        }

        return this.parametersHashTable != null;
    }


    public bool SetParameterAsQuaternion(string parameterkey, Quaternion parametervalue)
    {
        if (this.parametersHashTable != null)
        {
            ArrayList quaternionHandler = new ArrayList();
            quaternionHandler.Add(parametervalue.x);
            quaternionHandler.Add(parametervalue.y);
            quaternionHandler.Add(parametervalue.z);
            quaternionHandler.Add(parametervalue.w);

            if (parametersHashTable.ContainsKey(parameterkey))
            {
                this.parametersHashTable[parameterkey] = quaternionHandler;
            }
            else
            {
                this.parametersHashTable.Add(parameterkey, quaternionHandler);
            }
        }

        return this.parametersHashTable != null;
    }

    public bool SetParameterAsList(string parameterkey, List<IWConfig> configsList)
    {
        ArrayList configsArray = new ArrayList(configsList.Count);
        foreach (IWConfig config in configsList)
        {
            // Only each config's underlying table is stored, so later changes to those configs
            // show through this one.
            configsArray.Add(config.ParametersContainer);
        }

        return this.SetParameterAsArray(parameterkey, configsArray);
    }

    public bool SetParameterAsList<T>(string parameterkey, List<T> objectList) where T : IIWConfigSerializable<T>, new()
    {
        List<IWConfig> configCollection = new List<IWConfig>();
        foreach (var element in objectList)
        {
            // Each element builds its own config, which is then flattened to its table by
            // SetParameterAsList.
            var elementAsIwConfig = element.Serialize();
            configCollection.Add(elementAsIwConfig);
        }

        return this.SetParameterAsList(parameterkey, configCollection);
    }

    public bool SetParameterAsArray(string parameterkey, ArrayList parametervalue)
    {
        if (this.parametersHashTable != null)
        {
            if (parametersHashTable.ContainsKey(parameterkey))
            {
                this.parametersHashTable[parameterkey] = parametervalue;
            }
            else
            {
                this.parametersHashTable.Add(parameterkey, parametervalue);
            }
        }

        return this.parametersHashTable != null;
    }

    public bool SetParameterAsConfig(string parameterkey, IWConfig configSource)
    {
        if (this.parametersHashTable != null)
        {
            if (parametersHashTable.ContainsKey(parameterkey))
            {
                // configSource's table is stored by reference, not copied.
                this.parametersHashTable[parameterkey] = configSource.ParametersContainer;
            }
            else
            {
                this.parametersHashTable.Add(parameterkey, configSource.ParametersContainer);
            }
        }

        // Unlike the other setters, this returns true even when no table exists and nothing was
        // stored.
        return true;
    }

    public bool SetParameterAsObject<T>(string parameterkey, T obj) where T : IIWConfigSerializable<T>, new()
    {
        // The object becomes a child config, so GetParameterAsObject with the same key can rebuild
        // it.
        var config = obj.Serialize();
        return SetParameterAsConfig(parameterkey, config);
    }
	
	

}
