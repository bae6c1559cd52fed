/*
 * Fetches a text or byte file through a three-step fallback: a local file at path, then a download
 * from url that is also written to path, then a bundled Resources asset under Cache. Results go to
 * a callback with a success flag. The callback runs at once for a local hit and from a coroutine
 * otherwise. Write failures are swallowed, so a download still reaches the caller.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using System.Collections;
using System.IO;
using IWUtils;

public class CachesManager : IWSingletonMonoBehaviourAuto<CachesManager>
{
    public void GetTextFile(string path, string url, Action<string, bool> textAction)
    {

        if (File.Exists(path))
        {
            textAction(File.ReadAllText(path), true);
            return;
        }
        StartCoroutine(getTextFileByUrl(url, (text, result) =>
        {
            // The caller gets the text before the write is tried, so a failed write doesn't change
            // what it receives.
            if (result)
            {
                textAction(text, true);
                try
                {
                    File.WriteAllText(path, text);
                }
                catch
                { }
            }
            else
            {
                // Maps the persistent-data path onto the bundled "Cache" folder in Resources, whose
                // paths take no extension.
                path = path.Replace(Application.persistentDataPath, "Cache");
                TextAsset textAsset = Resources.Load<TextAsset>(Path.ChangeExtension(path, null));
                if (textAsset != null)
                {
                    textAction(textAsset.text, true);
                }
                else
                {
                    // When every step fails, the callback gets the empty string from the download
                    // along with false.
                    textAction(text, false);
                }
            }
        }));

    }

    /// <summary>
    /// Completes with the downloaded text and true, or with an empty string and false when WWW
    /// reports an error.
    /// </summary>
    IEnumerator getTextFileByUrl(string url, Action<string, bool> textAction)
    {
        WWW www = new WWW(url);
        yield return www;

        if (String.IsNullOrEmpty(www.error))
        {
            textAction(www.text, true);
        }
        else
        {
            textAction(String.Empty, false);
        }
    }

    public void GetBytesFile(string path, string url, Action<byte[], bool> bytesAction)
    {

        if (File.Exists(path))
        {
            bytesAction(File.ReadAllBytes(path), true);
            return;
        }
        StartCoroutine(getBytesFileByUrl(url, (bytes, result) =>
        {
            if (result)
            {
                bytesAction(bytes, true);
                try
                {
                    // Creates each missing parent directory one '/'-separated segment at a time,
                    // then writes the file; the last segment is the file name. For example,
                    // a/b/c.jpg creates a/ then a/b/.
                    string[] directories = path.Split('/');
                    string curPath = string.Empty;
                    for (int i = 0;i < directories.Length-1; i++)
                    {
                        string d = directories[i];
                        curPath += d + "/";
                        if (!Directory.Exists(curPath))
                        {
                            Directory.CreateDirectory(curPath);
                        }
                    }
                    File.WriteAllBytes(path, bytes);
                }
                catch
                { }
            }
            else
            {
                path = path.Replace(Application.persistentDataPath, "Cache");
                // Bundled images are loaded as textures without the .jpg extension and re-encoded
                // to JPG, so the bytes differ from a cached file.
                Texture2D tx = Resources.Load<Texture2D>(path.Replace(".jpg",string.Empty));
                if (tx != null)
                {
                    bytesAction(tx.EncodeToJPG(), true);
                }
                else
                {
                    bytesAction(new byte[0], false);
                }
            }
        }));

    }

    IEnumerator getBytesFileByUrl(string url, Action<byte[], bool> bytesAction)
    {
        WWW www = new WWW(url);
        yield return www;

        if (String.IsNullOrEmpty(www.error))
        {
            bytesAction(www.bytes, true);
        }
        else
        {
            bytesAction(new byte[0], false);
        }
    }

}
