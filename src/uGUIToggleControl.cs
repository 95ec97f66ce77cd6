/*
 * Checkbox on a uGUI Button that shows or hides _mark and raises OnStateChanged on each real
 * change.
 */
using UnityEngine;

public class uGUIToggleControl : MonoBehaviour
{
	public GameObject _mark;

	public bool _on = true;
	public bool _Enabled
	{
		get { return _on; }
		set
		{
			// Setting the same value returns early, so OnStateChanged fires only on changes.
			if (_on == value)
				return;

			_on = value;
			_mark.SetActive(value);

			if (OnStateChanged != null)
				OnStateChanged(value);
		}
	}

	public event System.Action<bool> OnStateChanged;

	void Start()
	{
		GetComponent<UnityEngine.UI.Button>().onClick.AddListener(() => OnClick());

		// This first OnClick flips _on, so the serialized value is inverted at start. For example,
		// the default true becomes false, which hides _mark and raises OnStateChanged.
		OnClick();
	}

	void OnClick()
	{
		_Enabled = !_Enabled;
	}
}
