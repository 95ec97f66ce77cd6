/*
 * Full-screen window for the push-notification prompt. Awake records the static instance and
 * builds the window's picture before the base setup runs: a scale-specific JPEG resource is
 * decoded into a runtime texture and material, which OnDestroy later destroys. Yes and No pass the
 * answer to IncentivizedPush and then close the window. Hide counts as No, and _buttonClicked lets
 * only the first answer through.
 */
using UnityEngine;
using DG.Tweening;

public class IncentivizedPushWindow : FullScreenWindow
{
    public static IncentivizedPushWindow instance;
    public Renderer _renderer;

    private Material _mat;
    private Texture2D _tex;

    private bool _buttonClicked;

    public override void Awake()
    {
        instance = this;
        LoadSprite();
        base.Awake();
    }

    public override void Start()
    {
        base.Start();

        DoneLoading();
    }

    #region Misc
    public void LoadSprite()
    {
        // The file name carries the scale factor, e.g. a factor of 2 loads
        // incentivized-push-2x.jpg, which is read as raw bytes.
        TextAsset png = Resources.Load<TextAsset>(string.Format("images/Promo-IncentivizedPush/incentivized-push-{0}x.jpg", Brain.instance._scaleFactor));

        // The 1x1 size is a placeholder; LoadImage resizes the texture to match the decoded image.
        _tex = new Texture2D(1, 1, TextureFormat.RGB24, false);
        _tex.hideFlags = HideFlags.HideAndDontSave;
        _tex.LoadImage(png.bytes);
        _mat = new Material(Shader.Find("tk2d/BlendVertexColor"));
        _mat.mainTexture = _tex;
        _mat.hideFlags = HideFlags.HideAndDontSave;
        _renderer.material = _mat;
    }
    #endregion

    #region On destroy | garbage collection [cleanup]
    void OnDestroy()
    {
        // Textures and materials created at runtime are not collected automatically,
        // so they are destroyed here.
        if (_tex != null)
        {
            Destroy(_tex);
            _tex = null;
        }

        if (_mat != null)
        {
            Destroy(_mat);
            _mat = null;
        }
    }
    #endregion

    #region Button Callbacks
    public override void Hide()
    {
        // Routing Hide through NoButtonOnClick records a No when the window closes without a
        // choice. After a Yes, the flag makes this call do nothing.
        NoButtonOnClick();
        base.Hide();
    }

    void YesButtonOnClick()
    {
        if (!_buttonClicked)
        {
            _buttonClicked = true;
            IncentivizedPush.YesButtonOnClick();
            CloseButtonOnClick();
        }
    }

    void NoButtonOnClick()
    {
        if (!_buttonClicked)
        {
            _buttonClicked = true;
            IncentivizedPush.NoButtonOnClick();
            CloseButtonOnClick();
        }
    }
    #endregion
}
