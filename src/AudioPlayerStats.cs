/*
 * A list asset that counts plays per sound name. TrackSound increments only entries already in the
 * list and ignores unknown names. CleanNonZero keeps only sounds that were never played.
 */
using UnityEngine;
using System.Collections.Generic;

[System.Serializable]
public class AudioPlayerStats : ScriptableObject {

    public List<Entry> _list = new List<Entry>();

    public void TrackSound(string sound)
    {
        Entry e = _list.Find(x => x._sound == sound);
        if(e == null)
        {
            return;
        }

        e._numPlayed++;
        // Rebuilds the display string, e.g. "Spin 3", after each count.
        e._stats = e._sound + " " + e._numPlayed;
    }

    public void CleanNonZero()
    {
        _list.RemoveAll(e => e._numPlayed != 0);
    }

    [System.Serializable]
    public class Entry
    {
        public string _stats;
        public string _sound;
        public int _numPlayed;

        public Entry(string s)
        {
            _sound = s;
            _stats = s + " " + _numPlayed;
        }
    }
}
