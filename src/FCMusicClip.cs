/*
 * Serializable pair of an audio clip and its mixer group for music.
 */
using UnityEngine;
using System;
using UnityEngine.Audio;


[Serializable]
public class FCMusicClip {

    public AudioClip _audioClip;
    public AudioMixerGroup _mixer;
}
