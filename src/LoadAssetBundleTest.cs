/*
 * Loads the "test" asset bundle from StreamingAssets in Awake and instantiates its
 * AssetBundleObject under the serialized child. Loaded bundles are cached by lowercase name, so
 * repeat requests reuse the same bundle.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;


public class LoadAssetBundleTest : MonoBehaviour
{
    [SerializeField] private GameObject _child;
    
    /// <summary>
    /// Keys are always lowercase because GetAssetBundle lowercases the name before any lookup or
    /// store.
    /// </summary>
    private Dictionary<string, AssetBundle> _loadedBundles = new Dictionary<string, AssetBundle>();
    

    private void Awake()
    {
        AssetBundle bundle = GetAssetBundle("test", false);
        Object test = bundle.LoadAsset("AssetBundleObject");
        Instantiate(test, _child.transform);
    }

    
    public AssetBundle GetAssetBundle(string bundleName, bool requireCached = false)
    {
        // Lowercasing first makes lookups ignore case, e.g. "Test" finds the entry stored as
        // "test".
        bundleName = bundleName.ToLower();
        //check if we have already cached this bundle
        if (_loadedBundles.ContainsKey(bundleName))
        {
            return _loadedBundles[bundleName];
        }
        else if (requireCached)
        {
            // With requireCached true, a bundle that is not loaded yet gives null instead of being
            // read from disk.
            return null;
        }

        //load bundle 
        AssetBundle loadedBundle = AssetBundle.LoadFromMemory(LoadBytesFromFile(Application.streamingAssetsPath + $"/AssetBundles/{bundleName}"));

        // A missing file throws from File.ReadAllBytes before this check is reached.
        if (loadedBundle == null)
        {
            Debug.LogError("Bundle " + bundleName + " was null");
            return null;
        }


        // Only successful loads are cached, so a failed name is tried again on the next call.
        _loadedBundles[bundleName] = loadedBundle;

        return loadedBundle;
    }
    
    
    private static byte[] LoadBytesFromFile(string pathName)
    {
        return File.ReadAllBytes(pathName);
    }
}
