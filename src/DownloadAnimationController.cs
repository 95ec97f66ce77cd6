using UnityEngine;

/// <summary>
/// The keyhole animation on a lobby tile that fills as the theme downloads (progress 0..100),
/// shows a download error, and opens when the theme unlocks.
/// </summary>
public class DownloadAnimationController : MonoBehaviour
{
    public TextBoxProxy _errorText;
    public Animator _animator;

    private float _progress;

    public float progress
    {
        get { return _progress; }
        set
        {
            _progress = Mathf.Clamp(value, 0f, 100f);
            if (_animator != null)
                _animator.Play("Fill", 0, _progress / 100f);
        }
    }

    public void ShowError(string error)
    {
        if (_errorText != null)
        {
            _errorText.text = error;
            _errorText.gameObject.SetActive(true);
        }
    }

    public void AnimateOnUnlock()
    {
        if (_errorText != null)
            _errorText.gameObject.SetActive(false);
        progress = 100f;
        if (_animator != null)
            _animator.SetTrigger("Unlock");
    }
}
