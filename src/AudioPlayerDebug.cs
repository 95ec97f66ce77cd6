/*
 * Logs sounds played and stopped through AudioPlayer to the console, for debugging. Start runs a
 * coroutine that waits half a second and then subscribes to the player's play and stop events.
 * Each event is logged only while the component is enabled and only if it passes both inspector
 * filters. Output goes through the error log, tagged <Play> or <Stop>.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

public class AudioPlayerDebug : MonoBehaviour {

    public string _soundFilter = string.Empty;
    public string _clipNameFilter = string.Empty;

	void Start () {
        StartCoroutine(DelayedInit());
	}

    IEnumerator DelayedInit() {
        yield return new WaitForSeconds(0.5f);
        AudioPlayer.instance.OnSoundPlay += OnSoundPlay;
        AudioPlayer.instance.OnSoundStop += OnSoundStop;
    }

    void OnSoundPlay(AudioPlayer.PlayParams p) {
        if(!enabled) return;
        
        if(CheckFilters(p)) LogParams( p, "<Play>" );
    }

    void OnSoundStop(AudioPlayer.PlayParams p) {
        if(!enabled) return;

        if(CheckFilters(p)) LogParams( p, "<Stop>" );
    }

    /// <summary>
    /// Both filters must match, and each is a case-insensitive substring test. An empty filter is
    /// skipped. For example, _soundFilter "win" passes a clipName of "BigWin", but the event is
    /// still rejected if _clipNameFilter is set and not found in the clip's asset name.
    /// </summary>
    bool CheckFilters(AudioPlayer.PlayParams p)
    {
        bool pass = true;
        if(_soundFilter != string.Empty)
        {
            if(!p.clipName.ToString().ToLower().Contains(_soundFilter.ToLower()))
            {
                pass = false;
            }
        }

        if(_clipNameFilter != string.Empty)
        {
            if(!p.clip.name.ToLower().Contains(_clipNameFilter.ToLower()))
            {
                pass = false;
            }
        }

        return pass;
    }

    void LogParams(AudioPlayer.PlayParams p, string suffix = "") {
        Debug.LogErrorFormat("{0} Time: {1} sound={2} delay={3} clip={4}",suffix,Time.time,p.clipName,p.delay,p.clip.name);
    }
}
