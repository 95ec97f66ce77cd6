/*
 * Collects the game's fixed identifiers and service keys as compile-time constants, and its
 * tunable economy and bonus values as instance fields. Constructing one publishes it through the
 * static instance, so the most recently constructed object is the one the static field holds.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class GameConsts
{
	public const string BUNDLE_ID = "com.dortarex.hollywoodbonuscasino";
	public const string FB_APP_ID = "YOUR_FACEBOOK_APP_ID";
	public const string PRODUCT_NAME = "Hollywood Casino";
	public const string APPLE_APP_ID = "YOUR_APPLE_APP_ID";
	public const string GAME_ID = "hw";
	public const string ADJUST_APP_TOKEN = "YOUR_ADJUST_APP_TOKEN";
	public const string ADJUST_REVENUE_TRACKING_TOKEN = "YOUR_ADJUST_REVENUE_TOKEN";
	public const string PUSHWOOSH_APP_CODE = "YOUR_PUSHWOOSH_APP_CODE";
	public const string GOOGLE_IAB_KEY =
		"YOUR_GOOGLE_PLAY_LICENSE_KEY";

	// Hockey (Crash Report logging) app IDs
	public const string HOCKEY_APP_ID = "YOUR_HOCKEY_APP_ID";
	public const string HOCKEY_APP_SECRET = "YOUR_HOCKEY_APP_SECRET";

	public static GameConsts instance;

	public float START_COINS = 100000;
	public int START_KEYS = 1;
	public float FIXED_DAILY_BONUS = 100000;
	public float FIXED_HOURLY_BONUS = 50000;
	/// <summary>
	/// Unsigned 64-bit, unlike the float coin values above.
	/// </summary>
	public UInt64 ON_CONNECTED_COIN_BONUS = 5000;
	public string ON_CONNECTED_GIFT_GUID = "fb-connect";
	public int VIP_POINT_GRANT_LEVEL = 8;
	public int VIP_POINT_GRANT_AMOUNT = 100;
	public float FIRST_BONUS_TIME = 900;

	/// <summary>
	/// Theme identifiers filled in at construction. The list is mutable, so callers can change it
	/// at runtime.
	/// </summary>
	public List<string> INITIAL_THEMES = new List<string>
	{
		"piratescove",
		"Zeus",
		"KingArthur"
	};

	public GameConsts()
	{
		instance = this;
	}
}
