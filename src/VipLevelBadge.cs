/*
 * Shows a VIP level's big sprite and its uppercased name; VipManagerView supplies sprite 0 for an
 * out-of-range level.
 */
using FC;
using UnityEngine.UI;

public class VipLevelBadge : UnityEngine.MonoBehaviour
{
    public Image _vipLevelImage;
    public TextBoxProxy _vipLevelText;

    public void SetVipLevelBadge(int level)
    {
        _vipLevelImage.sprite = VipManagerView.instance.GetBigSpriteForVipLevel(level);
        _vipLevelText.text = Brain.instance._vipManagerModel.GetNameForVipLevel(level).ToUpper();
    }
}
