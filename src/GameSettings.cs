/*
 * On wake this scene component publishes itself as the static instance and hands itself to the
 * loading manager. It also holds theme, lobby layout and audio settings.
 */
using UnityEngine;

public class GameSettings : MonoBehaviour
{
	public static GameSettings instance;
	public SlotMachineLobbyConfig[] _themes;
	public GameObject _customPaylines;

	public int _columnsPerPage = 4;
	public int _itemsPerColumn = 1;

	public Vector2 _tiledLobbyCellSize = new Vector2( 160, 320 );
	public Vector2 _tagPos = new Vector2(0,0);

	void Awake()
	{
		instance = this;
		GameLoadingManager.instance._gameSettings = this;
	}

	public AudioPlayerGlobalAudio GetGlobalAudio()
	{
		// Null when no such component is on the same object.
		AudioPlayerGlobalAudio globalAudio = GetComponent<AudioPlayerGlobalAudio>();
		return globalAudio;
	}
}
