/*
 * Fills one row of the VIP level list with a level's crown, name and perk values read from
 * VipManagerModel, and marks the row when it is the player's current or next level. The caller
 * passes the crown sprite separately. The label and backgrounds are only ever switched on here, so
 * each row relies on a fresh instance, which is how VipMainWindow creates them.
 */
using UnityEngine;
using UnityEngine.UI;

public class VipLevelInfoPrefab : MonoBehaviour
{
    public Image _crownImage;
    public TextBoxProxy _levelNameText;
    public TextBoxProxy _coinPackageMultiplierText;
    public TextBoxProxy _dailyGiftMultiplierText;
    public TextBoxProxy _vipPointMultiplierText;
    public TextBoxProxy _xpPointMultiplierText;
    public TextBoxProxy _bonusKeysUnlockedText;
    public TextBoxProxy _vipSupportText;
    public TextBoxProxy _currentOrNextVipLevelText;
    public GameObject _currentVipLevelBackground;
    public GameObject _nextVipLevelBackground;

    public void SetVipLevelInfoPrefab(VipManagerModel model, Sprite crownSprite, int level)
    {
        _crownImage.sprite = crownSprite;
        // The name is italicized and followed by an inline sprite tag with index 0 in the text's
        // rich markup.
        _levelNameText.text = string.Format("<i>{0} </i> <sprite=0>",
            model.GetNameForVipLevel(level));
        // A fractional multiplier is shown as a percent gain: 0.25 becomes 25, shown as "+25%".
        _coinPackageMultiplierText.text =
            string.Format("+" + (model.GetCoinPackageMultiplierForVipLevel(level) * 100).ToString() + "%");
        _vipPointMultiplierText.text =
            string.Format(model.GetVipPointMultiplierForVipLevel(level).ToString() + "x");
        _xpPointMultiplierText.text =
            string.Format(model.GetXpMultiplierForVipLevel(level).ToString() + "x");
        // The boolean service flag is shown as "Yes" or "No".
        _vipSupportText.text = model.GetVipServiceForVipLevel(level) == true ? "Yes" : "No";
        _bonusKeysUnlockedText.text =
            model.GetBonusKeysForVipLevel(level).ToString();
        _dailyGiftMultiplierText.text =
            string.Format(model.GetDailyGiftMultiplierForVipLevel(level).ToString() + "x");

        // A row equal to the current level gets the current label and background, a row one level
        // above gets the next label and background, and any other row is left as the prefab had
        // it.
        if (level == model.GetCurrentLevel())
        {
            _currentOrNextVipLevelText.gameObject.SetActive(true);
            _currentOrNextVipLevelText.text = "Current VIP Level";
            _currentVipLevelBackground.gameObject.SetActive(true);
        }
        else if (level ==  model.GetCurrentLevel() + 1)
        {
            _currentOrNextVipLevelText.gameObject.SetActive(true);
            _currentOrNextVipLevelText.text = "Next VIP Level";
            _nextVipLevelBackground.gameObject.SetActive(true);
        }
    }
}
