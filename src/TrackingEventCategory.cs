// The labels of the game's analytics events (TrackingEvent): category, type and the sub-labels
// that are sent as text. Values are written by name, so only the names matter to the server.

public enum TrackingEventCategory
{
	play,
	spend,
	collect,
	purchase,
	channel,
	settings,
	dialog,
	tournament,
	ftue,
	attribution,
	dynamic_tuning,
	debug
}

public enum TrackingEventType
{
	none,
	level_up,
	feature_win,
	free_spins,
	change_machine,
	unlock_machine,
	daily_bonus,
	hourly_bonus,
	coin_store
}

public enum TrackingEventSub1
{
	none,
	coins,
	coin_store,
	dialog,
	error_dialog,
	full_screen_window,
	loading_message,
	fb_connect,
	fb_feed,
	email,
	sms,
	send,
	rate,
	force_odds,
	download_time,
	download_update,
	startup_time,
	memory_warning,
	attributionchanged
}

public enum TrackingEventSub2
{
	none,
	button,
	lobby,
	top_bar,
	options,
	music,
	sound,
	notification,
	login,
	connected,
	identity,
	friends,
	invite,
	gift,
	purchase,
	level_up,
	prize_wheel,
	enter_game,
	tournament,
	result,
	error,
	optional_update_open,
	required_update_open
}

public enum TrackingEventSub5
{
	none,
	admin,
	facebook,
	guest,
	email,
	sms,
	rate,
	close,
	tournament,
	end_tournament,
	tournament_load_time,
	progressive,
	free_gift_manager,
	background_update
}

public enum TrackingEventSub6
{
	view,
	click,
	close,
	send,
	claim,
	yes,
	on,
	off,
	feedback_click,
	alternate_download
}

/// <summary>
/// First-time milestones; completed ones are kept by number in PersistedData.completedObjectives.
/// </summary>
public enum TrackingObjective
{
	Spin1 = 1,
	Spin10,
	Spin20,
	Spin50,
	Spin100,
	Spin200,
	Spin300,
	Level2,
	Level6,
	Level9,
	BonusGame1,
	BonusGame3,
	BonusGame5,
	BonusGame10,
	SlotMachine1,
	SlotMachine2,
	SlotMachine3,
	SlotMachine4,
	BoughtCoins,
	BoughtPromo,
	Win1,
	SawOutOfMoneyMessage,
	SawScreenCoins
}
