/*
 * A full-screen promo window. Awake caches the Canvas before the base Awake runs. Start resets
 * scale and centres the window, runs the base Start, signals DoneLoading, then points the canvas
 * at the UI camera.
 */
using UnityEngine;

[RequireComponent(typeof(Canvas))]
[RequireComponent(typeof(uGUICanvasAutoScaler))]
[RequireComponent(typeof(UnityEngine.UI.GraphicRaycaster))]
public class FullScreenPromo : FullScreenWindow
{

    public Promo _promo;

    public Canvas _canvas;

    public override void Awake()
    {
        _canvas = GetComponent<Canvas>();
        
        base.Awake();
    }

    public override void Start()
    {
        Initialize();
        
        base.Start();

        DoneLoading();
        if(_canvas != null)
        {
            _canvas.worldCamera = CameraLocator.instance._ui;
        }
    }

    public void Initialize()
    {
        transform.localScale = Vector3.one;
        // Integer division: a 1080x1920 screen gives localPosition (540, 960, 0).
        transform.localPosition = new Vector3(Screen.width / 2, Screen.height / 2, 0);
    }
}
