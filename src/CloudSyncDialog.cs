/*
 * Full-screen yes/no dialog that hands a caller-supplied callback a data object holding a save
 * payload and marked with the player's choice. SetData must run before either button, because it
 * creates the object the buttons write to. After a button the callback is dropped, so it fires at
 * most once per SetData, and the window then hides with advance overridden.
 */
using System;
using TMPro;
using System.Security.Cryptography;
using UnityEngine;

public class CloudSyncDialog : FullScreenWindow
{
	
	public TextMeshProUGUI _bodyText1;
	public TextMeshProUGUI _bodyText2;

	public class CloudSyncData
	{
		/// <summary>
		/// Set to true by the yes button and to false by the no button, just before the callback
		/// runs.
		/// </summary>
		public bool p1;
		public string newSaveJson;
		public string newSaveGuid;
		public int newSaveRid;
		public int newSaveVersion;
	}

	public static CloudSyncDialog instance;
	public Action<CloudSyncData> _dialogClosedCb;
	public CloudSyncData _cloudSyncData;


	public override void Awake()
	{
		// The most recently woken dialog becomes the static instance, and the code here never
		// clears it.
		instance = this;
		_sExpandFromPosition = null;
		base.Awake();
	}

	public override void Start()
	{
		
		base.Start();
		
		DoneLoading();
	}
	
	
	protected override bool Advance()
	{
		return true;
	}
	
	
	public void SetData( string bodyText1, string bodyText2, Action<CloudSyncData> callback, 
						string newSaveJson, string newSaveGuid, int newSaveRID, int newSaveVersion)
	{
		_bodyText1.text = bodyText1;
		_bodyText2.text = bodyText2;
		_dialogClosedCb = callback;
		_cloudSyncData = new CloudSyncData();
		_cloudSyncData.newSaveGuid = newSaveGuid;
		_cloudSyncData.newSaveJson = newSaveJson;
		_cloudSyncData.newSaveRid = newSaveRID;
		_cloudSyncData.newSaveVersion = newSaveVersion;
	}

	public void YesButtonClicked()
	{
		if (_dialogClosedCb != null)
		{
			_cloudSyncData.p1 = true;
			_dialogClosedCb.Invoke( _cloudSyncData );
			_dialogClosedCb = null;
		}
		
		Hide(true);
	}

	public void NoButtonClicked()
	{
		if (_dialogClosedCb != null)
		{
			_cloudSyncData.p1 = false;
			_dialogClosedCb.Invoke( _cloudSyncData );
			_dialogClosedCb = null;
		}
		Hide(true);
	}
}
