/*
 * Top bar for mini-games: on start its credit balance, if assigned, gets a 0.1 s update time and
 * is reset; otherwise an error is logged.
 */
using UnityEngine;
using UnityEngine.UI;

using DG.Tweening;

public class MiniGameTopBar : MonoBehaviour
{
    public CreditBalance _creditBalance;
    public TextBoxProxy _hintText;
    public Image _hintIcon;

    void Start()
    {
        if (_creditBalance != null)
        {
            _creditBalance._uiUpdateTime = 0.1f;
            _creditBalance.Reset();
        }
        else
        {
            Debug.LogError("Credit balance not set for MiniGameTopBar.");
        }
    }
}
