using Assets.Code.Utils;

using TMPro;
using UnityEngine;

// Overriding how to resources are loaded in, for adding swatch font/material to a TMP component when they only exist in Addressables,
// was having issues with myanmar/japanese/turkish text due to tweaked line heights.

public class ResourcesFontAssetLoaderOverride : ResourcesAPI
{
    private bool isRecursive = false;
    
    [RuntimeInitializeOnLoadMethod]
    private static void OnRuntimeMethodLoad()
    {
        // Installed before scene load so that TextMeshPro resource lookups go through this loader
        // from the start.
        overrideAPI = new ResourcesFontAssetLoaderOverride();
    }

    protected override Object Load(string path, System.Type systemTypeInstance)
    {
        // Don't want to affect the normal resources process or custom thai font / sprite asset paths
        if (!isRecursive && path.Contains('/'))
        {
            if (systemTypeInstance == typeof(TMP_FontAsset))
            {
                isRecursive = true;
                // Addressable keys carry the file extension that resource paths omit, so ".asset"
                // is appended here.
                var resource = AddressableUtils.LoadAsset<TMP_FontAsset>(path + ".asset");
                isRecursive = false;
                return resource;
            }
            
            else if (systemTypeInstance == typeof(Material)
                     && path.Contains(TMP_Settings.defaultFontAssetPath))
            {
                isRecursive = true;
                var material = AddressableUtils.LoadAsset<Material>(path + ".mat");
                isRecursive = false;
                return material;
            }
            
            else if (systemTypeInstance == typeof(TMP_SpriteAsset))
            {
                isRecursive = true;
                var resource = AddressableUtils.LoadAsset<TMP_SpriteAsset>(path + ".asset");
                isRecursive = false;
                return resource;
            }
        }

        return base.Load(path, systemTypeInstance);
    }
}
