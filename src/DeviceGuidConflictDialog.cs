/*
 * Dialog that registers the device GUID on retry and hides itself once RemoteSaves reports that
 * registration has finished.
 */
using UnityEngine;
using FC;

public class DeviceGuidConflictDialog : FullScreenWindow
{
    public static DeviceGuidConflictDialog instance;

    bool _registering;

    public override void Awake()
    {
        instance = this;

        base.Awake();
    }

		public override void Start()
		{
			_registering = false;
			base.Start();
			DoneLoading();
		}

    void Retry()
    {
        // The flag allows a single RegisterGuid request, and only Start resets it.
        if (!_registering)
        {
            _registering = true;
            RemoteSaves.instance.RegisterGuid(OnDoneRegistering);
        }
    }

    void OnDoneRegistering()
    {
        Hide();
    }
}
