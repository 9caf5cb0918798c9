/*
 * Coroutine that loads an image by file name from a local cache in persistentDataPath, downloading
 * and caching it when it is absent. The callback gets the finished WWW, which is disposed right
 * after, so the callback must take what it needs before returning.
 */
using System.Collections;
using System.IO;
using UnityEngine;

public class WebImageLoader : MonoBehaviour
{
    public IEnumerator LoadImage(string url, System.Action<WWW> callback)
    {
        Debug.Log("url:" + url);
        WWW www = null;
        string justFileName = Path.GetFileName (url);
        Debug.Log("justFileName: " + justFileName);
        // URLs that share a file name map to the same cached file.
        string localName = Application.persistentDataPath + "/" + justFileName;
        Debug.Log("localName: " + localName);
        bool storeImage = false;
		if (File.Exists(localName))
        {
            Debug.Log("Exists");
            string pathPrefix = "file://";
            www = new WWW(pathPrefix + localName);
        }
		else
        {
            Debug.Log("Doesnt exists");
            www = new WWW(url);
			storeImage = true;
        }
        yield return www;
        if (www.error != null)
        {
            Debug.LogError("WWW Loader Error! " + www.error);
        }
        else if (callback != null)
        {
            // Only a successful download that has a callback is written to the cache; an error
            // skips both the write and the callback.
            if (storeImage)
            {
                File.WriteAllBytes(localName, www.bytes);
            }
            callback(www);
        }
        
        www.Dispose();
    }
}
