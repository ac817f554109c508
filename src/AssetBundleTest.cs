/*
 * Logs each of its Awake, OnEnable and Start callbacks so their order shows in the console.
 */
using UnityEngine;


public class AssetBundleTest : MonoBehaviour
{
    void Awake()
    {
        Debug.Log("AssetBundleTest Awake");
    }

    private void Start()
    {
        Debug.Log("AssetBundleTest start");
    }

    private void OnEnable()
    {
        Debug.Log("AssetBundleTest OnEnable");
    }
}
