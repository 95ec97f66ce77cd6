/*
 * Logs the frame count and real time at the start and end of Awake and Start, on each of the first
 * 20 frames, and once at the end of the first frame. Start also marks loading as done.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Collections;

public class FCLoadTimeTestFullScreenWindow : FullScreenWindow
{
	/// <summary>
	/// Label used only in the end-of-frame log line.
	/// </summary>
	public int _i;

	public override void Awake()
	{
		ZENLANIX.Debug.Log ("prefab AwakeStart: " + Time.frameCount + ", " + Time.realtimeSinceStartup);
		base.Awake ();
		ZENLANIX.Debug.Log ("prefab AwakeEnd: " + Time.frameCount + ", " + Time.realtimeSinceStartup);
	}

	public override void Start ()
	{
		ZENLANIX.Debug.Log ("prefab StartStart: " + Time.frameCount + ", " + Time.realtimeSinceStartup);
		base.Start ();
		DoneLoading ();
		StartCoroutine (EndOfFrame());
		ZENLANIX.Debug.Log ("prefab StartEnd: " + Time.frameCount + ", " + Time.realtimeSinceStartup);
	}

	// Update is called once per frame
	void Update ()
	{
		if (Time.frameCount <= 20)
		{
			ZENLANIX.Debug.Log ("prefab UpdateFrame#" + Time.frameCount + ": " + Time.realtimeSinceStartup);
		}
	}

	IEnumerator EndOfFrame()
	{
		// Resumes after the frame that ran Start has finished rendering.
		yield return new WaitForEndOfFrame ();
		ZENLANIX.Debug.Log ("prefab#" + _i + " EndOfFrame: " + Time.frameCount + ", " + Time.realtimeSinceStartup);
	}
}
