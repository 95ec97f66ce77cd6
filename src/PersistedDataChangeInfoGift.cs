/*
 * Change record for claiming a gift box or tournament gift, or for sending a Facebook gift. It is
 * marked async, and the fields it uses depend on the chosen action.
 */
using System;
using JsonFx.Json;
using UnityEngine;

public class PersistedDataChangeInfoGift : PersistedDataChangeInfoBase
{
	public enum Action
	{
		ClaimGiftBoxGift,
		ClaimTournamentGift,
		SendFacebookGift
	}

	public Action _action;
	public System.DateTime _actionTime;
	public FreeGifts _gift;

	// For claiming a gift
	public bool _fbLoggedIn;
	public int _numFriends;

	// For claiming a tournament gift
	public FreeGifts _tournamentGift1;
	public FreeGifts _tournamentGift2;

	// For SendFacebookGift
	public TreasurePrizeType _prizeType;
	public string _senderFbId;

	public PersistedDataChangeInfoGift()
	{
		_isAsync = true;
	}
}
