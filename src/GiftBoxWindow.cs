/*
 * Full-screen window that lists unclaimed free gifts as GiftBoxRow instances created from
 * _rowPrefab under _viewContent. It subscribes to FreeGiftManager's list-updated and gift-removed
 * events in Start and unsubscribes in BeforeClose. _gifts ensures each guid gets one row.
 */
using System.Collections.Generic;
using UnityEngine;

public class GiftBoxWindow : FullScreenWindow {
	public static GiftBoxWindow instance;
	public Canvas _canvas;
	public RectTransform _viewContent;
	public GiftBoxRow _rowPrefab;

	public GiftBoxModel _model;

	/// <summary>
	/// Guids that currently have a row. Removing a guid lets a later update add a new row for it.
	/// </summary>
	private HashSet<string> _gifts = new HashSet<string>();

	public override void Awake() {
		base.Awake();
		if (_canvas != null) {
			_canvas.worldCamera = CameraLocator.instance._ui;	
		}
		instance = this;
		// Requires Brain and FreeGiftManager instances to exist when this window wakes.
		_model = new GiftBoxModel(Brain.instance, FreeGiftManager.instance);
	}

	/// <summary>
	/// Called on the first frame update after the script is Enabled.
	/// </summary>
	public override void Start () {
		base.Start();
		FreeGiftManager.instance._onFreeGiftsListUpdated += OnGiftListUpdated;
		FreeGiftManager.instance._onFreeGiftRemoved += OnFreeGiftRemoved;
		// Fills the list right away, because gift updates raised before the window opened were not
		// observed.
		OnGiftListUpdated();
		DoneLoading();
	}

	private void OnFreeGiftRemoved(string giftGuid) {
		if (_gifts.Contains(giftGuid)) {
			// Only the bookkeeping changes here. The row object itself is destroyed by GiftBoxRow
			// after collection.
			_gifts.Remove(giftGuid);
		}
	}

	private void OnGiftListUpdated() {
		foreach (var kv in FreeGiftManager.instance._freeGifts) {
			if (!kv.Value.claimed) {
				AddGift(kv.Value);
			}
		}
	}

	protected override void BeforeClose() {
		FreeGiftManager.instance._onFreeGiftsListUpdated -= OnGiftListUpdated;
		FreeGiftManager.instance._onFreeGiftRemoved -= OnFreeGiftRemoved;
		base.BeforeClose();
	}

	public void AddGift(FreeGifts gift) {
		if (_gifts.Contains(gift.giftGuid)) return;
		_gifts.Add(gift.giftGuid);
		var row = Instantiate(_rowPrefab);
		row.SetGift(gift);
		row.transform.SetParent(_viewContent, false);
	}
}
