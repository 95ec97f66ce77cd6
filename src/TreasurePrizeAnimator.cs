using UnityEngine;

/// <summary>
/// The view of one prize type on the level-up screen (_type picks the prefab): its sprite, and a
/// glow shown while the prize is highlighted as won.
/// </summary>
public class TreasurePrizeAnimator : MonoBehaviour
{
    public TreasurePrizeType _type;
    public tk2dSprite _sprite;
    public GameObject _glow;

    public void Highlight()
    {
        if (_glow != null)
            _glow.SetActive(true);
    }

    public void StopHighlight()
    {
        if (_glow != null)
            _glow.SetActive(false);
    }
}
