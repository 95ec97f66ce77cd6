/// <summary>
/// The screen the UI manager is showing.
/// </summary>
public enum UiState
{
	Lobby,
	SlotMachine,
	FullScreenWindow
}

/// <summary>
/// The game being played, as the UI manager reports it.
/// </summary>
public enum GameState
{
	Lobby,
	SlotMachine,
	Blackjack
}

/// <summary>
/// Named game states to compare GetCurrentGameState() with: the default state is the lobby.
/// </summary>
public static class EGameState
{
	public const GameState EditorDefault = GameState.Lobby;
}
