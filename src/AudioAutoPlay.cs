/*
 * Plays the configured sound once, at Start, through the shared AudioPlayer.
 */
using UnityEngine;

public class AudioAutoPlay : MonoBehaviour {

    public FCSoundClip _sound;
    public float _delay;
    public float _volume = 1;

    void Start()
    {
        AudioPlayer.instance.PlaySoundEffect(_sound,_delay,_volume);
    }
}
