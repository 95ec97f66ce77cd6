/*
 * Claims a gift-box gift. ProcessGift records the claim through FreeGiftManager.CanClaimGift,
 * removes the gift locally, sends the server claim and logs a persisted data change, then AddGoods
 * grants the reward through the matching Brain subsystem. The returned Result holds the success
 * flag and any error text.
 */
using System;
using UnityEngine;

public class GiftBoxModel {
	private readonly Brain _brain;
	private readonly FreeGiftManager _freeGiftManager;

	public GiftBoxModel(Brain brain, FreeGiftManager freeGiftManager) {
		_brain = brain;
		_freeGiftManager = freeGiftManager;
	}

	public Result ProcessGift(FreeGifts gift, DateTime claimTime) {
		var result = new Result();
		
		// errorMsg is filled through the out parameter. On failure the result keeps _success
		// false.
		if (_freeGiftManager.CanClaimGift(gift.giftGuid, FreeGiftManager.GiftChannelType.Feed, (TreasurePrizeType)gift.prizeId, true, out result._errorMsg, claimTime)) {
			_freeGiftManager.ClaimFreeGift(gift);
			_freeGiftManager.ClaimFreeGiftOnServer(gift.giftGuid, gift.quantity);
			PersistedDataChangeManager.instance.AddChange(new PersistedDataChangeInfoGift { _action = PersistedDataChangeInfoGift.Action.ClaimGiftBoxGift, _actionTime = claimTime, _gift = gift, _prizeType = (TreasurePrizeType)gift.prizeId });
			// The local removal, server claim and change record have all happened before goods are
			// granted, so they remain even when AddGoods reports an unsupported prize type.
			return AddGoods(gift,claimTime);
		}
		return result;
	}
	
	private Result AddGoods(FreeGifts gift, DateTime claimTime) {
		var result = new Result();
		result._success = true;
		TreasurePrizeType prizeId = (global::TreasurePrizeType)gift.prizeId;
		var quantity = gift.quantity;
		// A None prize or a zero quantity counts as success, grants nothing and leaves claimed
		// false.
		if (prizeId == TreasurePrizeType.None || quantity == 0) {
			return result;
		}
		gift.claimed = true;
		if (prizeId == TreasurePrizeType.CoinVariableAmount) {
			_brain._credits.AddCredits(quantity);
		} else if (prizeId == TreasurePrizeType.ExperienceVariableAmount) {
			_brain._xp.AddExperienceRaw(quantity);
        } else if (prizeId == TreasurePrizeType.VIPPoints) {
            _brain._vipManagerModel.AddPointsNoMult(quantity, TrackingEventSub2.gift, claimTime);
		} else if (prizeId == TreasurePrizeType.Key) {
			_brain._keyManager.AddKeys((int)quantity);
		} else {
			FC.Debug.LogError("todo: add support for " + prizeId + " in FreeGiftWindow");
			Brain.instance.ShowGenericInfoMessage("Oops, we don't support " + prizeId + " gifts. This is either a bug, or you need to update Lucky Reels to the latest version.", null, "OK", "Lucky Reels");
            result._errorMsg = "Error: we don't support " + prizeId + " gifts.";
            result._success = false;
            // claimed is reset so the gift does not appear claimed after the error.
            gift.claimed = false;
        }
		return result;
	}
	
	public class Result {
		public bool _success;
		public string _errorMsg;
	}
}
