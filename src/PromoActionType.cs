/// <summary>
/// What a promo does when shown or accepted.
/// </summary>
public enum PromoActionType
{
	LobbyPromo,
	OpenFullScreenPromo,
	AutoOpenFullScreenPromo,
	NewCoinStore,
	BonusXp,
	ChangeSlotTuning,
	ThemeUnlock
}
