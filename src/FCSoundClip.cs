/*
 * Serializable sound clip with its mixer group and a looping flag.
 */
using UnityEngine;
using System;
using UnityEngine.Audio;

[Serializable]
public class FCSoundClip {

    public AudioClip _audioClip;
    public AudioMixerGroup _mixer;
    public bool _looping;
}
