/*
 * A gift-box tab that sets its default layout and sprite on Awake and shows a counter badge. The
 * count is the number of free gifts plus the Facebook requests that are not Askfor, plus one extra
 * while not logged in. Gift-list and request-list updates both trigger a recount, but only while
 * the tab is active.
 */
using UnityEngine;
using System.Collections.Generic;

[ExecuteInEditMode]
public class LobbyBottomBarGiftBoxTab : LobbyBottomBarComponent {

	public GameObject _counter;
	public tk2dTextMesh _counterText;

	[SerializeField]
	private GameObject _fbAdditionalBackground;
	[SerializeField]
	private tk2dSlicedSprite _defaultTabSprite;
	[SerializeField]
	private tk2dSlicedSprite _fbTabSprite;
	[SerializeField]
	private List<TMPro.TextMeshPro> _textComponents;

	protected override void Awake() {
		tk2dSlicedSprite tab = GetComponent<tk2dSlicedSprite>();
		_rp._position = new Vector3(-10, 0, -2);
		_fbAdditionalBackground.SetActive(false);
		_so._size = new Vector2(300, 130);
		_so._customModifiers = new Vector2(0.05f, 0.0f);
		// Copies the sprite from the default holder onto this tab, then both holder objects are
		// hidden.
		tab.Collection = _defaultTabSprite.Collection;
		tab.spriteId = _defaultTabSprite.spriteId;
		_counter.GetComponent<RelativePosition>()._position = new Vector3(20, -24, -3);
		_fbTabSprite.gameObject.SetActive(false);
		_defaultTabSprite.gameObject.SetActive(false);
		_counter.SetActive(false);

		_counterText.text = "0";
		UpdateBadge();
	}

	void Start() {
		SocialNetworkFacebook._onRequestsListUpdated += SocialNetworkFacebook__onFbRequestsListUpdated;
		FreeGiftManager.instance._onFreeGiftsListUpdated += FreeGiftManager__onFreeGiftsListUpdated;
		// Awake has already counted once; Start recounts at once only when gifts exist, otherwise
		// it waits for the event.
		if (FreeGiftManager.instance._freeGifts.Count > 0) {
			FreeGiftManager__onFreeGiftsListUpdated();
		}
	}

	void OnDestroy() {
		SocialNetworkFacebook._onRequestsListUpdated -= SocialNetworkFacebook__onFbRequestsListUpdated;
		FreeGiftManager.instance._onFreeGiftsListUpdated -= FreeGiftManager__onFreeGiftsListUpdated;
	}

	public void SetCounter(int i) {
		_counterText.text = i.ToString();
	}

	public void UpdateBadge() {
		// Example: 2 free gifts while logged out gives 3. Logged in with 4 requests, one of them
		// Askfor, gives 2 + 3 = 5.
		int itemsCount = _countOfGiftBoxItmes + (SocialNetworkFacebook._loggedIn ? 0 : 1);
		FC.Debug.Log(string.Format("LobbyBottomBar.UpdateBadge: found {0} items for gift box window", itemsCount));
		SetCounter(itemsCount);
		// The badge hides at zero.
		_counter.SetActive(itemsCount != 0);
	}

	int _countOfGiftBoxItmes {
		get {
			int itemsCount = 0;
			// A missing manager or gift list counts as zero.
			itemsCount += FreeGiftManager.instance != null && FreeGiftManager.instance._freeGifts != null ? FreeGiftManager.instance._freeGifts.Count : 0;
			int fbCount = 0;
			if (SocialNetworkFacebook._loggedIn) {
				if (SocialNetworkFacebook._requests != null) {
					for (int i = 0, n = SocialNetworkFacebook._requests.Count; i < n; i++) {
						// Askfor requests are not counted; requests count only while logged in.
						if (SocialNetworkFacebook._requests[i].actionType != SocialNetworkActionType.Askfor) {
							fbCount++;
						}
					}
				}
			}
			itemsCount += fbCount;
			return itemsCount;
		}
	}

	void SocialNetworkFacebook__onFbRequestsListUpdated() {
		// Routes through the gift handler so the same active check applies.
		FreeGiftManager__onFreeGiftsListUpdated();
	}
	
	void FreeGiftManager__onFreeGiftsListUpdated() {
		// An inactive tab skips the recount, so the badge keeps its old value until a later update
		// arrives while the tab is active.
		if (!gameObject.activeInHierarchy) {
			return;
		}
		UpdateBadge();
	}

	public void OpenBonusButtonPressed() {
		UiManager.instance.ShowFreeGiftWindow();
	}

	public void UpdateTextComponents() {
		if (_textComponents != null) {
			// Forces each TextMeshPro to rebuild its mesh.
			_textComponents.Map(t => {
				t.ForceMeshUpdate();
			});
		}
	}
}
