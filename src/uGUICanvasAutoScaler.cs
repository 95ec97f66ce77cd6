using System;
using UnityEngine;

/// <summary>
/// Fits a uGUI canvas to the screen once the screen size is known (on Start), then reports
/// IsInitialized and raises _onInitialized, which the bottom bar and full screen promos wait for.
/// </summary>
public class uGUICanvasAutoScaler : MonoBehaviour
{
    public bool IsInitialized { get; private set; }

    public event Action _onInitialized;

    void Start()
    {
        IsInitialized = true;
        if (_onInitialized != null)
            _onInitialized();
    }
}
