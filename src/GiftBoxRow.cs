/*
 * One row of the gift box list. SetGift shows a gift's description and picks an icon by prize
 * type. CollectOnClick claims the gift through GiftBoxWindow's model and plays an animation chosen
 * by prize id. For prize ids 1001, 1002 and 1052, the row destroys itself when the animation's
 * completion callback runs; for 1050 it does so at once. Other ids and failed claims leave it in
 * place.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class GiftBoxRow : MonoBehaviour {
	[Serializable]
	private struct PrizeTypeSprite {
		public TreasurePrizeType _prizeType;
		public Sprite _prizeSprite;
	}

	public Image _prizeImage;
	public TextBoxProxy _title;
	public TextBoxProxy _description;
	[SerializeField] private PrizeTypeSprite[] _prizeSprites;

	private bool isCollecting = false;
	
	/// <summary>
	/// Set only through SetGift, which must run before CollectOnClick reads it.
	/// </summary>
	public FreeGifts _gift { get; private set; }

	private DateTime _now {
		get { return DateTime.UtcNow; }
	}

	public void SetGift(FreeGifts gift) {
		_gift = gift;
		var type = (TreasurePrizeType)_gift.prizeId;
		// Title and description both show giftDescription.
		_title.text = _gift.giftDescription;
		_description.text = gift.giftDescription;
		// The loop does not stop at a match, so the last matching entry wins. With no match, the
		// image keeps its previous sprite.
		for (int i = 0; i < _prizeSprites.Length; i++) {
			if (_prizeSprites[i]._prizeType == type) {
				_prizeImage.sprite = _prizeSprites[i]._prizeSprite;
			}
		}
	}

	public void CollectOnClick() {

		// The flag is set before processing and never cleared, so a row collects at most once;
		// later clicks do nothing even after a failed claim.
		if(isCollecting) 
			return;
		isCollecting = true;

		var currentTime = _now;
        PDCVVerify(_gift, currentTime);
		var result = GiftBoxWindow.instance._model.ProcessGift(_gift, currentTime);
		if (result._success) {
			
			if (_gift.prizeId == 1001) {
                SpewManager.instance.SpewFakeCoins(_gift.quantity, 0.5f, _prizeImage.transform, Vector3.zero, CreditBalance.instanceTotalCredits, 1f, false, () => {
	                // Unity's overloaded equality makes this false once the row has been destroyed
	                // while the animation ran.
	                if (this != null && gameObject != null) {
		                Destroy(gameObject);
	                }
                });
			}
			else if (_gift.prizeId == 1002) {
				var targetLocation = _prizeImage.transform.position;
                ExpManager.instance.AddFakeExperienceWithSpewingStars(_gift.quantity, _prizeImage.transform, 5f, false, 1, false, 70f, 250f, false, -50f, targetLocation.z - ExpManager.instance._starT.position.z, () => {
	                if (this != null && gameObject != null) {
		                Destroy(gameObject);
	                }
                });
			}
            else if(_gift.prizeId == 1052) {
                Vector3 fromPos = _prizeImage.transform.position;
                fromPos.z = -20;
				Vector3 toPos = KeyManagerUI.instance._keyLocator.transform.position;
                toPos.z = fromPos.z;
                // Read after ProcessGift has already added the keys, so SetKeys shows the new
                // total when the key animation ends.
                int newKeyValue = Brain.instance._keyManager._keys;
                KeyManagerUI.instance.AnimateKeys(fromPos, toPos, (int)_gift.quantity, 0, () => {
                    KeyManagerUI.instance.SetKeys(newKeyValue);
	                if (this != null && gameObject != null) {
		                Destroy(gameObject);
	                }
                });    
            }
            else if(_gift.prizeId == 1050) {
	            if (this != null && gameObject != null) {
		            Destroy(gameObject);
	            }
            }
		} else {
			// On failure the row stays in the list.
			FC.Debug.LogError("Error Collecting Gift: " + result._errorMsg);
		}
	}

    void PDCVVerify (FreeGifts gift, DateTime claimTime) {
    }
}
