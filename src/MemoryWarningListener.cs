/*
 * Handles a memory warning message by unloading unused assets and forcing a garbage collection.
 */
using System;
using UnityEngine;

public class MemoryWarningListener : MonoBehaviour
{

    public void WarningCallback(string msg)
    {
        Resources.UnloadUnusedAssets();
        System.GC.Collect();
    }

}
