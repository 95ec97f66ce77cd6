/*
 * Mini-game menu window. Each button reports its game name, the matching prefab entry is
 * instantiated and the menu panel is hidden. Once that game object is gone, the window runs
 * EndGame after 0.5 s.
 */
using UnityEngine;
using System.Collections.Generic;

using Holoville.HOTween;
using Holoville.HOTween.Core;

public class MiniGameSelector : MiniGameBase
{
    [System.Serializable]
    public struct MinigameEntry {
        public string _name;
        public GameObject _game;
    }

    public List<MinigameEntry> _minigames;

    public List<MiniGameSelectorButton> _buttons;

    public GameObject _mainPanel;
    
    private GameObject _currentGame;
    
    private bool _isGameStarted = false;

    #region Public
    protected override void Awake()
    {
        // Outside play mode nothing is set up.
        if (!Application.isPlaying)
            return;

        base.Awake();
    }

    protected override void Start()
    {
         if (!Application.isPlaying)
            return;

        base.Start();

        foreach(MiniGameSelectorButton button in _buttons)
        {
            button.OnClick += OnGameSelect;
        }
    }

    void Update()
    {
        if (_isGameStarted && !_endingGame)
        {
            // A destroyed game object compares equal to null in Unity, which is what ends the
            // menu; EndGame sets _endingGame at once, so it is started only once.
            if (_currentGame == null)
            {
                StartCoroutine(EndGame(0.5f));
            }
        }
    }

    private void OnGameSelect(MiniGameSelectorButton button)
    {
        // Only one game runs at a time; clicks while one exists are ignored.
        if (_currentGame != null)
            return;

        Debug.LogError("Game selected: " + button._gameName);
 
        // Every entry with the matching name is started, so with duplicate names _currentGame
        // holds the last one made.
        foreach(MinigameEntry entry in _minigames)
        {
            if(entry._name == button._gameName)
            {
                StartGame(entry._game);
            }
        }
    }

    private void StartGame(GameObject game)
    {
        _currentGame = Instantiate(game) as GameObject;
        _isGameStarted = true;
        _mainPanel.SetActive(false);
    }

	#endregion Public
}
