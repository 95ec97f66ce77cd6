/*
 * Static access point. The last instance to Awake wins, and calls are ignored when no stats asset
 * is assigned.
 */
using UnityEngine;

public class AudioPlayerStatsClient : MonoBehaviour {

    public static AudioPlayerStatsClient instance;

    public AudioPlayerStats _audios;

    void Awake () {
        instance = this;
	}

    public void TrackSound(string sound)
    {
        if(_audios != null)
        {
            _audios.TrackSound(sound);
        }
    }
}
