/*
 * Counts down to an end time, writes the remaining time as hours:minutes:seconds into a text box,
 * and invokes a callback once the end is reached. StartTimer, UpdateTime and OnEnable all go
 * through PotentiallyStart. It either arms the Update loop or, when the end is already past, fires
 * the callback at once. Update refreshes the text while running and hands back to PotentiallyStart
 * when no time is left.
 */
using System;
using UnityEngine;

public class CountdownTimer : MonoBehaviour {
	public TextBoxProxy _timerText;
	public DateTime _endTime;
	public DateTime _startTime;
	private double _lastSeconds;
	private bool _running;
	Action _onTimerFinishedCb;

    public void StartTimer(DateTime startTime, DateTime endTime, Action onTimerFinishedCb) {
		_startTime = startTime;
		_endTime = endTime;
		_onTimerFinishedCb = onTimerFinishedCb;
		PotentiallyStart();
	}

	/// <summary>
	/// Compares against the local clock. An end at or before now invokes the callback, if one is
	/// set, and stops the loop. The callback therefore fires again each time this runs after
	/// expiry, for example on re-enable.
	/// </summary>
	private void PotentiallyStart() {
		if(_endTime > DateTime.Now) {
			_running = true;
		} else {
			if(_onTimerFinishedCb != null) {
				_onTimerFinishedCb();
			}
			_running = false;
		}
	}
	
	void OnEnable() {
		PotentiallyStart();
	}

	void Update() {
		// The text is recomputed only on every fifth frame.
		if(_running && Time.frameCount % 5 == 0) {
			TimeSpan timeSpan = _endTime.Subtract(DateTime.Now);
			if(timeSpan.TotalSeconds > 0) {
                if(timeSpan.TotalSeconds != _lastSeconds) {

					//format string like "00"
					string seconds = timeSpan.Seconds.ToString("N0");
					string minutes = timeSpan.Minutes.ToString("N0");
					// Example: 1 day, 2 h, 3 min and 4 s left gives a total of 26 hours, so the
					// text reads 26:03:04.
					string hours = ((int)timeSpan.TotalHours).ToString("N0"); //get hours in total otherwise it will only show hours upto 23, and then go back to 00
					
					//add a 0
					if (seconds.Length == 1)
						seconds = String.Format("0{0}", seconds);
					
					//add a 0
					if (minutes.Length == 1)
						minutes = String.Format("0{0}", minutes);

					//add a 0
					if (hours.Length == 1)
						hours = String.Format("0{0}", hours);

					if(_timerText != null) {
						_timerText.text = String.Format("{0}:{1}:{2}", hours, minutes, seconds);
					}
                    _lastSeconds = timeSpan.TotalSeconds;
                }
			} else {
				PotentiallyStart();
			}
		}
	}

    public void Reset() {
        _running = false;
        _endTime = DateTime.MinValue;
        _startTime = DateTime.MinValue;
        _lastSeconds = 0;
        _timerText.text = "00:00:00";
    }

    public void UpdateTime(DateTime endTime) {
        _endTime = endTime;
        PotentiallyStart();
    }

    public void StopTimer() {
        _running = false;
        // Clearing the callback keeps a later OnEnable or UpdateTime from invoking it.
        _onTimerFinishedCb = null;
        _timerText.text = "00:00:00";
    }

    public bool AlreadyStarted() {
        return _startTime < DateTime.Now;
    }

	public double SecondsInTournament() {
		return (_endTime - _startTime).TotalSeconds;
	}

    public float PercentComplete()
    {
        TimeSpan timeLeft = _endTime.Subtract(DateTime.Now);
        double timeLeftTotalSeconds = timeLeft.TotalSeconds;

        TimeSpan totalTime = _endTime.Subtract(_startTime);
        double totalTimeSeconds = totalTime.TotalSeconds;

        float percentComplete = (float)(timeLeftTotalSeconds / totalTimeSeconds);
        return percentComplete;
    }
} // class
